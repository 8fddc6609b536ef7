/*
 * Displays one answer of a classic question. Setup shows or hides the image-or-video, text and
 * audio areas. OnSelect and OnDeselect switch the selected look. ShowResult then colours the
 * button and reports whether the player picked it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnswerButton : MonoBehaviour
{
    [SerializeField] private Color imageSelectedColor;
    [SerializeField] private Color imageDeselectedColor;
    [SerializeField] private Color textSelectedColor;
    [SerializeField] private Color textDeselectedColor;
    [SerializeField] private Color imageGoodColor;
    [SerializeField] private Color imageBadColor;

    [SerializeField] private Image imageHighlight;
    [SerializeField][Space(10)] private Sprite selectedSprite;

    [SerializeField] private Animation anim;

    [Space(10)]
    [SerializeField] private TextMeshProUGUI answerText;
    [SerializeField] private ImageDownloader answerImg;
    [SerializeField] private VideoHandler answerVideo;
    [SerializeField] private SoundDownloader answerAudio;
    [SerializeField] public Image background;

    private Sprite defaultSprite;

    private AnswerData answerData;
    public AnswerData AnswerData { get => answerData; }

    private bool isSelected = false;

    /// <summary>
    /// The sprite the background has at start is cached so OnDeselect can restore it after the
    /// selected override.
    /// </summary>
    private void Start()
    {
        defaultSprite = background.sprite;
    }

    /// <summary>
    /// Text, image and audio are cleared when the button is disabled, so a reused button never
    /// shows stale content from a previous question.
    /// </summary>
    private void OnDisable()
    {
        answerText.text = "";
        answerImg.RemoveImage();
        answerAudio.RemoveAudio();
    }

    /// <summary>
    /// Each empty area (media, text, audio) adds one to goodAnswer. If all three are empty, the
    /// count reaches 3 and the whole parent slot is hidden. Example: no image, no video, no text
    /// and no audio gives 1+1+1 = 3, so the slot disappears.
    /// </summary>
    public void Setup(AnswerData data)
    {
        int goodAnswer = 0;
        // Resetting to the deselected look first keeps a selection from a previous question from
        // carrying over.
        OnDeselect();
        answerData = data;

        // Image or Video
        if (!string.IsNullOrEmpty(answerData.answerImg))
        {
            answerImg.transform.parent.parent.gameObject.SetActive(true);
            answerImg.gameObject.SetActive(true);
            answerVideo.gameObject.SetActive(false);
            answerImg.SetImage(answerData.answerImg);
        }
        else if (!string.IsNullOrEmpty(answerData.answerVideo))
        {
            answerVideo.transform.parent.parent.gameObject.SetActive(true);
            answerVideo.gameObject.SetActive(true);
            answerImg.gameObject.SetActive(false);
			answerVideo.SetURL(answerData.answerVideo);
            // The video gets its URL but is marked not to load automatically.
            answerVideo.loadAutomatically = false;
		}
        else
        {
            answerImg.transform.parent.parent.gameObject.SetActive(false); 
            answerVideo.gameObject.SetActive(false);
            answerImg.gameObject.SetActive(false);
            goodAnswer++;
        }

        // Text
        if (!string.IsNullOrEmpty(answerData.answerText))
        {
            answerText.transform.parent.gameObject.SetActive(true);
            answerText.text = answerData.answerText;
            RTLChecker.CheckIfRTL(answerText);
        }
        else
        {
            answerText.transform.parent.gameObject.SetActive(false);
            goodAnswer++;
        }

        // Audio
        if (!string.IsNullOrEmpty(answerData.answerAudio))
        {
            // Audio re-enables the text area even when the text branch hid it. When there is no
            // answer text, a placeholder prompt is shown beside the sound icon instead.
            answerText.transform.parent.gameObject.SetActive(true);
            if (string.IsNullOrEmpty(answerData.answerText)) answerText.text = "Appuyez sur l'icone";
			answerAudio.gameObject.SetActive(true);
            answerAudio.SetAudio(answerData.answerAudio);
        }
        else
        {
            answerAudio.gameObject.SetActive(false);
            goodAnswer++;
        }

        if (goodAnswer == 3) this.transform.parent.gameObject.SetActive(false);

    }

    //INTRO ANIM//
    public void PlayAnim(float pDelay)
    {
        StartCoroutine(PlayingAnim(pDelay));
    }
    /// <summary>
    /// The button is shrunk to zero scale at once and stays invisible during the delay, before the
    /// "AppearanceB" clip is cross-faded in.
    /// </summary>
    private IEnumerator PlayingAnim(float pDelay)
    {
        transform.localScale = Vector3.zero;
        yield return new WaitForSeconds(pDelay);
        anim.CrossFade("AppearanceB");
    }
    //END INTRO ANIM//


    public void OnSelect()
    {
        background.overrideSprite = selectedSprite;
        background.color = imageSelectedColor;
        answerText.color = textSelectedColor;
        imageHighlight.gameObject.SetActive(true);
        isSelected = true;
    }

    public void OnDeselect()
    {
        background.overrideSprite = defaultSprite;
        background.color = imageDeselectedColor;
        answerText.color = textDeselectedColor;
        imageHighlight.gameObject.SetActive(false);
        isSelected = false;
    }

    /// <summary>
    /// A correct answer is always coloured good, whether or not it was picked. A wrong answer is
    /// coloured bad only if it was selected, and other buttons keep their current colours. The
    /// return value is the selection state, not correctness.
    /// </summary>
    public bool ShowResult()
    {
        if (answerData.isCorrect)
        {
            background.color = imageGoodColor;
            answerText.color = textSelectedColor;
        }
        else if (isSelected)
        {
            background.color = imageBadColor;
            answerText.color = textSelectedColor;
        }
        return isSelected;
    }
}
