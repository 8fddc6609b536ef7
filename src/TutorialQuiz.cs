/*
 * Runs the tutorial quiz flow through QuizGameManager. Entering the class code shows three
 * tutorial entries, mutes quiz music, sets the static isTutorialOn and advances the tutorial;
 * leaving reverses that. SelectClassTuto, SelectCourseTuto and SelectQuizTuto must run in that
 * order, since each reads the field the previous one set: the class named "Tutoriel", then its
 * first course, then that course's first quiz. InitListButtons must run before SelectTutoAnswer,
 * whose index points into the filtered list it builds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialQuiz : MonoBehaviour
{
    [SerializeField] private Tutorial tutorial;

    [Space(10)] [SerializeField] private QuizGameManager quizGameManager;
    [SerializeField] private TMP_InputField jointTutoClassInput;
    [SerializeField] private Transform classicQuestionAnswersContainer;

    [Space(10)] [SerializeField] private GameObject classTutoElement;
    [SerializeField] private GameObject courseTutoElement;
    [SerializeField] private GameObject quizTutoElement;

    [Space(10)] [SerializeField] private TextMeshProUGUI classTitleText;
    [SerializeField] private TextMeshProUGUI courseTitleText;
    [SerializeField] private TextMeshProUGUI quizTitleText;

    private List<Button> buttons = new List<Button>();

    /// <summary>
    /// Static, so one value is shared by all instances: true after joining, false after leaving.
    /// </summary>
    public static bool isTutorialOn = false;

    private Class tutoClass;
    private Course tutoCourse;
    private Quiz tutoQuiz;

    private LanguageManager languageManager;

    void Start() {
        // SetText uses this, so JoinTutoClass depends on Start having run first.
        languageManager = ServiceLocator.GetService<LanguageManager>(false);
    }

    public void SelectTutoQuiz()
    {
        GetTutoQuiz();
        StartCoroutine(quizGameManager.SelectQuiz(tutoQuiz));
    }

    public void JoinTutoClass()
    {
        // ToUpper makes the code match whatever the letter case: "mtk001" also passes.
        if (jointTutoClassInput.text.ToUpper() == "MTK001")
        {
            SetText();
            classTutoElement.SetActive(true);
            // Moves the class entry to the top of its parent's children.
            classTutoElement.transform.SetAsFirstSibling();
            courseTutoElement.SetActive(true);
            quizTutoElement.SetActive(true);
            isTutorialOn = true;
            MusicManager.Instance.SetMuteInQuiz(true);
            tutorial.NextStep();
        }
    }

    public void LeaveTutoClass()
    {
        classTutoElement.SetActive(false);
        courseTutoElement.SetActive(false);
        quizTutoElement.SetActive(false);
        isTutorialOn = false;
        MusicManager.Instance.SetMuteInQuiz(false);
    }

    private void SetText()
    {
        classTitleText.text = languageManager.GetText("tuto_quiz_mode_class_title");
        courseTitleText.text = languageManager.GetText("tuto_quiz_mode_course_title");
        quizTitleText.text = languageManager.GetText("tuto_quiz_mode_quiz_title");
    }
    private void GetTutoQuiz()
    {
        // The empty Quiz is replaced at once by the one read from the JSON text asset in
        // Resources.
        tutoQuiz = new Quiz();
        TextAsset jsonString = Resources.Load<TextAsset>("text/quiz_tuto_fr");
        tutoQuiz = JsonUtility.FromJson<Quiz>(jsonString.text);
    }

    public void SimulateButtonClick(Button pButton)
    {
        pButton.Click();
    }

    public void SelectTutoAnswer(int pSelectedIndex)
    {
        buttons[pSelectedIndex].Click();
    }

    public void InitListButtons()
    {
        buttons.Clear();
        List<Button> allButtons = new List<Button>();
        allButtons = classicQuestionAnswersContainer.GetComponentsInChildren<Button>().ConvertToList();

        foreach (Button button in allButtons)
        {
            // Only answer buttons whose GameObject is named "GameObject" are kept, in hierarchy
            // order, so that index 0 is the first such button.
            if (button.gameObject.name == "GameObject") { buttons.Add(button); }
        }
    }

    public void SelectClassTuto()
    {
        // Matches the class name exactly, letter case included.
        tutoClass = quizGameManager.Classes.Find(x => x.name_class.Equals("Tutoriel"));
        quizGameManager.SelectClass(tutoClass);
    }

    public void SelectCourseTuto()
    {
        // Reads the class that SelectClassTuto stored.
        tutoCourse = tutoClass.courses[0];
        quizGameManager.SelectCourse(tutoCourse);
    }

    public void SelectQuizTuto()
    {
        tutoQuiz = tutoCourse.quizs[0];
        StartCoroutine(quizGameManager.SelectQuiz(tutoQuiz));
    }

    public void OnValueChangedCheckInput()
    {
        // Each value change that leaves the text matching the code calls NextStep again.
        if (jointTutoClassInput.text.ToUpper() == "MTK001")
        {
           tutorial.NextStep();
        }
    }
}
