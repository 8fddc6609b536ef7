using UnityEngine;

public static class Constants
{
    /// <summary>
    /// Return the saved language index
    /// </summary>
    public static int CurrentLang { get { return currentLang; } }

    /// <summary>
    /// Read once at class init, and 0 when no key exists. ReloadLanguage must run after the key is
    /// rewritten.
    /// </summary>
    private static int currentLang = PlayerPrefs.GetInt("language");

    /// <summary>
    /// Read the saved language index again
    /// </summary>
    public static void ReloadLanguage()
    {
        currentLang = PlayerPrefs.GetInt("language");
    }
}
