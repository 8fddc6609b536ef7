/*
 * Runs a guided tutorial as an ordered list of serialized steps, each of which can show text, a
 * popup, audio and a skip button, enable a target button and invoke extra actions. NextStep,
 * JumpStep and RepeatStep each stop all coroutines, then start a coroutine that leaves the
 * previous step, waits, and presents the step held in currentTutorialStep at currentIndex. Steps
 * with a duration advance on their own, while the others wait for an outside call. EndTutorial
 * tears down the UI, unmutes the music and records completion in PlayerPrefs or on the player's
 * tutorial list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIEffects;
using TMPro;
using UnityEngine.Events;

public class Tutorial : MonoBehaviour
{
    private PlayerInfosController playerInfosController;

    [SerializeField] private string tutoID;
    [SerializeField]
    private bool translate = true;
    [SerializeField] private FadeEffect panel;
    [SerializeField] private Button skipButton;
    [SerializeField] private Button endButton;
    [SerializeField] private TextMeshProUGUI txt;
    [SerializeField] public GameObject textArea;
    [SerializeField] private GameObject arrowLeft;
    [SerializeField] private GameObject arrowRight;

    [SerializeField] private List<TutorialStep> steps;
    /// <summary>
    /// -1 means no step has been shown yet, so the first NextStep moves to index 0.
    /// </summary>
    private int currentIndex = -1;
    private LanguageManager languageManager;

    [System.Serializable] private class TutorialStep
    {
        public string desc;
        public UIPopupEffect popup;
        public Button button;
        public TextPosition textPosition;
        [TextArea]public string text;
        public AudioSource audio;
        public bool skipable;
        /// <summary>
        /// Seconds to wait after the step is shown before auto-advancing; 0 or less waits for an
        /// outside NextStep or JumpStep call.
        /// </summary>
        public float duration;
        /// <summary>
        /// Seconds before turning to the second text page. It is used only when the text has more
        /// than one page, and 0 or less disables the turn.
        /// </summary>
        public float textDuration;
        public float delayBeforeShowing = 1f;
        public UnityEvent additionalAction;
    }

    private TutorialStep currentTutorialStep;

    void Start()
    {
        playerInfosController = ServiceLocator.GetService<PlayerInfosController>(false);
        if (translate)
        { languageManager = ServiceLocator.GetService<LanguageManager>(false); }
    }

    public void StartTutorial()
    {
        // The account and player tutorials are gated by the FirstTime PlayerPrefs flag; every
        // other ID runs only while CheckTutoStep reports false for it.
        if (tutoID.Equals("create_account") || tutoID.Equals("create_player"))
        {
            if (PlayerPrefs.GetInt("FirstTime", 0) == 0)
            {
                currentIndex = -1;
                panel.gameObject.SetActive(true);
                endButton.gameObject.SetActive(true);
                NextStep();
            }
            else
            {
                Debug.Log("Trying to autolaunch " + tutoID + " but NotFirsTimeLaunchingGame");
            }
        }
        else if (!Session.player.infoPlayer .CheckTutoStep(tutoID))
        {
            currentIndex = -1;
            panel.gameObject.SetActive(true);
            endButton.gameObject.SetActive(true);
            NextStep();
        }

    }

    public void StartTutorialButton()
    {
        // Unlike StartTutorial, this restarts from the first step with no first-time or
        // saved-progress check.
        currentIndex = -1;
        panel.gameObject.SetActive(true);
        endButton.gameObject.SetActive(true);
        NextStep();
    }

    public void EndTutorial()
    {
        // Cancels any pending delay or auto-advance so that a running step coroutine cannot call
        // NextStep after the end.
        StopAllCoroutines();
        StopAudio();
        MusicManager.Instance.UnmuteMusicMixer();
        // Reads currentTutorialStep directly, so a step must already have been assigned by Next or
        // Jump.
        if (currentTutorialStep.popup) { currentTutorialStep.popup.Hide(); }
        if (currentTutorialStep.button) { currentTutorialStep.button.interactable = false; }
        textArea.SetActive(false);
        endButton.gameObject.SetActive(false);
        panel.Show(withoutEffect: false);
        // For completion, create_player sets FirstTime to 1, which stops both first-time tutorials
        // from auto-launching. create_account records nothing, and any other ID is added to the
        // player's tutorial list and sent with UpdateChild.
        if (tutoID.Equals("create_player"))
        {
            if (PlayerPrefs.GetInt("FirstTime", 0) == 0)
            {
                PlayerPrefs.SetInt("FirstTime", 1);
            }
        }
        else if (!tutoID.Equals("create_account") )
        {
            if(!tutoID.Equals("create_player"))
            {
                Session.player.infoPlayer.AddTutoStep(tutoID);
                StartCoroutine(Session.player.UpdateChild());
            }
        }

    }

    private void ClearTutorial()
    {
        // Replaces the recorded tutorial list with an empty one and sends it with UpdateChild.
        Session.player.infoPlayer.tutos = new System.Collections.Generic.List<string>();
        StartCoroutine(Session.player.UpdateChild());
    }

    public void NextStep()
    {
        StopAllCoroutines();
        skipButton.gameObject.SetActive(false);
        // Advances only while a later step exists: with 3 steps, index 1 moves on to 2, while
        // index 2 ends the tutorial.
        if (currentIndex < steps.Count - 1)
        {
            StartCoroutine(Next());
        }
        else
        {
            EndTutorial();
        }
    }

    IEnumerator Next()
    {
        // Skipped before the first step, when there is no previous step to hide.
        if (currentIndex > -1)
        {
            if (currentTutorialStep.button) { currentTutorialStep.button.interactable = false; }
            if (currentTutorialStep.popup) { currentTutorialStep.popup.Hide(); }
        }

        currentIndex++;
        // Stopped before the delay so the previous step's audio does not keep playing while the
        // text is blank.
        StopAudio();

        currentTutorialStep = steps[currentIndex];
        txt.text = "";
        yield return new WaitForSeconds(currentTutorialStep.delayBeforeShowing);
        SetText();
        // Must follow SetText, whose ForceMeshUpdate makes textInfo.pageCount reflect the new
        // text.
        ShowArrowsForTextPagination();
        SetAudio();
        if (currentTutorialStep.popup) { currentTutorialStep.popup.Show(); }
        if (currentTutorialStep.button) { currentTutorialStep.button.interactable = true; }
        currentTutorialStep.additionalAction?.Invoke();
        if (currentTutorialStep.skipable) { skipButton.gameObject.SetActive(true); }
        if (currentTutorialStep.textDuration > 0)
        {
            if (txt.textInfo.pageCount > 1)
            {
                yield return new WaitForSeconds(currentTutorialStep.textDuration);
                txt.pageToDisplay++;
            }
        }
        if (currentTutorialStep.duration > 0)
        {
            // This wait starts after any page-turn wait. With delay 1, textDuration 3, duration 5
            // and two pages, page 2 shows at 4 s and the next step starts at 9 s.
            yield return new WaitForSeconds(currentTutorialStep.duration);
            NextStep();
        }


        Debug.Log(txt.textInfo.pageCount + " " + txt.pageToDisplay);
    }

    public void JumpStep(int jumps)
    {
        StopAllCoroutines();
        skipButton.gameObject.SetActive(false);
        // Allows landing on any existing index: from index 1 with 4 steps, a jump of 2 reaches
        // index 3, while a jump of 3 ends the tutorial.
        if (currentIndex + jumps < steps.Count)
        {
            StartCoroutine(Jump(jumps));
        }
        else
        {
            EndTutorial();
        }
    }

    IEnumerator Jump(int jumps)
    {
        if (currentIndex > -1)
        {
            if (currentTutorialStep.button) { currentTutorialStep.button.interactable = false; }
            if (currentTutorialStep.popup) { currentTutorialStep.popup.Hide(); }
        }

        // Follows the same sequence as Next but moves by jumps; an auto-advance from the landed
        // step still goes through NextStep one step at a time.
        currentIndex += jumps;
        StopAudio();

        currentTutorialStep = steps[currentIndex];
        txt.text = "";
        yield return new WaitForSeconds(currentTutorialStep.delayBeforeShowing);
        SetText();
        ShowArrowsForTextPagination();
        SetAudio();
        if (currentTutorialStep.popup) { currentTutorialStep.popup.Show(); }
        if (currentTutorialStep.button) { currentTutorialStep.button.interactable = true; }
        currentTutorialStep.additionalAction?.Invoke();
        if (currentTutorialStep.skipable) { skipButton.gameObject.SetActive(true); }
        if (currentTutorialStep.textDuration > 0)
        {
            if (txt.textInfo.pageCount > 1)
            {
                yield return new WaitForSeconds(currentTutorialStep.textDuration);
                txt.pageToDisplay++;
            }
        }

        if (currentTutorialStep.duration > 0)
        {
            yield return new WaitForSeconds(currentTutorialStep.duration);
            NextStep();
        }
    }

    public void RepeatStep()
    {
        StopAllCoroutines();
        skipButton.gameObject.SetActive(false);
        StartCoroutine(Repeat());
    }

    IEnumerator Repeat()
    {
        // Replays the current step without the initial delay and without reloading its text, so
        // the text and arrows stay as they are.
        SetAudio();
        if (currentTutorialStep.popup) { currentTutorialStep.popup.Show(); }
        if (currentTutorialStep.button) { currentTutorialStep.button.interactable = true; }
        currentTutorialStep.additionalAction?.Invoke();
        if (currentTutorialStep.skipable) { skipButton.gameObject.SetActive(true); }
        if (currentTutorialStep.textDuration > 0)
        {
            if (txt.textInfo.pageCount > 1)
            {
                // Each repeat turns the page from page 1 again, as the step first did.
                txt.pageToDisplay = 1;
                yield return new WaitForSeconds(currentTutorialStep.textDuration);
                txt.pageToDisplay++;
            }
        }
        if (currentTutorialStep.duration > 0)
        {
            yield return new WaitForSeconds(currentTutorialStep.duration);
            // With a duration set, the step keeps repeating until a NextStep, JumpStep, RepeatStep
            // or EndTutorial call stops all coroutines.
            RepeatStep();
        }
    }

    private void SetText()
    {
        txt.pageToDisplay = 1;

        if (!textArea.activeInHierarchy)
        {
            textArea.SetActive(true);
            // The Animation plays only when the area is shown from hidden, not on every step.
            textArea.GetComponent<Animation>().Play();
        }

        if (translate)
        {
            // Keys follow tuto_<tutoID>_<index>, so tutoID create_account at index 0 gives
            // tuto_create_account_0. languageManager is fetched in Start only when translate is
            // set.
            txt.text = languageManager.GetText(string.Format("tuto_{0}_{1}", tutoID, currentIndex));
        }
        else
        {
            txt.text = currentTutorialStep.text;
        }
        SetTextPosition();
        txt.ForceMeshUpdate();
    }

    private enum TextPosition { Bottom, Top };

    private void SetTextPosition()
    {
        switch (currentTutorialStep.textPosition)
        {
            case TextPosition.Bottom:
                // Bottom stretches the area along the lower edge and raises it 30 units; Top pins
                // it along the upper edge and lowers it 80 units.
                textArea.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
                textArea.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
                textArea.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 30);
                break;
            case TextPosition.Top:
                textArea.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                textArea.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
                textArea.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -80);
                break;
        }
    }

    private void SetAudio()
    {
        if (currentTutorialStep.audio)
        {
            // Runs only for steps with a clip; EndTutorial later unmutes the music mixer.
            MusicManager.Instance.MuteMusicMixer();
            MusicManager.Instance.UnmuteTutorialMixer();
            currentTutorialStep.audio.Play();
        }
    }

    public void StopAudio()
    {
        // currentTutorialStep is still null before the first step, hence the check; the tutorial
        // mixer is muted either way.
        if (currentTutorialStep != null)
        {
            if (currentTutorialStep.audio)
            {
                currentTutorialStep.audio.Stop();
            }
        }
        MusicManager.Instance.MuteTutorialMixer();
    }

    private void ShowArrowsForTextPagination()
    {
        if (txt.textInfo.pageCount > 1)
        {
            arrowLeft.gameObject.SetActive(true);
            arrowRight.gameObject.SetActive(true);
        }
        else
        {
            arrowLeft.gameObject.SetActive(false);
            arrowRight.gameObject.SetActive(false);
        }
    }
}
