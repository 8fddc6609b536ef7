/*
 * Shows translated result panels for server responses. A Request passes the matched response code
 * or a network failure to HandleError, which picks the text and opens the success or error panel.
 * The error panel's buttons close it, quit the application, or send the stored request again. The
 * handler registers itself with the ServiceLocator in Start, so that has to run before a Request
 * looks it up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HttpResponseCodeHandler : MonoBehaviour
{
    [Header("UI")]

    [SerializeField]
    private GameObject successPanel;

    [SerializeField]
    private GameObject errorPanel;

    [SerializeField]
    private TextMeshProUGUI successText;

    [SerializeField]
    private TextMeshProUGUI errorText;

    [SerializeField]
    private Button retryButton;

    [SerializeField]
    private Button backButton;

    [SerializeField]
    private Button quitButton;

    /// <summary>
    /// The request from the most recent HandleError call; Retry sends this one again.
    /// </summary>
    Request currentRequest;

    LanguageManager languageManager;

    private void Start()
    {
        ServiceLocator.AddService<HttpResponseCodeHandler>(gameObject);

        languageManager = ServiceLocator.GetService<LanguageManager>(false);

        backButton.onClick.AddListener(Back);
        quitButton.onClick.AddListener(Quit);
        retryButton.onClick.AddListener(Retry);
    }

    public void HandleError(HttpResponseCode pHttpResponseCode, Request pRequest)
    {
        currentRequest = pRequest;

        // Codes with shouldWarn false show no panel at all.
        if (pHttpResponseCode.shouldWarn == true)
        {
            string errorMessage = "";
            if (!string.IsNullOrEmpty(pHttpResponseCode.message))
            {
                errorMessage = languageManager.GetText(pHttpResponseCode.message);
            }
            else
            {
                // With no message key, the text falls back to "unknown_error" and gets the numeric
                // code as an argument, so code 418 is passed as "418".
                errorMessage = languageManager.GetText("unknown_error", pHttpResponseCode.code.ToString());
            }

            if (pHttpResponseCode.isSuccess == false)
            {
                errorText.text = errorMessage;

                // Retry and Quit appear only when the code allows them, while Back is always
                // shown.
                retryButton.gameObject.SetActive(pHttpResponseCode.canRetry);
                quitButton.gameObject.SetActive(pHttpResponseCode.canQuit); 
                errorPanel.SetActive(true);
            }
            else
            {
                // A success response puts the same translated text into the success panel instead.
                successText.text = errorMessage;
                successPanel.SetActive(true);
            }
        }
    }

    public void NetworkError(Request pRequest)
    {
        HttpResponseCode httpResponseCode = new HttpResponseCode();
        // A message is a text key: HandleError translates it.
        httpResponseCode.message = "network_error";
        httpResponseCode.isSuccess = false;
        httpResponseCode.shouldWarn = true;
        httpResponseCode.canQuit = true;
        httpResponseCode.canRetry = true;

        HandleError(httpResponseCode, pRequest);
    }

    private void Retry()
    {
        errorPanel.SetActive(false);
        // Request.Retry disposes the old web request, rebuilds it from the saved data and sends it
        // again.
        currentRequest.Retry();
    }

    private void Back()
    {
        errorPanel.SetActive(false);
    }

    private void Quit()
    {
        Application.Quit();
    }
}
