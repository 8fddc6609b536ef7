using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Holds the texts of the selected language and raises LanguageChanged after each switch. It
/// registers with ServiceLocator in Awake so other components can fetch it in Start.
/// </summary>
public class LanguageManager : MonoBehaviour
{
    /// <summary>
    /// Called when the language change.
    /// </summary>
    public event LanguageEvent LanguageChanged;
    public delegate void LanguageEvent();


    /// <summary>
    /// Return the current language index
    /// </summary>
    public int CurrentLang { get { return currentLang; } }

    /// <summary>
    /// Return the current language host path
    /// </summary>
    public string CurrentLangName { get { return langList.languageElements[currentLang].key; } }

    /// <summary>
    /// Return the language list scription object
    /// </summary>
    public LanguageList LangList { get { return langList; } }


    /// <summary>
    /// The language list scription object
    /// </summary>
    [SerializeField]
    private LanguageList langList;

    /// <summary>
    /// Dictionaries containing all translated texts
    /// </summary>
    Dictionary<string, string> localizedTextMenu = null;

    /// <summary>
    /// The current language index
    /// </summary>
    int currentLang;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Init the language files and the language index
    /// </summary>
    public void Init()
    {
        ServiceLocator.AddService<LanguageManager>(gameObject);


        // On first run no key exists, so index 0 is used. A saved index must still fit langList.
        if (PlayerPrefs.HasKey("language") == true)
        {
            SetLanguage(Constants.CurrentLang);
        }
        else
        {
            SetLanguage(0);
        }

    }


    /// <summary>
    /// Get the text associated with the key. It will add value for each inserts contains in the text by replacing {i} by the i element (start at 0) in the inserts table of the text
    /// </summary>
    /// <param name="key">The key of the text</param>
    /// <param name="inserts">The inserts list elements</param>
    /// <returns></returns>
    public string GetText(string key, params string[] inserts)
    {
        //Check if the dictionary contain data, if not return the key
        if (localizedTextMenu == null || localizedTextMenu.Count == 0)
        {
            // With no texts loaded, every key is shown as itself.
            return key;
        }

            string value;
            if (localizedTextMenu.TryGetValue(key, out value) == true)
            {
                // Only the text from the file is unescaped, so an insert keeps its backslashes.
                value = Regex.Unescape(value);
                for (int i = 0; i < inserts.Length; i++)
                {
                    // For example, "{0} of {1}" with inserts "3","5" gives "3 of 5". Placeholders
                    // without an insert stay literal.
                    value = value.Replace("{" + i.ToString() + "}", inserts[i]);
                }
                return value;
            }
        return key;
    }

    /// <summary>
    /// Load new language
    /// </summary>
    /// <param name="Language">The new language index</param>
    public void SetLanguage(int Language)
    {
        currentLang = Language;
        // Saved before BuildDictionnary, which reloads Constants from PlayerPrefs.
        PlayerPrefs.SetInt("language", Language);

        BuildDictionnary();
        // Raised after the rebuild so listeners read the new texts.
        LanguageChanged?.Invoke();
    }

    /// <summary>
    /// Load language file and create dictionnaries
    /// </summary>
    private void BuildDictionnary()
    {
        Constants.ReloadLanguage();

        localizedTextMenu = new Dictionary<string, string>();

        // Dico des textes de menu
        TextAsset jsonAsset = Resources.Load<TextAsset>("text/" + CurrentLangName);
        if (jsonAsset != null)
        {
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(jsonAsset.text);
            for (int i = 0; i < loadedData.menu.Length; i++)
            {
                // Dictionary.Add throws on a key repeated in the file.
                localizedTextMenu.Add(loadedData.menu[i].key, loadedData.menu[i].value);
            }
            Debug.Log(string.Format("Data loaded, dictionaries contains: {0} menu entries.", localizedTextMenu.Count));

        }
        else
        {
            // A missing file leaves the dictionary empty, so GetText returns keys.
            Debug.LogError("Cannot find " + CurrentLangName + ".json file!");
        }
    }
}
