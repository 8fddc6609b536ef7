/*
 * Describes a language JSON file: a menu array of key/value entries.
 */
using UnityEngine;

[System.Serializable]
public class LocalizationData
{
    public MenuElement[] menu;
}

[System.Serializable]
public class MenuElement
{
    public string key;
    [TextArea]
    public string value;
}
