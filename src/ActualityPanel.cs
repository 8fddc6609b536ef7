/*
 * Fills a reusable panel from a RoundData: the title, an optional description, a sound bar, a PDF
 * viewer and one pooled button for each non-empty image or video URL. Buttons from the previous
 * call go back to the pool before new ones are taken, so the same panel serves round after round.
 * Each button's click shows either the image downloader or the video handler inside the media
 * container, loads its own URL, then goes through MediaButtonBaseClick to recolour the buttons and
 * set the arrows. After binding, the first button is clicked so the first medium is shown by
 * default.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Video;

public class ActualityPanel : MonoBehaviour
{
    [Header("Properties")]
    [SerializeField, Space(5)] private GameObject mediaContainer;
    [SerializeField] private ImageDownloader imageDownloader;
    [SerializeField] private VideoHandler videoHandler;
    [SerializeField] private SoundBar soundBar;
    [SerializeField] private SoundDownloader soundDownloader;
    [SerializeField] private Image left_arrow;
    [SerializeField] private Image right_arrow;
    [SerializeField] private PdfViewer pdfviewer;
    /// <summary>
    /// Buttons currently taken from the pool, images first and then videos; this order is what
    /// MediaButtonBaseClick uses to place the arrows.
    /// </summary>
    List<GameObject> mediaButtons;

    [Header("UI")]
    [SerializeField] private Button startButton;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private GameObject descriptionContainer;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private SimpleObjectPool mediaButtonPool;
    [SerializeField] private GameObject mediaButtonGroup;
    [SerializeField] private Color baseMediaButtonColor;
    [SerializeField] private Color selectedMediaButtonColor;

    public void SetPanel(RoundData roundData, string description)
    {
        Debug.Log("Setting up Panel");
        // The list starts null and is created on the first call; later calls reuse it after
        // clearing.
        if (mediaButtons == null)
        {
            mediaButtons = new List<GameObject>();
        }

        titleText.text = roundData.name;
        RTLChecker.CheckIfRTL(titleText);

        //Clean up the media Button Group
        foreach (var mediaButton in mediaButtons)
        {
            // Each previous button is handed back to the pool before the list is cleared, so the
            // pool can give it out again below.
            mediaButtonPool.ReturnObject(mediaButton);
        }
        mediaButtons.Clear();
        //decativate the start Button
        startButton.gameObject.SetActive(false);

        //DescriptionText

        if (!string.IsNullOrEmpty(description))
        {
            descriptionText.text = description;
            RTLChecker.CheckIfRTL(descriptionText);
            descriptionContainer.SetActive(true);
        }
        else
        {
            descriptionContainer.SetActive(false);
        }


        if (!string.IsNullOrEmpty(roundData.urlSound))
        {
            // A sound URL turns the description container on even when the description is empty; a
            // PDF URL does the same below.
            descriptionContainer.SetActive(true);
            soundDownloader.SetAudio(roundData.urlSound);
            soundBar.InitSoundBar();
            soundBar.gameObject.SetActive(true);
        }
        else
        {
            soundBar.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(roundData.urlpdf))
        {
            descriptionContainer.SetActive(true);
            pdfviewer.LinkNewWebView(roundData.urlpdf);
            pdfviewer.gameObject.SetActive(true);
        }
        else
        {
            pdfviewer.gameObject.SetActive(false);
        }

        // Media are hidden only when both arrays are empty; arrays holding nothing but empty
        // strings create no buttons yet leave these objects as they were.
        if (roundData.images.Length == 0 && roundData.videos.Length == 0)
        {
            imageDownloader.gameObject.SetActive(false);
            videoHandler.gameObject.SetActive(false);
            mediaContainer.SetActive(false);
        }


        //MediaButtons
        //Images Button Binding
        foreach (string url in roundData.images)
        {
            // Skipped URLs make no button, so button positions need not match array indexes:
            // images {"a", "", "b"} give two buttons.
            if (string.IsNullOrEmpty(url)) continue;

            var mediaButton = mediaButtonPool.GetObject();
            mediaButton.transform.SetParent(mediaButtonGroup.transform);
            mediaButton.transform.localScale = Vector3.one;

            var buttonComponent = mediaButton.GetComponent<Button>();
            // Pooled buttons still carry listeners from earlier rounds; without this a reused
            // button would also load its old URL.
            buttonComponent.onClick.RemoveAllListeners();
            // The lambda captures this iteration's url and mediaButton, so each button loads its
            // own medium.
            buttonComponent.onClick.AddListener(() =>
            {
                if (!imageDownloader.gameObject.activeSelf)
                {
                    imageDownloader.gameObject.SetActive(true);
                }
                if (!mediaContainer.gameObject.activeSelf)
                {
                    mediaContainer.gameObject.SetActive(true);
                }
                if (videoHandler.gameObject.activeSelf)
                {
                    videoHandler.gameObject.SetActive(false);
                }
                imageDownloader.SetImage(url);
                MediaButtonBaseClick(mediaButton);
            });
            mediaButtons.Add(mediaButton);
        }

        //Video Bindings
        foreach (string url in roundData.videos)
        {
            if (string.IsNullOrEmpty(url)) continue;

            var mediaButton = mediaButtonPool.GetObject();
            mediaButton.transform.SetParent(mediaButtonGroup.transform);
            mediaButton.transform.localScale = Vector3.one;

            var buttonComponent = mediaButton.GetComponent<Button>();
            buttonComponent.onClick.RemoveAllListeners();
            buttonComponent.onClick.AddListener(() =>
            {
                // A video click hides the image downloader and shows the video handler, the
                // reverse of the image click above.
                if (imageDownloader.gameObject.activeSelf)
                {
                    imageDownloader.gameObject.SetActive(false);
                }
                if (!mediaContainer.gameObject.activeSelf)
                {
                    mediaContainer.gameObject.SetActive(true);
                }
                if (!videoHandler.gameObject.activeSelf)
                {
                    videoHandler.gameObject.SetActive(true);
                }

                videoHandler.SetURL(url);


                MediaButtonBaseClick(mediaButton);
            });

            mediaButtons.Add(mediaButton);
        }

        //Set default 
        if (mediaButtons.Count != 0)
        {
            // Triggers the first button's click: the first non-empty image if any, otherwise the
            // first non-empty video.
            mediaButtons[0].GetComponent<Button>().Click();
        }


    }
    /// <summary>
    /// Paints every button in the base colour, then the clicked one in the selected colour, and
    /// shows each arrow only if a neighbour exists. With 3 buttons, clicking index 0 hides the left
    /// arrow and shows the right; index 2 shows the left and hides the right, since 3 &lt; 3 is
    /// false; a single button hides both.
    /// </summary>
    private void MediaButtonBaseClick(GameObject mediaButton)
    {
        //Select media
        foreach (GameObject button in mediaButtons)
        {
            button.GetComponent<Image>().color = baseMediaButtonColor;
        }

        mediaButton.GetComponent<Image>().color = selectedMediaButtonColor;

        //update Arrows
        int index = mediaButtons.IndexOf(mediaButton);
        left_arrow.gameObject.SetActive(index > 0);
        right_arrow.gameObject.SetActive(index + 1 < mediaButtons.Count);
    }
}
