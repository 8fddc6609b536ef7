/*
 * Opens web pages in native web views, either full screen or inside a screen region marked by
 * three scene objects or by a UI RectTransform. Only the latest view is tracked in currentWebView.
 * Before the framed methods create a new view, they hide the one tracked by the static instance,
 * so Start must have run first. While the component is enabled it listens to the web view events,
 * which are only logged.
 */
using UnityEngine;
using VoxelBusters.EssentialKit;
using VoxelBusters.CoreLibrary;

public class WebViewVideos : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component's first frame; both framed
    /// overloads dereference it.
    /// </summary>
    public static WebViewVideos instance;
    /// <summary>
    /// Replaced on every call that creates a view; earlier views are only hidden by the framed
    /// overloads, not destroyed here.
    /// </summary>
    private WebView currentWebView;
    [SerializeField] LoadingBar loadingBar;

    void OnEnable()
    {
        // These are static events on WebView, so the handlers fire for any web view, not just
        // currentWebView; OnDisable removes exactly these four subscriptions.
        WebView.OnShow += OnWebViewShow;
        WebView.OnHide += OnWebViewHide;
        WebView.OnLoadStart += OnWebViewLoadStart;
        WebView.OnLoadFinish += OnWebViewLoadFinish;
    }

    void OnDisable()
    {
        WebView.OnShow -= OnWebViewShow;
        WebView.OnHide -= OnWebViewHide;
        WebView.OnLoadStart -= OnWebViewLoadStart;
        WebView.OnLoadFinish -= OnWebViewLoadFinish;
    }

    void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Unlike the framed overloads, this does not hide the previously tracked view before replacing
    /// it.
    /// </summary>
    public void NewWebView(string url)
    {
        currentWebView = WebView.CreateInstance();
        currentWebView.SetFullScreen();
        currentWebView.LoadURL(URLString.URLWithPath(url));
        Debug.Log("Webview urls:" + url);
        currentWebView.Show();
    }

    public void NewWebViewInFrame(string url, GameObject upleft, GameObject upright, GameObject downleft)
    {
        instance.HideCurrentWebView();
        currentWebView = WebView.CreateInstance();
        currentWebView.Style = WebViewStyle.Popup;
        currentWebView.ScalesPageToFit = true;
        currentWebView.CanBounce = false;
        currentWebView.AutoShowOnLoadFinish = true;

        // Viewport x runs from 0 at the left to 1 at the right, so a top-left corner at 0.2 and a
        // top-right corner at 0.8 give a width of 0.6.
        float width = Camera.main.WorldToViewportPoint(upright.transform.position).x -
                      Camera.main.WorldToViewportPoint(upleft.transform.position).x;

        float height = Camera.main.WorldToViewportPoint(upleft.transform.position).y -
                       Camera.main.WorldToViewportPoint(downleft.transform.position).y;

        // Viewport y grows upward, while the frame's y is measured from the top, hence 1 - y: a
        // top-left corner at viewport y 0.9 gives a frame y of 0.1.
        Rect frame = new Rect(Camera.main.WorldToViewportPoint(upleft.transform.position).x,
                              1 - Camera.main.WorldToViewportPoint(upleft.transform.position).y,
                              width, height);

        currentWebView.SetNormalizedFrame(frame);

        // Attach webview to the same parent as the upleft object
        currentWebView.transform.SetParent(upleft.transform.parent);

        currentWebView.LoadURL(URLString.URLWithPath(url));
        currentWebView.Show();
    }
    public void NewWebViewInFrame(string url, RectTransform rectTransform, float scaleFactor)
    {
        instance.HideCurrentWebView();
        currentWebView = WebView.CreateInstance();

        // Create a new RectTransform for the WebView
        RectTransform webViewRectTransform = currentWebView.gameObject.AddComponent<RectTransform>();

        currentWebView.Style = WebViewStyle.Default;
        currentWebView.ScalesPageToFit = true;
        currentWebView.CanBounce = false;
        currentWebView.AutoShowOnLoadFinish = true;

        // Apply the scale factor to the RectTransform's size
        Rect componentRect = rectTransform.rect;
        // Only the size is scaled; for example, a 400 by 300 rect with scaleFactor 1.5 gives 600
        // by 450, while x and y keep the rect's local values.
        float scaledWidth = componentRect.width * scaleFactor;
        float scaledHeight = componentRect.height * scaleFactor;

        Vector3 normalizedPos = Camera.main.WorldToViewportPoint(rectTransform.position);

        // Calculate the frame based on the scaled size
        Rect frame = new Rect(componentRect.x, componentRect.y, scaledWidth, scaledHeight);

        // Set the size and position of the WebView
        currentWebView.Frame = frame;

        // Attach webview to the same parent as the RectTransform
        webViewRectTransform.parent = rectTransform;
        webViewRectTransform.position = rectTransform.position;

        currentWebView.LoadURL(URLString.URLWithPath(url));
        currentWebView.Show();

    }
    /// <summary>
    /// The style is switched to Popup before going full screen; this does nothing if no view has
    /// been created yet.
    /// </summary>
    public void SetFullScreen()
    {
        if (currentWebView != null)
        {
            currentWebView.Style = WebViewStyle.Popup;
            currentWebView.SetFullScreen();
        }
    }

    /// <summary>
    /// The null check lets callers, including the framed overloads, call this before any view
    /// exists.
    /// </summary>
    public void HideCurrentWebView()
    {
        if (currentWebView != null)
        {
            currentWebView.Hide();
        }
    }

    private void OnWebViewShow(WebView result)
    {
        Debug.Log("Webview is being displayed : " + result);
    }

    private void OnWebViewHide(WebView result)
    {
        Debug.Log("Webview is hidden : " + result);
    }

    private void OnWebViewLoadStart(WebView result)
    {
        Debug.Log("Webview is loading :" + result);
    }

    /// <summary>
    /// Only the view is logged; the error argument is not read, so failed and successful loads
    /// produce the same message.
    /// </summary>
    private void OnWebViewLoadFinish(WebView result, Error error)
    {
        Debug.Log("Webview has finished loading :" + result);
    }
}
