/*
 * Runs a contact form panel. While the user types, a counter shows how many characters are left,
 * and the email field is checked by a RegexChecker that reveals a warning when it fails. A valid
 * email and a non-empty message fill a text template from Resources, which is posted through a
 * Request to a fixed support address.
 */
using System.Collections.Generic;
using System.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Contact : MonoBehaviour
{
    /// <summary>
    /// Example: maxChar 500 with 120 characters typed gives 380.
    /// </summary>
    public int CharLeftCount { get { return maxChar - messageInputfield.text.Length; } }

    [SerializeField]
    private Button contactButton = null;
    [SerializeField]
    private GameObject contactPanel = null;

    [Space(5)]
    [SerializeField]
    private TMP_InputField emailInputfield = null;
    [SerializeField]
    private RegexChecker emailRegex = null;
    [SerializeField]
    private TextMeshProUGUI invalidEmailText = null;

    [Space(5)]
    [SerializeField]
    private TMP_InputField messageInputfield = null;
    [SerializeField]
    private TextMeshProUGUI charLeftText = null;
    [SerializeField]
    private int maxChar = 0;

    [Space(5)]
    [SerializeField]
    private Button sendEmailButton = null;

    [Space(5)]
    [SerializeField] 
    private Request sendEmailRequest = null;

    private string email_receiver = "contact@support.example";
    private string objectText = "[APP] Nouveau message d'un utilisateur de l'application";
    private string emailTemplatePath = "text/email_contact_template_fr";

    private void Start()
    {
        contactButton.onClick.AddListener(OpenContactPanel);
        sendEmailButton.onClick.AddListener(TrySendEmail);

        // Sets the field's limit to maxChar, so typing stops at the limit the counter is based on.
        messageInputfield.characterLimit = maxChar;
        messageInputfield.onValueChanged.AddListener((string a)=> { charLeftText.text = CharLeftCount.ToString(); });

        // The warning is shown only on a regex failure. It is hidden again when the panel opens,
        // on a valid send and on success.
        emailRegex.RegexUnmatch += () => { invalidEmailText.gameObject.SetActive(true); };
    }



    private void OpenContactPanel()
    {
        invalidEmailText.gameObject.SetActive(false);

        emailInputfield.text = Session.parent.email;
        messageInputfield.text = "";

        contactPanel.SetActive(true);

        // The message was just cleared, so the full limit is what is left.
        charLeftText.text = messageInputfield.characterLimit.ToString();
    }

    public void TrySendEmail()
    {
        // Both checks must pass. An empty message is dropped with no warning.
        if (emailRegex.Check() == true && (string.IsNullOrEmpty(messageInputfield.text) == false))
        {
            invalidEmailText.gameObject.SetActive(false);
            Debug.Log("OK !");
            SendEmail();
        }
    }

    private void SendEmail()
    {

        string newMessage = Resources.Load<TextAsset>(emailTemplatePath).text;
        // User input is HTML-encoded before it is inserted. Newlines are swapped for breaks
        // afterwards, so the tags are not encoded, and line breaks from both the template and the
        // user become breaks.
        newMessage = newMessage.Replace("{email}", WebUtility.HtmlEncode(emailInputfield.text));
        newMessage = newMessage.Replace("{message}", WebUtility.HtmlEncode(messageInputfield.text));
        newMessage = newMessage.Replace("\n", "</br>");

        Dictionary<string, string> body = new Dictionary<string, string>();
        body.Add("email_destinataire", email_receiver);
        body.Add("objet", objectText);
        body.Add("message", newMessage);

        sendEmailRequest.Prepare(body);
        sendEmailRequest.AddSuccessListener(SendEmailSuccess);
        sendEmailRequest.Send();
    }

    void SendEmailSuccess()
    {
        invalidEmailText.gameObject.SetActive(false);
        // Only the message is cleared. The email field keeps its value for the next send.
        messageInputfield.text = "";
    }
}
