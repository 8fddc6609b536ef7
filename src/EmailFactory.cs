/*
 * Opens the device's mail client on start with a prefilled recipient, subject and body, escaping
 * the subject and body so they fit in the mailto link.
 */
using UnityEngine;
using UnityEngine.Networking;


public class EmailFactory : MonoBehaviour
{
    string email = "support@mail.example";

    // Start is called before the first frame update
    void Start()
    {
        SendEmail();
    }


    public void SendEmail()
    {
        string subject = MyEscapeURL("My Subject");
        string body = MyEscapeURL("My Body\r\nFull of non-escaped chars");

        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }
    

    string MyEscapeURL (string URL)
    {
        // EscapeURL writes spaces as '+', which mail clients keep literally, so each becomes %20,
        // turning "My Subject" into "My%20Subject".
        return UnityWebRequest.EscapeURL(URL).Replace("+","%20");
    }
}
