using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class LanguageList : ScriptableObject
{
    /// <summary>
    /// List of all key and their name in every language
    /// </summary>
    public List<LanguageElement> languageElements;

    /// <summary>
    /// Linear search that returns the first match, or null if the key is missing. Throws if an
    /// element's key is null.
    /// </summary>
    public LanguageElement GetByKey(string pKey)
    {
        for (int i = 0; i < languageElements.Count; i++)
        {
            if (languageElements[i].key.Equals(pKey))
                return languageElements[i];
        }
        return null;
    }
}
