/*
 * Shows the end-of-quiz panel. On entry it fills the localized score, points and money texts from
 * QuizController, turns the points percentage into a star count and shows the panel. UpdateState
 * never returns a state. Instead, the next button ends any pending parental-gate condition, hides
 * the panel and asks QuizGameManager to quit the quiz.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class End_Quiz_State : State
{
    [SerializeField] private State m_leaveState;

    [Header("UI")]
    [SerializeField] private GameObject panel;
    [SerializeField] private TextMeshProUGUI scoreDisplayText;
    [SerializeField] private TextMeshProUGUI pointsDisplayText;
    [SerializeField] private TextMeshProUGUI moneysDisplayText;
    [SerializeField] private Star star;
    [SerializeField] private GameObject quizPanel;
    [SerializeField] private Button nextButton;
    [SerializeField] private QuizGameManager qgm;
    [SerializeField] private LanguageManager languageManager;

    private QuizController quizController;
    private ParentalGate pg;

    /// <summary>
    /// Services are looked up here, so EnterState relies on Start having run first.
    /// </summary>
    private void Start()
    {
        languageManager = ServiceLocator.GetService<LanguageManager>();
        quizController = ServiceLocator.GetService<QuizController>();
        pg = ServiceLocator.GetService<ParentalGate>();
        nextButton.onClick.AddListener(Next);
    }

    public override void EnterState()
    {
        scoreDisplayText.text = languageManager.GetText("end_score") + " " + quizController.CurrentResultData;
        pointsDisplayText.text = languageManager.GetText("end_points") + " " + quizController.GetPoints().ToString() + " points";
        moneysDisplayText.text = languageManager.GetText("end_money") + " " + quizController.winnedMoney.ToString(); 

        // The percentage is truncated to an int. For example, 7 of 9 points gives 77, and 77 / 20
        // gives 3 stars, while a full score gives 100 / 20 = 5.
        int score = (int)(quizController.GetPoints() / (float)quizController.GetMaxPoints() * 100);
        star.DisplayStart(score / 20);
        panel.SetActive(true);
    }
    public override void ExitState() { }
    public override State UpdateState()  { return null; }

    private void Next()
    {
        if (pg.WaitingCondition)
        {
            pg.End();
        }
        panel.SetActive(false);
        qgm.QuitQuiz();
    }
}
