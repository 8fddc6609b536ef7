/*
 * Lets a button open the panel tied to whichever toggle is on. Each serialized entry pairs a
 * Toggle with a FadeEffect, and a click hands the matching panel to PanelDictionnary.Switch.
 */
using System.Collections.Generic;
using Coffee.UIEffects;
using UnityEngine;
using UnityEngine.UI;

public class ToggleSceneSwitcher : MonoBehaviour
{
    [System.Serializable]
    class ToggleSceneEntry
    {
        public Toggle toggle;
        public FadeEffect scene;
    }

    [SerializeField] private List<ToggleSceneEntry> toggleSceneEntries;
    [SerializeField] private GameObject mainScene;
    [SerializeField] private Button Button;

    private PanelDictionnary panelDictionnary;

    private void Awake()
    {
        Button.onClick.AddListener(SwitchScene);

        panelDictionnary = ServiceLocator.GetService<PanelDictionnary>(false);
    }

    private void SwitchScene()
    {
        foreach (ToggleSceneEntry entry in toggleSceneEntries)
        {
            // Only the first entry whose toggle is on is used; with none on, the click does
            // nothing.
            if (entry.toggle.isOn)
            {
                panelDictionnary.Switch(entry.scene);
                return;
            }
        }
    }

}
