using UnityEngine;
using TMPro;

//--------------------------------------------------------------------------------------------------------
//  TMP_InputField_Extension:
//          Extension for TMP_InputFields to turn to preview password and change the password character
//--------------------------------------------------------------------------------------------------------
internal static class TMP_InputFieldExtensions
{
    /// <summary>
    /// Set the AsterisktChar to a bullet instead of a *
    /// </summary>
    /// <param name="inputfield"> The TMP_Inputfield you want to change the AsterisktChar </param>
    public static void SetPasswordChar(this TMP_InputField inputfield)
    {
        // Only changes the mask character. Masking happens only while contentType is Password.
        inputfield.asteriskChar = '•';
    }

    /// <summary>
    /// Preview password visibility based of it's current state *if it's hidden, it will show it, 
    /// and if it's visible, it will hide it*
    /// </summary>
    /// <param name="inputfield"> The TMP_Inputfield you want to switch the ContentType</param>
    public static void PreviewPassword(this TMP_InputField inputfield)
    {
        // Any content type other than Password counts as visible, so Standard, Email and others
        // switch to Password.
        if (inputfield.contentType == TMP_InputField.ContentType.Password) inputfield.PreviewPassword(true);
        else                                                               inputfield.PreviewPassword(false);
    }

    /// <summary>
    /// Preview password visibility based of the state provided:
    /// True to show it;
    /// False to hide it;
    /// </summary>
    /// <param name="inputfield"> The TMP_Inputfield you want to switch the ContentType</param>
    /// <param name="pPreview"> True to see it, and False to hide it </param>
    public static void PreviewPassword(this TMP_InputField inputfield, bool pPreview)
    {
        // Showing always sets Standard, so a field that started as another content type does not
        // return to it after toggling.
        if(pPreview)    inputfield.contentType = TMP_InputField.ContentType.Standard;
        else            inputfield.contentType = TMP_InputField.ContentType.Password;

        // Redraws the shown text with the new masking right away instead of waiting for the next
        // edit.
        inputfield.ForceLabelUpdate();
    }
}
