using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;



namespace CalleRo.UI.MediaPlayer
{
    public class AudioFromURL : MonoBehaviour
    {
        /// <summary>
        /// Before Start only the field is stored; after it, a new download starts.
        /// </summary>
        public string URL { set { url = value; if (isReady) StartCoroutine(DownloadAudioFromURL(url)); } }

        [Header("Parameters")]
        [SerializeField]
        private string url;

        [Header("UI")]
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Button pauseButton;
        [SerializeField]
        private Button resetButton;
        [SerializeField]
        private GameObject progressBar;

        private AudioSource audioSource;
        private bool isReady = false;


        private void Awake()
        {
            audioSource = GetComponentInChildren<AudioSource>();
            pauseButton.gameObject.SetActive(false);
        }

        private void Start()
        {
            isReady = true;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            StartCoroutine(DownloadAudioFromURL(url));
        }

        private void OnEnable()
        {
            playButton.onClick.AddListener(PlayAudio);
            pauseButton.onClick.AddListener(PauseAudio);
            resetButton.onClick.AddListener(ResetAudio);
        }



        /// <summary>
        /// Explicitly rewinds to sample 0 so the next Play starts from the beginning.
        /// </summary>
        private void ResetAudio()
        {
            audioSource.Stop();
            audioSource.timeSamples = 0;
            playButton.gameObject.SetActive(true);
            pauseButton.gameObject.SetActive(false);
        }

        private void PauseAudio()
        {
            audioSource.Pause();
            playButton.gameObject.SetActive(true);
            pauseButton.gameObject.SetActive(false);

        }

        private void PlayAudio()
        {
            audioSource.Play();
            playButton.gameObject.SetActive(false);
            pauseButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// When playback reaches the clip's end (the source stops while the pause button still
        /// shows, so not paused), the player rewinds and shows the play button again.
        /// </summary>
        private void Update()
        {
            if (audioSource.clip != null && pauseButton.gameObject.activeSelf && !audioSource.isPlaying)
            {
                ResetAudio();
            }
        }

        /// <summary>
        /// A first GET reads only the Content-Type to choose the decoder, and the file is then
        /// fetched a second time as a clip. Types other than audio/wav and audio/mpeg, and no type
        /// (no headers from a failed first GET, or no Content-Type), fall back to UNKNOWN.
        /// </summary>
        private IEnumerator DownloadAudioFromURL(string audioUrl)
        {
            UnityWebRequest requestHeader = UnityWebRequest.Get(audioUrl);

            yield return requestHeader.SendWebRequest();

            string contentType = null;
            requestHeader.GetResponseHeaders()?.TryGetValue("content-type", out contentType);

            var request = contentType switch
            {
                "audio/wav" => UnityWebRequestMultimedia.GetAudioClip(audioUrl, AudioType.WAV),
                "audio/mpeg" => UnityWebRequestMultimedia.GetAudioClip(audioUrl, AudioType.MPEG),
                _ => UnityWebRequestMultimedia.GetAudioClip(audioUrl, AudioType.UNKNOWN)
            };

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                var contentClip = DownloadHandlerAudioClip.GetContent(request);
                audioSource.clip = contentClip;
            }
            else
            {
                Debug.LogError("Impossible to download audio: " + request.error, this.gameObject);
            }
        }
    }
}
