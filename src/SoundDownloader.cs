/*
 * Downloads an audio clip from a URL and assigns it to this object's AudioSource, optionally
 * caching clips by URL, while a loading bar shows progress. A request made while the object is
 * inactive is flagged and started from OnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SoundDownloader : MonoBehaviour
{
    [SerializeField] bool allowCache;
    [SerializeField] LoadingBar loadingBar;

    AudioSource audioSource;
    /// <summary>
    /// Last URL that was set, kept so OnEnable can start its download.
    /// </summary>
    string url = "";
    Dictionary<string, AudioClip> cache;
    bool requestDownload;

    public AudioClip CurrentClip { get; private set; }

    private void Start()
    {
        if (allowCache)
            cache = new Dictionary<string, AudioClip>();
    }

    private void OnEnable()
    {
        if (requestDownload)
            StartCoroutine(DownloadAudio(url));
    }

    private void OnDisable()
    {
        // Disabling the object stops any download in flight; requestDownload is still set then, so
        // that download starts again on the next enable.
        StopAllCoroutines();
    }

    /// <summary>
    /// The argument is an address and an audio type joined by $. Null or empty strings are ignored.
    /// </summary>
    public void SetAudio(string pUrl)
    {
        if (pUrl != null && !pUrl.Equals(""))
        {
            url = pUrl;
            if (!audioSource)
                audioSource = gameObject.GetComponent<AudioSource>();

            // Creates the cache here as well, for when SetAudio runs before Start.
            if (allowCache && cache == null)
                cache = new Dictionary<string, AudioClip>();

            RemoveAudio();

            // A cached clip is assigned at once, and the download below still runs afterwards.
            if (allowCache && cache.ContainsKey(pUrl))
                SetAudio(cache[pUrl]);

            if (gameObject.activeInHierarchy)
                StartCoroutine(DownloadAudio(pUrl));
            else
                requestDownload = true;
        }
    }

    public void SetAudio(AudioClip pAudioClip)
    {
        if (!audioSource)
            audioSource = gameObject.GetComponent<AudioSource>();

        CurrentClip = pAudioClip;
        audioSource.clip = pAudioClip;
    }

	public void RemoveAudio() 
	{
		if (!audioSource)
            audioSource = gameObject.GetComponent<AudioSource>();

        if (audioSource.clip)
        {
            audioSource.clip = null;
            // Unloading frees the previous clip once nothing references it.
            Resources.UnloadUnusedAssets();
        }
	}

    IEnumerator DownloadAudio(string pMediaUrl)
    {
        loadingBar.Open();
        requestDownload = true;
        string url = pMediaUrl.Split('$')[0];
        // The part after $ is uppercased and parsed as an AudioType, so mpeg becomes
        // AudioType.MPEG.
        string type = pMediaUrl.Split('$')[1];

        Debug.Log(url);
        Debug.Log(type);
        AudioType audioType = (AudioType)Enum.Parse(typeof(AudioType), type.ToUpper());

        UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(url, audioType);

        // The bar moves to 70 before sending, to 90 once a clip is set, then to 99 and 100 before
        // it closes.
        loadingBar.SetValue(70);

        yield return www.SendWebRequest();

        // Any failure (no connection, an HTTP error, undecodable data) is only logged: nothing is set or cached.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
            loadingBar.SetValue(99);
        }
        else
        {
            AudioClip audioClip = DownloadHandlerAudioClip.GetContent(www);
            SetAudio(audioClip);
            loadingBar.SetValue(90);
            // The cache key is the full string, including the type suffix.
            if (allowCache && !cache.ContainsKey(pMediaUrl))
                cache.Add(pMediaUrl, audioClip);
            loadingBar.SetValue(99);
        }
        loadingBar.SetValue(100);
        loadingBar.Close();
        // Cleared only when the download ends, so a download stopped by disabling the object stays
        // pending.
        requestDownload = false;
    }

    public void ClearCache()
    {
        if (cache != null && cache.Count > 0)
            cache.Clear();
    }
}
