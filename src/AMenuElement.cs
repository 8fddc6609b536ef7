/*
 * Shared base for menu entries: it shows a label, an image and an optional sound button, all
 * chosen from the strings passed to Setup. Subclasses call Setup first and then add their own
 * click listener, because Setup clears every listener on the button. Because of that order, an
 * element that is set again does not keep the handlers from its earlier setup.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AMenuElement : MonoBehaviour
{
    [SerializeField] protected TextMeshProUGUI txt;

    [SerializeField] protected ImageDownloader img;

    [SerializeField] protected SoundDownloader sound;

    [SerializeField] protected Sprite defaultSprite;

    [SerializeField] protected Button button;

    [SerializeField] protected Button soundButton;

    protected string imgUrl;

    protected string soundUrl;

    /// <summary>
    /// An empty or null URL falls back to the serialized default sprite, so the image slot never
    /// stays blank.
    /// </summary>
    private void SetupImage()
    {
        if(System.String.IsNullOrEmpty(imgUrl))
        {
            Debug.Log("ImgUrl: no url");
            img.SetImage(defaultSprite);
        }
        else
        {
            Debug.Log("ImgUrl: |" + imgUrl + "|");
            img.SetImage(imgUrl);
        }
    }

    /// <summary>
    /// The sound button is hidden when there is no URL, so it can only be pressed when audio
    /// exists.
    /// </summary>
    private void SetupSound()
    {
        if(System.String.IsNullOrEmpty(soundUrl))
        {
            Debug.Log("SoundUrl: no url");
            soundButton.gameObject.SetActive(false);
        }
        else
        {
            Debug.Log("SoundUrl: |" + soundUrl + "|");
            soundButton.gameObject.SetActive(true);
            sound.SetAudio(soundUrl);
        }
    }

    protected void Setup(string pText, string pImgUrl, string pSoundUrl)
    {
        txt.text = pText;
        RTLChecker.CheckIfRTL(txt);

        imgUrl = pImgUrl;
        soundUrl = pSoundUrl;

        SetupImage();
        SetupSound();

        // Listeners are cleared last, so the subclass's AddListener call that follows Setup leaves
        // exactly one handler.
        button.onClick.RemoveAllListeners();
    }
}
