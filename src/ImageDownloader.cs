using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// a class to handle basic image dsplay
/// can reveive a local sprite or a url (which mean downloading it)
/// can be configured to use a cache
/// </summary>
public class ImageDownloader : MonoBehaviour
{


    [SerializeField]
    private bool allowCache;

    [SerializeField]
    private LoadingBar loadingBar;

    /// <summary>
    /// in case of fullscreen image use
    /// </summary>
    [SerializeField]
    private GameObject fullscreenImage;

    [SerializeField]
    private AspectRatioFitter aspectRatioFitter;

    private string url = "";

    private Image image;

    public Sprite CurrentSprite { get; private set; }

    /// <summary>
    /// cache for loaded medias
    /// </summary>
    private Dictionary<string, Sprite> cache;
    /// <summary>
    /// Set when a url arrives while the object is inactive, and while a download runs, so OnEnable
    /// can start the download (again) once it becomes active.
    /// </summary>
    private bool requestDownload;

    private void Start()
    {
        if(allowCache)
            cache = new Dictionary<string, Sprite>();
    }

    private void OnEnable()
    {

        // Coroutines cannot start on an inactive object, hence the deferred download here.
        if (requestDownload)
            StartCoroutine(DownloadImage(url));
        
        if (fullscreenImage && isActiveAndEnabled)
            fullscreenImage.SetActive(true);
    }
    private void OnDisable()
    {
        // Stopping coroutines on disable cancels any in-flight download; requestDownload is
        // still set then, so that download starts again on the next enable.
        StopAllCoroutines();
        if (fullscreenImage)
            fullscreenImage.SetActive(false);
    }

    /// <summary>
    /// set a image form its url
    /// </summary>
    /// <param name="pUrl"></param>
    public void SetImage(string pUrl)
    {
        if (pUrl != null && !pUrl.Equals(""))
        {
            url = pUrl;

            if (!image)
            {
                image = GetComponent<Image>();
            }
            // The cache may be needed before Start has run, so it is created lazily here too.
            if(allowCache && cache == null)
                cache = new Dictionary<string, Sprite>();

            //clear image sprite
            RemoveImage();

            //test if the image is cache
            if (allowCache && cache.ContainsKey(pUrl))
            {
                // A cache hit shows the sprite immediately, but the download below still runs and
                // replaces it.
                SetImage(cache[pUrl]);
            }

            Debug.Log(gameObject.activeInHierarchy);

            //launch WWW request if the gameObject is active
            if (gameObject.activeInHierarchy)
                StartCoroutine(DownloadImage(pUrl));
            else
                requestDownload = true;
        }
    }

    /// <summary>
    /// set the image from a local sprite
    /// </summary>
    /// <param name="pSprite"></param>
    public void SetImage(Sprite pSprite) {

        if (!image)
        {
            image = GetComponent<Image>();
        }

        CurrentSprite = pSprite;
        image.sprite = pSprite;
        // This renames the sprite object itself, which is shared with the cache entry.
        image.sprite.name = "image";
        image.preserveAspect = true;

        if(aspectRatioFitter != null)
            aspectRatioFitter.aspectRatio = image.sprite.textureRect.width / image.sprite.textureRect.height;
    }

    /// <summary>
    /// remove the current image on display, allow memory to be freed
    /// </summary>
    public void RemoveImage()
    {
        if (!image)
        {
            image = GetComponent<Image>();
        }
        if (image.sprite)
        {
            image.sprite = null;
            // Clearing the reference first lets the unused-assets pass actually release the
            // previous texture.
            Resources.UnloadUnusedAssets();
        }
    }

    #region WWW request


    /// <summary>
    /// loading the texture from the url
    /// </summary>
    /// <param name="pMediaUrl"> the url</param>
    /// <returns></returns>
    private IEnumerator DownloadImage(string pMediaUrl)
    {
        if(loadingBar != null)
            loadingBar.Open();

        Debug.Log(url);

        // Kept set until the download ends, so a disable that stops it has the next enable restart it.
        requestDownload = true;

        UnityWebRequest request = UnityWebRequestTexture.GetTexture(pMediaUrl);

        if (loadingBar != null)
            loadingBar.SetValue(5);

        yield return request.SendWebRequest();

        if (loadingBar != null)
            loadingBar.SetValue(40);

        switch (request.result)
        {
            case UnityWebRequest.Result.ConnectionError:
                Debug.Log(request.error);
                break;
            case UnityWebRequest.Result.ProtocolError:
            case UnityWebRequest.Result.DataProcessingError:
                Debug.Log(request.error);
                break;
            default:

                Texture2D texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                Rect rect = new Rect(0, 0, texture.width, texture.height);
                // Pivot at the centre, one pixel per unit.
                Sprite sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 1);

                SetImage(sprite);

                if (allowCache)
                {
                    // Guarded because the same url can complete more than once, and Add throws on
                    // a duplicate key.
                    if (!cache.ContainsKey(pMediaUrl))
                        cache.Add(pMediaUrl, sprite);
                }

                break;
        }

        if (loadingBar != null)
            loadingBar.SetValue(100);

        if (loadingBar != null)
            loadingBar.Close();
        requestDownload = false;
    }
    #endregion WWW request


    public void ClearCache()
    {
        if(cache != null)
        {
            if (cache.Count > 0)
                cache.Clear();
        }
    }

}
