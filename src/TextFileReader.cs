/*
 * Fills a TextMeshPro label with the contents of a text file from Resources or StreamingAssets,
 * optionally putting the current language into the path. When useCurrentLang finds a
 * LanguageManager in Start, the component listens for language changes while enabled and reloads
 * the text on each change.
 */
using System.IO;
using TMPro;
using UnityEngine;

public class TextFileReader : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textContainer;
    [Space(5)]
    [SerializeField] private string path = "";
    enum Location
    {
        Resources,
        StreamingAssets
    }
    [Space(5)]
    [SerializeField] private Location location;
    [Space(5)]
    [SerializeField] private bool useCurrentLang = false;

    private string currentPath;
    private LanguageManager languageManager;

    void Start()
    {
        if (useCurrentLang)
        {
            languageManager = ServiceLocator.GetService<LanguageManager>(false);
            if (languageManager)
            {
                languageManager.LanguageChanged += OnLanguageChanged;
            }
        }

        SetText();
    }

    private void OnEnable()
    {
        // The first OnEnable comes before Start, while languageManager is still unset.
        if (languageManager)
        {
            languageManager.LanguageChanged += OnLanguageChanged;
            SetText();
        }
    }

    private void OnDisable()
    {
        if (languageManager)
        {
            languageManager.LanguageChanged -= OnLanguageChanged;
        }
    }

    private void OnLanguageChanged()
    {
        SetText();
    }

    private void SetText()
    {
        if (useCurrentLang && languageManager)
        {
            // Replaces every "{lang}" marker in the path: "texts/{lang}/intro" would become
            // "texts/fr/intro" if the current name were "fr". Without a manager, the marker stays
            // as written.
            currentPath = path.Replace("{lang}", languageManager.CurrentLangName);
        }
        else
        {
            currentPath = path;
        }

        string txt = "";
        switch (location)
        {
            case Location.Resources:
                // Resources.Load takes a path relative to a Resources folder, without extension; a
                // missing asset leaves txt empty.
                TextAsset textAsset = Resources.Load<TextAsset>(currentPath);
                if (textAsset)
                {
                    txt = textAsset.text;
                }
                break;
            case Location.StreamingAssets:
                // The path is appended to streamingAssetsPath with no separator, so it needs its
                // own leading slash; a missing file makes File.ReadAllText throw.
                txt = System.IO.File.ReadAllText(Application.streamingAssetsPath + currentPath);
                break;
        }

        if (!string.IsNullOrEmpty(txt))
        {
            textContainer.text = txt;
        }
        else
        {
            textContainer.text = "";
        }
    }

}
