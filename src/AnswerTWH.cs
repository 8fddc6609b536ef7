/*
 * Draggable piece of a fill-in-the-blank question. Setup shows its content as text, or as an image
 * when the text is an image file URL. After the player drags pieces into cells, CheckAnswer judges
 * placement by the name of the current parent transform, and ShowResult colours the piece. Lock
 * turns off dragging and the parent slot.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnswerTWH : MonoBehaviour, IEndDragHandler
{

    [SerializeField] private TextMeshProUGUI answerText;
    [SerializeField] private ImageDownloader answerImg;
    [SerializeField][Space(5)] private Color imageDefaultColor;
    [SerializeField] private Color imageGoodColor;
    [SerializeField] private Color imageBadColor;
    [SerializeField] private Color imageLockedColor;

    private AnswerTWHElement answerTWHElement;
    private Image background;
    private DragHandeler dragHandler;
    private bool locked;
    private string coord = "";

    public void Setup(AnswerTWHElement data)
    {
        coord = "";
        // The Image is fetched here rather than in Awake, so it is available before Lock below
        // sets colours on it.
        if (!background)
        {
            background = GetComponent<Image>();
        }
        background.color = imageDefaultColor;
        answerTWHElement = data;
        // Unlocking turns the drag handler and the parent Slot back on. Lock(false) does not reset
        // the colour, so the default colour is set just above.
        Lock(false);
        answerImg.gameObject.SetActive(false);
        answerText.gameObject.SetActive(false);
        if (answerTWHElement.text != null && !answerTWHElement.text.Equals(""))
        {
            answerText.gameObject.SetActive(true);
            // A text that is an image file URL is shown as a downloaded image instead of as text.
            if (ImageUtility.IsImageFileURL(answerTWHElement.text))
            {
                answerText.gameObject.SetActive(false);
                answerImg.gameObject.SetActive(true);
                answerImg.SetImage(answerTWHElement.text);
            }
            else
            {
                answerText.gameObject.SetActive(true);
                answerText.text = answerTWHElement.text;
                RTLChecker.CheckIfRTL(answerText);
            }
        }
        else
        {
            answerText.gameObject.SetActive(false);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }

    /// <summary>
    /// The coordinate is the parent's name. The "Bar" holder and a locked piece both count as
    /// unplaced (""). A good piece is right only in the cell named by caseAnswer, for example a
    /// parent "B2" matching caseAnswer "B2". A decoy piece is right only when it is unplaced.
    /// </summary>
    public bool CheckAnswer()
    {
        coord = transform.parent.name;
        if (coord.Equals("Bar") || locked) coord = "";
        if (answerTWHElement.goodAnswer)
        {
            return coord.Equals(answerTWHElement.caseAnswer);
        }
        else
        {
            return coord.Equals("");
        }
    }

    public void ShowResult(bool pIsCorrect)
    {
        if (pIsCorrect)
        {
            background.color = imageGoodColor;
        }
        else
        {
            background.color = imageBadColor;
        }
    }

    public void SetCell(Transform pCell)
    {
        transform.SetParent(pCell);
    }

    /// <summary>
    /// The DragHandeler is cached on first use. The Slot is looked up in the parents each time, so
    /// it follows the piece's current parent.
    /// </summary>
    public void Lock(bool pLock)
    {
        if (!dragHandler)
        {
            dragHandler = GetComponent<DragHandeler>();
        }

        this.GetComponentInParent<Slot>().enabled = !pLock;
        dragHandler.enabled = !pLock;
        if (pLock)
        {
            // Only locking changes the colour. Unlocking leaves whatever colour was set before.
            background.color = imageLockedColor;
        }
        locked = pLock;
    }
}
