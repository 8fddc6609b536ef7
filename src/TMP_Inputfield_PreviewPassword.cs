using UnityEngine;
using TMPro;

//--------------------------------------------------------------------------------------------------------
//  TMP_Inputfield_PreviewPassword:
//          Showing or Hiding the Password depending on the preview state
//          True: Showing the Password
//          False: Hiding the Password
//--------------------------------------------------------------------------------------------------------
[RequireComponent(typeof(TMP_InputField))]
public class TMP_Inputfield_PreviewPassword : MonoBehaviour
{
    private TMP_InputField inputfield;

    private void OnEnable()
    {
        if(!inputfield) inputfield = GetComponent<TMP_InputField>();
        // Every enable masks the field again, so it always reopens hidden.
        inputfield.PreviewPassword(false);
    }

    /// <summary>
    /// Toggle the state of the contentType
    /// </summary>
    public void PreviewPassword()
    {
        // Toggle meant for a UI button's OnClick.
        inputfield.PreviewPassword();
    }
}
