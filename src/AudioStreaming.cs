/*
 * Downloads an MP3 from a URL as a streamed AudioClip and plays it on demand through the assigned
 * AudioSource. SetAudio releases any previous clip before starting the download, and Play does
 * nothing until the download has finished and set clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class AudioStreaming : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    private AudioClip clip;


    /// <summary>
    /// Disabling stops a pending download as well as playback.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        Stop();
    }

    public void Play()
    {
        if (clip)
        {
            if (audioSource.isPlaying) Stop();
            audioSource.clip = clip;
            audioSource.Play();
        }
    }

    public void Stop()
    {
        if (clip != null)
            audioSource.Stop();
    }

    public void SetAudio(string url)
    {
        RemoveAudio();
        StartCoroutine(GetAudioClip(url));
    }
    public void RemoveAudio()
    {
        if (clip)
        {
            if (audioSource && audioSource.isPlaying) Stop();
            clip = null;
            // With the clip reference dropped, unloading unused assets lets the old clip's memory
            // be released.
            Resources.UnloadUnusedAssets();
        }
    }

    IEnumerator GetAudioClip(string url)
    {
        using (UnityWebRequest webRequest = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
        {
            ((DownloadHandlerAudioClip)webRequest.downloadHandler).streamAudio = true;
            webRequest.SendWebRequest();
            // Polls each frame until the request completes or reports a connection error; any
            // result other than success is then logged and leaves clip null.
            while (webRequest.result != UnityWebRequest.Result.ConnectionError && !webRequest.isDone)
                yield return null;

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(webRequest.error);
                yield break;
            }
            clip = DownloadHandlerAudioClip.GetContent(webRequest);
            audioSource.clip = clip;
        }
    }
}
