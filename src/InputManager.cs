using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// This class handle the list of back button in order to bend the android back button
/// onto the current "last" back button in the hierarchy list
/// AKA the last added back button
/// </summary>
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Treated as a stack: the last registered button is the one the back key triggers.
    /// </summary>
    private List<Button> activeBackButtons;

    private void Awake()
    {
        ServiceLocator.AddService<InputManager>(this.gameObject);
    }

    void Update()
    {
        //when android back button is pressed
        if (activeBackButtons != null && activeBackButtons.Count > 0)
        {
            // On Android the hardware back button arrives as KeyCode.Escape.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Back();
            }
        }
    }

    /// <summary>
    /// when a scene is added into the canvas event registers back button to the list
    /// if already exist it gets spot at the top of the list
    /// </summary>
    /// <param name="pButton"></param>
    public void RegisterBackButton(Button pButton)
    {
        if (activeBackButtons == null)
            activeBackButtons = new List<Button>();

        //prevents double register
        if (activeBackButtons.Contains(pButton))
            activeBackButtons.Remove(pButton);


        activeBackButtons.Add(pButton);
    }

    /// <summary>
    /// when a scene is removed from canvas removes back button if exist
    /// </summary>
    /// <param name="pButton"></param>
    public void UnregisterBackButton(Button pButton)
    {
        if (activeBackButtons == null)
            activeBackButtons = new List<Button>();

        if (activeBackButtons.Contains(pButton))
            activeBackButtons.Remove(pButton);
    }

    /// <summary>
    /// fake a back button click
    /// </summary>
    public void Back()
    {
        // Callers must ensure the list is non-empty; Update only calls this when it is.
        activeBackButtons[activeBackButtons.Count-1].onClick.Invoke();
    }

}
