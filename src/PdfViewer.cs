/*
 * Holds a PDF URL that can be replaced at runtime and opens it either through WebViewVideos' web
 * view or with Application.OpenURL.
 */
using UnityEngine;

public class PdfViewer : MonoBehaviour
{
    [SerializeField] private string urlPdf;

    public void LinkNewWebView(string urlData)
    {
        urlPdf = urlData;
    }
    public void OpenWebView()
    {
        WebViewVideos.instance.NewWebView(urlPdf);
    }

    public void OpenWebPage()
    {
        Application.OpenURL(urlPdf);
    }
}
