/*
 * Runs one round of a quiz. LoadQuiz picks the first round of the loaded data, and StartRound
 * resets the tallies and builds the question pool, shuffling it when the round asks for it. Each
 * SelectQuestion call moves to the next question and hands it to the inspector-configured handler
 * whose type string matches. Alongside this, StartRound looks up the player's StudentAnswers
 * record for this quiz in Firestore and creates one if none exists; UpdateAnswerPoint later writes
 * the unscaled points into that record. LoadQuiz must run before StartRound, and StartRound before
 * SelectQuestion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.EssentialKit;

public class QuizController : MonoBehaviour {

    //Inspector
    [SerializeField]
    private QuestionType[] questionTypes;

    public Quiz CurrentQuiz {
        get => _CurrentQuiz;
        private set {
            _CurrentQuiz = value;
        }
    }
    private Quiz _CurrentQuiz;

    public QuestionData CurrentQuestionData {
        get => _CurrentQuestionData;
        private set {
            _CurrentQuestionData = value;
        }
    }
    private QuestionData _CurrentQuestionData;

    public AQuestionHandler CurrentQuestionHandler { get; private set; }

    [HideInInspector]
    public int result;
    [HideInInspector]
    public int winnedMoney;

    [HideInInspector]
    private int Points; // Real points x10
    [HideInInspector]
    private int realPoints;

    /// <summary>
    /// Uses the same ×10 scale as Points, so GetPoints and GetMaxPoints compare directly; a
    /// question worth 3 adds 30 to each.
    /// </summary>
    [HideInInspector]
    private int MaxPoints;

    [HideInInspector]
    public string StudentAnswerId;


    public string CurrentResultData {
        get {
            return string.Format("{0}/{1}", result, currentRoundData.questions.Length);
        }
    }

    /// <summary>
    /// questionIndex is zero-based, so after the first SelectQuestion of a 10-question round this
    /// reads "1/10".
    /// </summary>
    public string QuizProgress {
        get {
            return string.Format("{0}/{1}", questionIndex + 1, currentRoundData.questions.Length);
        }
    }

    /// <summary>
    /// Counts questions left after the current one: with 10 questions at index 0 this gives 9, and
    /// before the first SelectQuestion (index -1) it gives 10.
    /// </summary>
    public int RemainingQuestions {
        get {
            return questionPool.Length - (questionIndex + 1);
        }
    }

    [HideInInspector]
    public int multiplicator;

    private RoundData currentRoundData;
    public RoundData CurrentRoundData => currentRoundData;
    private QuestionData[] questionPool;
    private float timeRemaining;
    private int questionIndex;
    private UserRoundData userRoundData;
    private RoundData[] allRoundData;

    private void Awake() {
        ServiceLocator.AddService<QuizController>(gameObject);
    }

    public void LoadQuiz(Quiz pQuiz) {
        CurrentQuiz = pQuiz;
        Debug.Log(pQuiz.description);
        allRoundData = pQuiz.loadedData.allRoundData;
        // Only the first round of the loaded data is ever used.
        currentRoundData = allRoundData[0];
    }

    public void StartRound() {
        Debug.Log("-------------- start");
        StudentAnswerId = null;
        // The lookup spans frames, so multiplicator and StudentAnswerId settle only later;
        // clearing the id first makes UpdateAnswerPoint wait for this round's record.
        StartCoroutine(InitStudentAnswer());
        result = 0;
        winnedMoney = 0;
        Points = 0;
        realPoints = 0;
        MaxPoints = 0;
        userRoundData = new UserRoundData();
        questionPool = currentRoundData.questions;

        if (currentRoundData.randomQuestions)
        {
            Debug.Log("-------------- random");

            questionPool = questionPool.Shuffle();
        }
        // Starts at -1 so the first SelectQuestion lands on index 0.
        questionIndex = -1;
    }


    private IEnumerator InitStudentAnswer() {
        YieldTask GetStudentAnswerTask = new YieldTask(CalleRo.Firebase.FirebaseSetup.db.Collection("StudentAnswers").WhereEqualTo("gameId", this.CurrentQuiz.id_quiz).WhereEqualTo("studentId", Session.player.Id_joueur).GetSnapshotAsync());
        var student_answer_data = (Task<Firebase.Firestore.QuerySnapshot>)GetStudentAnswerTask.Task;

        yield return GetStudentAnswerTask;

        // No existing record means a first attempt, which earns ten times the money per point.
        multiplicator = student_answer_data.Result.Count == 0 ? 10 : 1;

        if(student_answer_data.Result.Count != 0) {
            StudentAnswerId = student_answer_data.Result[0].Id;
        }
        else {
           
            // The new record holds only gameId and studentId; the point field is added later by
            // UpdateAnswerPoint.
            var InsertTask = CalleRo.Firebase.FirebaseSetup.db.Collection("StudentAnswers").AddAsync(new Dictionary<string, object>(){{ "gameId",this.CurrentQuiz.id_quiz },{"studentId",Session.player.Id_joueur}});
            YieldTask InsertYieldTask = new YieldTask(InsertTask);
            yield return InsertYieldTask;

            if (InsertTask.IsCompletedSuccessfully) {
                StudentAnswerId = InsertTask.Result.Id;

            }
        }
    }

    public void SelectQuestion() {
        
        questionIndex++;

        CurrentQuestionData = questionPool[questionIndex];
        for (int i = 0; i < questionTypes.Length; i++) {
            if (CurrentQuestionData.type.Equals(questionTypes[i].type)) {

                Debug.Log("<color=red>------ found </color>" + questionTypes[i].handler);
                Debug.Log("<color=red>------ found </color>" + CurrentRoundData.name);

                questionTypes[i].handler.SetQuizName(CurrentRoundData.name);
                questionTypes[i].handler.SetQuestion(CurrentQuestionData);
                CurrentQuestionHandler = questionTypes[i].handler;
                CurrentQuestionHandler.SetQuizProgress(QuizProgress);
            }
        }
    }

    public void IncreasePoints() {


        // For a question worth 3: Points gains 30, realPoints gains 3, and money gains 30 on a
        // first attempt (multiplicator 10) or 3 otherwise.
        Points += CurrentQuestionData.pointsAddedForCorrectAnswer * 10;

        realPoints += CurrentQuestionData.pointsAddedForCorrectAnswer;
        winnedMoney += CurrentQuestionData.pointsAddedForCorrectAnswer * multiplicator;
        Session.player.Money += CurrentQuestionData.pointsAddedForCorrectAnswer*multiplicator ;
        StartCoroutine(Session.player.UpdateChild());

    }
    public void IncreaseMaxPoints() {
        // Uses the current question's value, so it must run after SelectQuestion for that
        // question.
        MaxPoints += CurrentQuestionData.pointsAddedForCorrectAnswer * 10;
    }

    public void IncreaseAnswerPoints() {
        StartCoroutine(UpdateAnswerPoint());
    }

    private IEnumerator UpdateAnswerPoint() {

        // InitStudentAnswer may still be looking up or creating this quiz's record.
        yield return new WaitUntil(() => StudentAnswerId != null);
        var TempDocRef = CalleRo.Firebase.FirebaseSetup.db.Collection("StudentAnswers").Document(StudentAnswerId);

        // MergeAll writes only the point field and keeps gameId and studentId in the record.
        YieldTask AddAnswerPointTask = new YieldTask(TempDocRef.SetAsync(new Dictionary<string, object>() { { "point", realPoints } }, Firebase.Firestore.SetOptions.MergeAll));
        yield return AddAnswerPointTask;
    }

    public int GetPoints() {
        return Points;
    }
    public int GetMaxPoints() {
        return MaxPoints;
    }

    /// <summary>
    /// One inspector entry linking a question type string to the handler that shows that kind of
    /// question.
    /// </summary>
    [Serializable]
    private class QuestionType {
        public string type;
        public AQuestionHandler handler;
    }
}
