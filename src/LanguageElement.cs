using UnityEngine;

[System.Serializable]
public class LanguageElement
{
    /// <summary>
    /// The key associated to the content (infos_button)
    /// </summary>
    public string key;

    /// <summary>
    /// The name of content in every language
    /// </summary>
    public string name;
}
