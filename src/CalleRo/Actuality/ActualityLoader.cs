/*
 * Loads news items at start and shows them on a Unity screen. Start hides the media views, then
 * GetActuality awaits the Firestore gateway and ProcessActuality builds the list. An empty list
 * shows a placeholder title, one item hides the list canvas, and several fill it with clickable
 * entries. Every case that has items then shows the first one through FillActualityContent, which
 * resets the panel and is also what each list button calls.
 */
using System.Collections.Generic;
using UnityEngine;
using CalleRo.Database;
using TMPro;
using VoxelBusters.CoreLibrary;
using CalleRo.Utils.Extensions;
using UnityEngine.UI;
using CalleRo.MediaPlayer;

namespace CalleRo.Actuality
{
    public class ActualityLoader : MonoBehaviour
    {
        [Header("News list")]
        [SerializeField] private GameObject actualityListCanvas;
        [SerializeField] private GameObject actualityListContainer;
        [SerializeField] private GameObject actualityListItemPrefab;
        
        [Header("Content")]
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private ImageFromURL imageDisplay;
        [SerializeField] private CalleRo.UI.MediaPlayer.VideoFromURL videoPlayer;
        [SerializeField] private CalleRo.UI.MediaPlayer.AudioFromURL audioPlayer;

        [Header("Buttons")]
        [SerializeField] private Button pdfButton;
        [SerializeField] private Button urlButton;
        
        /// <summary>
        /// Last fetched list; it stays null until the await in GetActuality completes, and
        /// ProcessActuality reads it only after that.
        /// </summary>
        private List<ActualityData> actualityList;
        

        void Start()
        {
            ResetActualityDisplay();
            GetActuality();
        }

        void ResetActualityDisplay()
        {
            imageDisplay.gameObject.SetActive(false);
            videoPlayer.gameObject.SetActive(false);
            audioPlayer.gameObject.SetActive(false);
        }
        
        public async void GetActuality()
        {
            actualityList = await ((IActualityDataGateway)new ActualityFirestoreImpl()).GetActualityDataListAsync();
            ProcessActuality();
        }

        private void ProcessActuality()
        {
            int number = actualityList.Count;
            // An empty list leaves the list canvas and media views untouched and only sets the
            // title, so nothing is filled.
            if (number <= 0)
            {
                title.text = "No news for the moment";
                return;
            }
            else if (number == 1)
            {
                actualityListCanvas.SetActive(false);
            }
            else
            {
                actualityListCanvas.SetActive(true);
                // Old entries are cleared first so a repeated call doesn't duplicate buttons.
                // Unavailable items get no entry but still count toward number.
                actualityListContainer.transform.RemoveAllChilds();
                foreach (var actuality in actualityList)
                {
                    if (actuality.isAvailable)
                    {
                        var actualityItem = Instantiate(actualityListItemPrefab, actualityListContainer.transform);
                        actualityItem.GetComponentInChildren<TextMeshProUGUI>().text = actuality.title;
                        StartCoroutine((actualityItem.GetComponentInChildren<RawImage>()).SetTextureFormURL(actuality.coverURL));
                        Button button = actualityItem.GetComponent<Button>();
                        // Each iteration's actuality is captured separately, so each button fills
                        // the panel with its own item.
                        button.onClick.AddListener(() => FillActualityContent(actuality));
                    }
                }
            }
            // The first item is shown even if its isAvailable is false, since the flag only
            // filters list entries.
            FillActualityContent(actualityList[0]);
        }
        
        private void FillActualityContent(ActualityData actuality)
        {
            // Hiding the media views and description first means a field the new item lacks
            // doesn't keep the previous item's content.
            ResetActuality();
            title.text = actuality.title;
            if (!string.IsNullOrEmpty(actuality.description))
            {
                description.gameObject.SetActive(true);
                description.text = actuality.description;
            }

            // Listeners are removed before adding; otherwise selecting several items would stack
            // handlers and open several URLs per click.
            pdfButton.onClick.RemoveAllListeners();
            if (!string.IsNullOrEmpty(actuality.pdfURL))
            {
                pdfButton.gameObject.SetActive(true);
                pdfButton.onClick.AddListener(() => Application.OpenURL(actuality.pdfURL));
            }
            else
            {
                pdfButton.gameObject.SetActive(false);
            }

            urlButton.onClick.RemoveAllListeners();
            if (!string.IsNullOrEmpty(actuality.webURL))
            {
                urlButton.gameObject.SetActive(true);
                urlButton.onClick.AddListener(() => Application.OpenURL(actuality.webURL));
            }
            else
            {
                urlButton.gameObject.SetActive(false);
            }

            // A null media list returns after the text and buttons are set, leaving every media
            // view hidden by ResetActuality.
            if (actuality.medias == null)
            {
                return;
            }

            // Each media type has one view, so a later entry of the same type overwrites the URL:
            // two images leave only the second one shown.
            foreach (var media in actuality.medias)
            {
                switch (media.mediaType)
                {
                    case MediaData.MediaType.Image:
                        imageDisplay.gameObject.SetActive(true);
                        imageDisplay.URL = media.url;
                        break;
                    case MediaData.MediaType.Audio:
                        audioPlayer.gameObject.SetActive(true);
                        audioPlayer.URL = media.url;
                        break;
                    case MediaData.MediaType.Video:
                        videoPlayer.gameObject.SetActive(true);
                        videoPlayer.URL = media.url;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }

        }
        
        /// <summary>
        /// Unlike ResetActualityDisplay, this also hides the description.
        /// </summary>
        private void ResetActuality()
        {
            videoPlayer.gameObject.SetActive(false);
            audioPlayer.gameObject.SetActive(false);
            imageDisplay.gameObject.SetActive(false);
            description.gameObject.SetActive(false);
        }
    }
}
