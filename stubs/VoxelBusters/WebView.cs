// Stand-in for VoxelBusters Essential Kit WebView (a native web view over the game): a plain stand-in. Nothing is
// shown or fetched: it keeps its URL, frame, style and visibility (internal `url`, `visible`) and logs
// "WebView load <url>", "WebView show <url>", "WebView hide <url>". LoadURL raises OnLoadStart in the next frame and
// OnLoadFinish (no error) in the frame after, then shows the view when AutoShowOnLoadFinish is set.
using UnityEngine;
using VoxelBusters.CoreLibrary;

namespace VoxelBusters.EssentialKit
{
    public enum WebViewStyle { Default, Popup }

    public class WebView : MonoBehaviour
    {
        internal string url;
        internal bool visible;
        private int loads;

        public static event Callback<WebView> OnShow;
        public static event Callback<WebView> OnHide;
        public static event Callback<WebView> OnLoadStart;
        public static event EventCallback<WebView> OnLoadFinish;

        internal static void ResetForTests()
        {
            OnShow = OnHide = OnLoadStart = null;
            OnLoadFinish = null;
        }

        public static WebView CreateInstance() => new GameObject("WebView").AddComponent<WebView>();

        public Rect Frame { get; set; }
        public WebViewStyle Style { get; set; }
        public bool AutoShowOnLoadFinish { get; set; }
        public bool CanBounce { get; set; } = true;
        public bool ScalesPageToFit { get; set; }

        public void Show()
        {
            visible = true;
            Debug.Log("WebView show " + url);
            OnShow?.Invoke(this);
        }

        public void Hide()
        {
            visible = false;
            Debug.Log("WebView hide " + url);
            OnHide?.Invoke(this);
        }

        /// <summary>Starts loading; a later LoadURL supersedes a load not yet finished. A destroyed view stops loading.</summary>
        public void LoadURL(URLString url)
        {
            this.url = url.ToString();
            int load = ++loads;
            Debug.Log("WebView load " + this.url);
            EngineHost.Post(() =>
            {
                if (this == null || load != loads) return;
                OnLoadStart?.Invoke(this);
                EngineHost.Post(() =>
                {
                    if (this == null || load != loads) return;
                    OnLoadFinish?.Invoke(this, null);
                    if (AutoShowOnLoadFinish && !visible) Show();
                });
            });
        }
    }

    public static class WebViewExtensions
    {
        public static void SetFullScreen(this WebView webView) => webView.Frame = new Rect(0, 0, Screen.width, Screen.height);

        /// <summary>The frame in screen pixels from fractions of the screen (origin top left).</summary>
        public static void SetNormalizedFrame(this WebView webView, Rect normalizedRect) =>
            webView.Frame = new Rect(normalizedRect.x * Screen.width, normalizedRect.y * Screen.height,
                normalizedRect.width * Screen.width, normalizedRect.height * Screen.height);
    }
}
