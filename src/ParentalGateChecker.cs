using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class to handle password panel
/// hwne game is not interrupted but call settings for exemple
/// </summary>
public class ParentalGateChecker : MonoBehaviour
{
    [Header("UI")]
    [SerializeField]
    private TMP_InputField passwordInputField;

    [SerializeField]
    private Button unlockButton;

    [SerializeField]
    private FadeEffect lockPanel;


    [SerializeField]
    UnityEngine.Events.UnityEvent OnPasswordValid;

    [SerializeField]
    private GameObject textErr;

    private void Start()
    {
        // Masks the typed characters of the input field.
        passwordInputField.SetPasswordChar();

        unlockButton.onClick.AddListener(CheckPassword);
    }

    #region password handling

    /// <summary>
    /// used to relock the UI
    /// SHOULD BE USED after parental gate interuption routines
    /// </summary>
    public void Lock()
    {
        // The field is cleared so a previously typed password cannot unlock again without being
        // re-entered.
        passwordInputField.text = "";
        lockPanel.gameObject.SetActive(true);
        textErr.SetActive(false);

    }

    /// <summary>
    /// assess the password from the logged account
    /// </summary>
    private void CheckPassword()
    {
        if(Session.auth != null)
        {
            // Compared directly against the stored password of the logged session; the match is
            // case-sensitive.
            if (passwordInputField.text.Equals(Session.auth.pwd))
            {
                lockPanel.Show(false);
                textErr.SetActive(false);
                // Listeners run only after the panel is hidden.
                OnPasswordValid.Invoke();

            }
            else
            {
                textErr.SetActive(true);
            }
        }
        else
        {
            Debug.LogError("something went wrong");
        }
    }
    #endregion password handling
}
