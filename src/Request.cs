using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// Sends one configured call to the backend (base url plus method) and reports success or failure
/// through both inspector UnityEvents and code-added listeners.
/// </summary>
public class Request : MonoBehaviour
{
    #region variables
    public delegate void RequestEvent();

    #region data getters

    public string ReceivedData { get { return receivedData; } }

    #endregion data getters

    #region events handlers

    public event RequestEvent RequestSuccess;
    public event RequestEvent RequestFail;
    #endregion events handlers

    [SerializeField]
    private string method;

    [SerializeField]
    private int timeOut;

    /// <summary>
    /// Every call targets this base url with the method path appended, for example base +
    /// "user/email".
    /// </summary>
    private string url = "https://api.backend.example/";

    #region request type

    private enum RequestMethod
    {
        GET,
        POST,
        PUT
    }

    [SerializeField]
    private RequestMethod type = RequestMethod.POST;


    #endregion request type

    #region UI
    [SerializeField]
    [Header("UI")]
    private GameObject loadingPanel;
    #endregion

    #region Events
    [Header("Events")]
    [SerializeField]
    private UnityEvent OnRequestSuccess;

    [SerializeField]
    private UnityEvent OnRequestFail;
    #endregion

    #region ResponsesCode

    [SerializeField]
    private List<HttpResponseCode> responsesCode;
    #endregion

    private UnityWebRequest uwr;

    private HttpResponseCodeHandler httpErrorHandler;

    private RequestData requestData;

    private string receivedData;
    #endregion

    #region Dynamic Listener

    #region listener

    /// <summary>
    /// Add listener succes if not exist
    /// </summary>
    /// <param name="listener">listern</param>
    public void AddSuccessListener(RequestEvent listener)
    {
        // Adding the same delegate twice is ignored, so repeated registration does not fire it
        // twice.
        if (!Exists(RequestSuccess, listener))
            RequestSuccess += listener;
    }

    /// <summary>
    /// Add listener fail if not exist
    /// </summary>
    /// <param name="listener">listner</param>
    public void AddFailListener(RequestEvent listener)
    {
        if (!Exists(RequestFail, listener))
            RequestFail += listener;
    }

    /// <summary>
    /// Remove every succes and fial listener
    /// </summary>
    public void RemoveAllListener()
    {
        // Clears code-added listeners only; the inspector UnityEvents are kept.
        RequestSuccess = null;
        RequestFail = null;
    }

    /// <summary>
    /// Look if a listener already exist in a list of listener
    /// </summary>
    /// <param name="pEvent">list of listener</param>
    /// <param name="pListener">listener to check</param>
    /// <returns></returns>
    private bool Exists(RequestEvent pEvent, RequestEvent pListener)
    {
        if (pEvent != null)
        {
            if (!new List<System.Delegate>(pEvent.GetInvocationList()).Contains(pListener))
                return false;
            else
                return true;
        }
        return false;
    }

    #endregion
    #endregion

    void Start()
    {
        httpErrorHandler = ServiceLocator.GetService<HttpResponseCodeHandler>(false);
    }

    /// <summary>
    /// Send a request with a json string as data
    /// </summary>
    /// <param name="pData">json string as data</param>
    /// <param name="pToken">current token, void if this not require a logged account</param>
    public void Send(string pData, Token pToken = null)
    {
        // The inputs are kept in requestData so that Retry can rebuild the same call.
        requestData = new RequestData(pData, pToken);

        uwr = PrepareRequest(url + method, type, pData, pToken);

        Send();
    }
    /// <summary>
    /// Prepare a request with a json string as data
    /// </summary>
    /// <param name="pToken">current token, void if this not require a logged account</param>
    public void Prepare(string pData = "", Token pToken = null)
    {
        requestData = new RequestData(pData, pToken);

        uwr = PrepareRequest(url + method, type, pData, pToken);
    }
    /// <summary>
    /// Prepare a request with a json string as data and params added to the API call
    /// </summary>
    /// <param name="pData">json string as data</param>
    /// <param name="pParams">parameter add to the url</param>
    /// <param name="pToken">current token, void if this not require a logged account</param>
    public void Prepare(string pData, string pParams, Token pToken = null)
    {
        requestData = new RequestData(pData, pParams, pToken);

        // pParams is appended directly after the method with no separator, so it must carry its
        // own "/" or "?".
        uwr = PrepareRequest(url + method + pParams, type, pData, pToken);
    }

    /// <summary>
    /// Prepare a request with a dictionnary as datas
    /// </summary>
    /// <param name="pData">Dictionnary of datas</param>
    /// <param name="pToken">current token, void if this not require a logged account</param>
    public void Prepare(Dictionary<string, string> pData, Token pToken = null)
    {
        requestData = new RequestData(pData, pToken);

        uwr = PrepareRequest(url + method, type, pData, pToken);
    }

    /// <summary>
    /// Prepare a request with a dictionnary as datas and params added to the API call
    /// </summary>
    /// <param name="pData">Dictionnary of datas</param>
    /// <param name="pParams">parameter add to the url</param>
    /// <param name="pToken">current token, void if this not require a logged account</param>
    public void Prepare(Dictionary<string, string> pData, string pParams, Token pToken = null)
    {
        requestData = new RequestData(pData, pParams, pToken);

        uwr = PrepareRequest(url + method + pParams, type, pData, pToken);
    }

    /// <summary>
    /// Send a prepared request
    /// </summary>
    public void Send()
    {
        // Needs uwr to be prepared first by Prepare or Send(data).
        StartCoroutine(SendRequest());
    }

    /// <summary>
    /// Set bearer token on a request
    /// </summary>
    /// <param name="pToken">Bearer token</param>
    public void SetToken(Token pToken)
    {
        if (pToken != null)
            uwr.SetRequestHeader("Authorization", "Bearer " + pToken.id_token);
    }

    #region Preparator

    /// <summary>
    /// Prepare the request from saved type stored in the requestData struct
    /// </summary>
    /// <param name="pRequestData">The saved type from the previous call</param>
    private void Prepare(RequestData pRequestData)
    {
        // If Dictionnary is not null
        if (pRequestData.dico != null)
        {
            // If Params is not null or empty
            if (!string.IsNullOrEmpty(pRequestData.param))
            {
                Prepare(pRequestData.dico, pRequestData.param, pRequestData.token);
            }
            else
                Prepare(pRequestData.dico, pRequestData.token);
            return;
        } else if (pRequestData.data != null)
        {
            // If Params is not null or empty
            if (!string.IsNullOrEmpty(pRequestData.param))
            {
                Prepare(pRequestData.data, pRequestData.param, pRequestData.token);
            }
            else
                Prepare(pRequestData.data, pRequestData.token);
            return;
        }

        Debug.LogError("<color=#000080ff><b>" + method + " : </b></color>" + "something went wrong when retrying");
    }

    /// <summary>
    /// Prepare a request with a json string as data
    /// </summary>
    /// <param name="pURL">API path</param>
    /// <param name="pMethod">method (GET, POST, PUT)</param>
    /// <param name="pData">json string as data</param>
    /// <param name="pToken">current token, void if this not require a logged account</param>
    /// <returns>A prepared request</returns>
    private UnityWebRequest PrepareRequest(string pURL, RequestMethod pMethod, string pData = "", Token pToken = null)
    {
        switch (pMethod)
        {
            case RequestMethod.GET:
                uwr = UnityWebRequest.Get(pURL);
                uwr.method = "GET";
                break;
            case RequestMethod.POST:
                // Put sends the string as it is (Post would URL-encode it as a form); the method is POST.
                uwr = UnityWebRequest.Put(pURL, pData);
                uwr.method = "POST";
                uwr.SetRequestHeader("Content-Type", "application/json");
                break;
            case RequestMethod.PUT:
                uwr = UnityWebRequest.Put(pURL, pData);
                uwr.method = "PUT";
                uwr.SetRequestHeader("Content-Type", "application/json");
                break;
        }

        // timeOut is in seconds, and 0 means UnityWebRequest applies no timeout.
        uwr.timeout = timeOut;
        SetToken(pToken);

        return uwr;
    }

    /// <summary>
    /// Prepare a request with a dictionnary as datas
    /// </summary>
    /// <param name="pURL">API path</param>
    /// <param name="pMethod">method (GET, POST, PUT)</param>
    /// <param name="pData">Dictionnary of datas </param>
    /// <param name="pToken">current token, void if this not require a logged account</param>
    /// <returns>A prepared request</returns>
    private UnityWebRequest PrepareRequest(string pURL, RequestMethod pMethod, Dictionary<string, string> pData = null, Token pToken = null)
    {
        switch (pMethod)
        {
            case RequestMethod.GET:
                uwr = UnityWebRequest.Get(pURL);
                uwr.method = "GET";
                break;
            case RequestMethod.POST:
                WWWForm form = new WWWForm();
                if (pData != null)
                {
                    foreach (var item in pData)
                    {
                        form.AddField(item.Key, item.Value);
                    }
                    uwr = UnityWebRequest.Post(pURL, form);
                }
                else
                {
                    uwr = UnityWebRequest.Post(pURL, "");

                }


                uwr.method = "POST";

                break;
            case RequestMethod.PUT:
                WWWForm form2 = new WWWForm();
                if (pData != null)
                {
                    foreach (var item in pData)
                    {
                        form2.AddField(item.Key, item.Value);
                    }
                    // PUT is built as a form Post and only then relabelled as "PUT", so the body
                    // is form-encoded either way.
                    uwr = UnityWebRequest.Post(pURL, form2);
                }
                else
                {
                    uwr = UnityWebRequest.Post(pURL, "");
                }



                uwr.method = "PUT";
                break;
        }

        uwr.timeout = timeOut;
        SetToken(pToken);

        return uwr;
    }
    #endregion Preparator

    /// <summary>
    /// Start the coroutine that send request and wait the response
    /// </summary>
    private IEnumerator SendRequest()
    {
        if (loadingPanel)
            loadingPanel.SetActive(true);

        yield return uwr.SendWebRequest();

        TreatResponse();
    }

    /// <summary>
    /// Treat the response of a request
    /// </summary>
    private void TreatResponse()
    {
        UnityWebRequest answered = uwr;
        Debug.Log(uwr.responseCode);
        // Connection errors go to the network error dialog unless the session is offline; HTTP and
        // protocol errors go through the configured response codes.
        if (uwr.result != UnityWebRequest.Result.ConnectionError || Session.offline)
        {
            // A code that is not in responsesCode counts as a failure, and nothing is shown to the
            // user.
            if (!CheckResponseCode())
            {
                receivedData = "error";
                OnRequestFail?.Invoke();
                RequestFail?.Invoke();
            }
            else
            {
                // receivedData keeps its previous value when the body is empty.
                if (uwr.downloadHandler.data != null)
                    receivedData = uwr.downloadHandler.text;
                OnRequestSuccess?.Invoke();
                RequestSuccess?.Invoke();
            }

            Debug.Log(string.Format("<color=#000080ff><b>{0} : </b></color>{1} -> {2}", method, uwr.responseCode, receivedData));
        }
        else
        {
            httpErrorHandler.NetworkError(this);
            receivedData = "error";
            Debug.Log(uwr.error);
        }

        if (loadingPanel)
            loadingPanel.SetActive(false);

        // The answered request is disposed after every response (a listener may have prepared and
        // sent a new one meanwhile), so it cannot be read again until it is prepared anew.
        answered.Dispose();
    }

    /// <summary>
    /// Check if the response code is in the registered response Code of the request (array predefined in the editor)
    /// </summary>
    /// <returns></returns>
    private bool CheckResponseCode()
    {
        if(responsesCode != null && responsesCode.Count > 0)
        {
            var response = (responsesCode.Find(r => r.code == uwr.responseCode));
            if (response != null)
            {
                httpErrorHandler.HandleError(response, this);
                return response.isSuccess;
            }
        }

        return false;

    }

    #region retry
    public void Retry()
    {
        // Disposes uwr a second time, since TreatResponse has already disposed it.
        uwr.Dispose();

        Prepare(requestData);

        Send();

    }

    private class RequestData
    {
        public string data;
        public string param;
        public Dictionary<string, string> dico;
        public Token token;

        public RequestData(string data, Token token)
        {
            this.data = data;
            this.token = token;
        }

        public RequestData(string data, string param, Token token)
        {
            this.data = data;
            this.param = param;
            this.token = token;
        }

        public RequestData(Dictionary<string, string> dico, Token token)
        {
            this.dico = dico;
            this.token = token;
        }

        public RequestData(Dictionary<string, string> dico, string param, Token token)
        {
            this.dico = dico;
            this.param = param;
            this.token = token;
        }
    }

    #endregion
}
