using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the question handlers: shows the quiz name, progress, timer and the question with its
/// media, and hands the submit button on to the handler's Submit. Each handler lays out its own
/// answers and judges them into CurrentAnswerIsCorrect ("True", "False" or "Wait") and
/// CurrentFeedbackData.
/// </summary>
public abstract class AQuestionHandler : MonoBehaviour
{
    [Header("Question")]
    [SerializeField] protected GameObject AnswerPanel;
    [SerializeField] protected TextMeshProUGUI questionDisplayText;
    [SerializeField] protected Button submitButton;
    [SerializeField] protected Player_Input_State player_Input_State;

    [Header("Question media")]
    [SerializeField] private ImageDownloader questionImage;
    [SerializeField] private SoundDownloader questionSound;
    [SerializeField] private VideoHandler questionVideo;

    [Header("Quiz")]
    [SerializeField] private TextMeshProUGUI quizNameText;
    [SerializeField] private TextMeshProUGUI quizProgressText;
    [SerializeField] private Image timerFill;
    [SerializeField] private TextMeshProUGUI timerText;

    public string CurrentAnswerIsCorrect { get; set; }
    public FeedbackData CurrentFeedbackData { get; set; }

    public abstract void SetQuestion(QuestionData pQuestionData);
    public abstract void DisplayQuestion();
    public abstract void DisplayFeedback();
    public abstract void DisplayExplanation();
    public abstract void Submit();

    protected virtual void Start()
    {
        submitButton.onClick.AddListener(Submit);
        AllowSubmit(false);
    }

    public void SetQuizName(string n)
    {
        quizNameText.text = n;
    }

    public void SetQuizProgress(string p)
    {
        quizProgressText.text = p;
    }

    /// <summary>
    /// ratio is the part of the time already used, time the seconds left.
    /// </summary>
    public void SetTimer(float ratio, float time)
    {
        timerFill.fillAmount = 1f - ratio;
        timerText.text = Mathf.FloorToInt(time).ToString();
    }

    protected void DisplayQuestion_Base(QuestionData q)
    {
        FreezeTimer(false);
        questionDisplayText.text = q.questionText;
        RTLChecker.CheckIfRTL(questionDisplayText);

        bool hasImage = q.questionImgs != null && q.questionImgs.Length != 0;
        questionImage.gameObject.SetActive(hasImage);
        if (hasImage) questionImage.SetImage(q.questionImgs[0]);

        bool hasSound = !string.IsNullOrEmpty(q.questionAudio);
        questionSound.gameObject.SetActive(hasSound);
        if (hasSound) questionSound.SetAudio(q.questionAudio);

        bool hasVideo = q.questionVideos != null && q.questionVideos.Length != 0;
        questionVideo.gameObject.SetActive(hasVideo);
        if (hasVideo) questionVideo.SetURL(q.questionVideos[0]);
    }

    /// <summary>
    /// Ends the answer step: the input state leaves on its next update.
    /// </summary>
    protected void Submit_Base()
    {
        AllowSubmit(false);
        player_Input_State.submit = true;
    }

    protected void FreezeTimer(bool f)
    {
        player_Input_State.freeze = f;
    }

    protected virtual void AllowSubmit(bool pActive)
    {
        submitButton.interactable = pActive;
        submitButton.transform.localScale = pActive ? Vector3.one : Vector3.zero;
    }
}
