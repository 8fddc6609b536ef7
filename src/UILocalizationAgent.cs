/*
 * Writes the given text, unescaped so sequences such as \n become real characters, to whichever
 * Text, TextMeshProUGUI or TextMesh components are on this object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class UILocalizationAgent : LocalizationAgent
{
    protected override void setupText(string text)
    {
        Text textMesh = GetComponent<Text>();
        TextMeshProUGUI TMP = GetComponent<TextMeshProUGUI>();

        TextMesh textMesh3D = GetComponent<TextMesh>();

        if (textMesh)
            textMesh.text = Regex.Unescape(text);

        if (TMP)
            TMP.text = Regex.Unescape(text);

        if (textMesh3D)
            textMesh3D.text = Regex.Unescape(text);

    }
}
