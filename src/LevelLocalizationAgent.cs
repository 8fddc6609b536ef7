/*
 * Fills groups of TextMeshPro texts with localized strings by key. It refills them on every
 * LanguageChanged event while enabled. Language index 2 switches each text to hebrewFont, and any
 * other index restores the font saved before the first switch.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LevelLocalizationAgent : MonoBehaviour
{
    [System.Serializable]
    private class TextElement
    {
        [SerializeField]
        private string key = null;
        [SerializeField]
        private List<TextMeshProUGUI> TMP_texts;

        // Each text's own font, saved before its first switch to the Hebrew font.
        private Dictionary<TextMeshProUGUI, TMP_FontAsset> savedFonts = new Dictionary<TextMeshProUGUI, TMP_FontAsset>();

        public void SetText(LanguageManager pLanguageManager, TMP_FontAsset hebrewFont)
        {
            for (int i = 0; i < TMP_texts.Count; i++)
            {
                // TryAdd keeps only the first font saved, so later switches to index 2 do not
                // overwrite it with hebrewFont.
                if (pLanguageManager.CurrentLang == 2)
                {
                    savedFonts.TryAdd(TMP_texts[i], TMP_texts[i].font);
                    TMP_texts[i].font = hebrewFont;
                }
                else if(savedFonts.TryGetValue(TMP_texts[i], out TMP_FontAsset savedFont))
                {
                    TMP_texts[i].font = savedFont;
                }

                // If the key is missing, GetText returns the key itself.
                TMP_texts[i].text = pLanguageManager.GetText(key);
            }
        }
    }

    [SerializeField]
    private List<TextElement> textElements;
    [SerializeField]
    private TMP_FontAsset hebrewFont;

    LanguageManager languageManager;

    private void Start()
    {
        languageManager = ServiceLocator.GetService<LanguageManager>();

        //Set text initial
        languageManager.LanguageChanged += OnLanguageChanged;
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
        // Unsubscribes here, matching the subscription in Start or OnEnable, so re-enabling does
        // not add the handler twice.
        languageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void SetText()
    {
        for (int i = 0; i < textElements.Count; i++)
        {
            textElements[i].SetText(languageManager, hebrewFont);
            
        }
    }

    private void OnLanguageChanged()
    {
        SetText();
    }
}
