/*
 * Shows a multiple-choice question. DisplayQuestion takes pooled answer objects, sets each
 * AnswerButton up with one answer, wires its click to a toggle in selectedAnswers, and then opens
 * the panel and allows submit at once. After Submit, DisplayFeedback reveals each answer and
 * compares selection with correctness to pick the feedback. SetQuestion must run before
 * DisplayQuestion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Multiple-choice question: one AnswerButton per answer, each click selects or deselects it. The
/// answer is right only when every correct answer and no wrong one is selected.
/// </summary>
public class QuestionClassicHandler : AQuestionHandler
{
    [Header("Multiple choice - Parameters")]
    [SerializeField] private Question_State question_State;
    [SerializeField] private SimpleObjectPool answerObjectPool;
    [SerializeField] private Transform answerParent;
    [SerializeField] private float answerAnimDelay = 0.1f;

    private QuestionClassicData currentQuestion;
    private List<GameObject> answerGameObjects = new List<GameObject>();
    private List<AnswerButton> answerButtons = new List<AnswerButton>();
    private HashSet<AnswerButton> selectedAnswers = new HashSet<AnswerButton>();

    public override void SetQuestion(QuestionData pQuestionData)
    {
        // A question of another type throws InvalidCastException here.
        currentQuestion = (QuestionClassicData)pQuestionData;
    }

    public override void DisplayQuestion()
    {
        // Returns the previous question's objects to the pool and empties the three lists, so the
        // lists hold only the answers shown now.
        RemoveAnswers();
        DisplayQuestion_Base(currentQuestion);

        for (int i = 0; i < currentQuestion.answers.Length; i++)
        {
            GameObject answerObject = answerObjectPool.GetObject();
            answerGameObjects.Add(answerObject);
            answerObject.transform.SetParent(answerParent);
            answerObject.transform.localScale = Vector3.one;

            AnswerButton answer = answerObject.GetComponentInChildren<AnswerButton>();
            answer.Setup(currentQuestion.answers[i]);
            // Staggered start: with answerAnimDelay 0.1, the third answer (i = 2) starts 0.2 s
            // after the first.
            answer.PlayAnim(i * answerAnimDelay);
            Button button = answer.GetComponent<Button>();
            // Pooled buttons keep the listeners they were given for earlier questions; clearing
            // them leaves exactly one toggle per click.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => SwitchSelection(answer));
            answerButtons.Add(answer);
        }

        // The answers are the question: they show and take input right away.
        AnswerPanel.SetActive(true);
        question_State.next = true;
        AllowSubmit(true);
    }

    private void SwitchSelection(AnswerButton pAnswer)
    {
        // Remove returns true only when the answer was already selected, so clicks alternate
        // between deselecting and selecting.
        if (selectedAnswers.Remove(pAnswer))
        {
            pAnswer.OnDeselect();
        }
        else
        {
            selectedAnswers.Add(pAnswer);
            pAnswer.OnSelect();
        }
    }

    public override void Submit()
    {
        Submit_Base();
    }

    public override void DisplayFeedback()
    {
        bool allGood = true;
        // Every answer shows its colour: correct ones good, wrongly selected ones bad.
        foreach (AnswerButton answer in answerButtons)
        {
            bool selected = answer.ShowResult();
            // An unselected correct answer and a selected wrong one both break the match. Example:
            // A and C correct, B wrong, A and B selected; B gives true != false, so allGood
            // becomes false.
            if (selected != answer.AnswerData.isCorrect)
            {
                allGood = false;
            }
        }

        // feedbacks needs two entries: 0 for a right answer, 1 for a wrong one. With no answers,
        // allGood stays true.
        CurrentFeedbackData = allGood ? currentQuestion.feedbacks[0] : currentQuestion.feedbacks[1];
        CurrentAnswerIsCorrect = allGood.ToString();
    }

    public override void DisplayExplanation()
    {
        AnswerPanel.SetActive(false);
    }

    private void RemoveAnswers()
    {
        foreach (GameObject answerObject in answerGameObjects)
        {
            answerObjectPool.ReturnObject(answerObject);
        }
        answerGameObjects.Clear();
        answerButtons.Clear();
        selectedAnswers.Clear();
    }
}
