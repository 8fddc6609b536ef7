/*
 * Sends a Firebase password-reset email to the address typed in emailInput when the button on this
 * object is clicked. The button is disabled so the request is not repeated, and the message shows
 * once the call returns.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CalleRo.Firebase;


namespace CalleRo.UI
{
    public class PasswordForget : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField emailInput;
        [SerializeField]
        private TextMeshProUGUI messageOutput;

        private Button sendButton;



        private void Awake()
        {
            sendButton = GetComponent<Button>();
        }

        private void Start()
        {
            messageOutput.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Each time the panel is enabled, the message hides and the button works again.
            messageOutput.gameObject.SetActive(false);
            sendButton.interactable = true;
        }



        public async void OnClick()
        {
            sendButton.interactable = false;

            await FirebaseSetup.auth.SendPasswordResetEmailAsync(emailInput.text);

            messageOutput.gameObject.SetActive(true);
        }
    }
}
