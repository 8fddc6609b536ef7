using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Michsky.UI.ModernUIPack;

public class LanguageSelector : MonoBehaviour
{
    /// <summary>
    /// The UI dropdown
    /// </summary>
    [SerializeField]
    private CustomDropdown dropdown;

    /// <summary>
    /// The language list scription object
    /// </summary>
    private LanguageList languageList;

    private LanguageManager languageManager;

    void Start()
    {
        languageManager = ServiceLocator.GetService<LanguageManager>();

        languageList = languageManager.LangList;

        //Check if there is more than one language
        if (languageList.languageElements.Count > 1)
        {
            dropdown.dropdownItems = new List<CustomDropdown.Item>();
            // Add the custom dropdown choices wih the lang list element name
            for (int i = 0; i < languageList.languageElements.Count; i++)
            {
                LanguageElement element = languageList.languageElements[i];

                if (element != null)
                {
                    CustomDropdown.Item item = new CustomDropdown.Item();
                    item.itemName = element.name;
                    item.OnItemSelection = new UnityEngine.Events.UnityEvent();

                    // Copy of i so each listener keeps its own index rather than the loop's last
                    // value.
                    int pos = i;
                    item.OnItemSelection.AddListener(() => { dropdown.ChangeDropdownInfo(pos); });
                    item.OnItemSelection.AddListener(() => { SelectLang(pos); });

                    dropdown.dropdownItems.Add(item);
                }
            }

            dropdown.enabled = true;

            //Init the dropdown choice
            if (PlayerPrefs.HasKey("language"))
            {
                dropdown.ChangeDropdownInfo(Constants.CurrentLang);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Change the language
    /// </summary>
    /// <param name="pIndex">The index number of the language list choice</param>
    public void SelectLang(int pIndex)
    {
        // Choosing the current language does nothing, which skips a reload.
        if(languageManager.CurrentLang != pIndex)
        {
            //Bring to the front and choose the right language
            transform.SetAsLastSibling();
            languageManager.SetLanguage(pIndex);
        }

        
    }
}
