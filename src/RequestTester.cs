/*
 * Sends two profile update requests from the keyboard. Holding U and pressing P sends the password
 * update, and holding U and pressing E sends the email update. GetKeyDown fires once per press, so
 * each press sends one request. Each update builds a one-field dictionary, prepares its request
 * without a token, then sends it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RequestTester : MonoBehaviour
{
    [SerializeField]
    Request updateUserEmailRequest;
    [SerializeField]
    Request updateUserPasswordRequest;

    private void Update()
    {
        if (Input.GetKey(KeyCode.U))
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                UpdatePassword();
            }
        }

        if (Input.GetKey(KeyCode.U))
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                UpdateEmail();
            }
        }
    }

    void UpdatePassword()
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        d.Add("password_user", "PASSWORD_PLACEHOLDER");

        updateUserPasswordRequest.Prepare(d);
        updateUserPasswordRequest.Send();
    }

    void UpdateEmail()
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        d.Add("email_user", "test.user@mail.example");

        updateUserEmailRequest.Prepare(d);
        updateUserEmailRequest.Send();
    }
}
