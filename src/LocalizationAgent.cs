using UnityEngine;

/// <summary>
/// Shows the text of its key in the current language, and again whenever the language changes.
/// </summary>
public abstract class LocalizationAgent : MonoBehaviour
{
    [SerializeField] private string key;

    private LanguageManager languageManager;

    private void Start()
    {
        languageManager = ServiceLocator.GetService<LanguageManager>();
        languageManager.LanguageChanged += SetText;
        SetText();
    }

    private void OnDestroy()
    {
        if (languageManager)
        {
            languageManager.LanguageChanged -= SetText;
        }
    }

    private void SetText()
    {
        setupText(languageManager.GetText(key));
    }

    protected abstract void setupText(string text);
}
