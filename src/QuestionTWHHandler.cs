/*
 * Runs a fill-in-the-blanks question with draggable answer objects. DisplayQuestion returns the
 * previous objects to the pool and re-enables the grid's Slot components. It then creates one
 * pooled object per response and per distractor, placing the prefilled responses in their named
 * cells. DisplayFeedback asks every answer object to check and show its own result and grades the
 * question from all of them. The answerGameObjects and currentQuestionAnswerObjects lists hold the
 * state shared between these steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestionTWHHandler : AQuestionHandler
{
    [Header("Text with holes - Parameters")]
    [SerializeField] private Transform[] grids;
    [SerializeField] private Transform selectedGrid;
    [SerializeField][Space(5)] private SimpleObjectPool answerObjectPool;
    [SerializeField] private Transform answerParent;
    [SerializeField] private Transform answerTempParent;
    [SerializeField] private Question_State question_State;
    private List<GameObject> answerGameObjects = new List<GameObject>();

    private QuestionTWHData currentQuestion;
    private List<AnswerTWH> currentQuestionAnswerObjects;

    public override void DisplayExplanation()
    {
        AnswerPanel.SetActive(false);
    }

    public override void DisplayFeedback()
    {
        bool allGood = true;
        // allGood starts true, so a question with no answer objects counts as correct.
        for (int i = 0; i < currentQuestionAnswerObjects.Count; i++)
        {
            bool goodSpot = currentQuestionAnswerObjects[i].CheckAnswer();
            currentQuestionAnswerObjects[i].ShowResult(goodSpot);

            if (!goodSpot)
                allGood = false;
        }

        if (allGood)
        {
            CurrentFeedbackData = currentQuestion.feedbacks[0];
        }
        else
        {
            CurrentFeedbackData = currentQuestion.feedbacks[1];
        }

        // bool.ToString gives "True" or "False".
        CurrentAnswerIsCorrect = allGood.ToString();
    }

    public override void DisplayQuestion()
    {
        // A fresh list is made each time, and the pooled objects from the previous question are
        // then returned.
        currentQuestionAnswerObjects = new List<AnswerTWH>();
        RemoveAnswer();
        for (int i = 0; i < selectedGrid.childCount; i++)
        {
            selectedGrid.GetChild(i).GetComponent<Slot>().enabled = true;
        }

        DisplayQuestion_Base(currentQuestion);

        for (int i = 0; i < currentQuestion.answers[0].responses.Length; i++)
        {
            AnswerTWH answer = CreateAnswerObject(currentQuestion.answers[0].responses[i]);
            // Responses not marked goodAnswer are prefilled: each is put in the cell named by
            // caseAnswer and locked, so only the others stay draggable.
            if (!currentQuestion.answers[0].responses[i].goodAnswer)
            {
                Transform curCell = GetCell(currentQuestion.answers[0].responses[i].caseAnswer);
                answer.SetCell(curCell);
                answer.Lock(true);
            }
        }

        // answers[1].intrus become unplaced distractors mixed in with the movable answers.
        for (int i = 0; i < currentQuestion.answers[1].intrus.Length; i++)
        {
            CreateAnswerObject(currentQuestion.answers[1].intrus[i]);
        }

        ShuffleAnswers();
        AllowSubmit(true);
        question_State.next = true;
    }

    private AnswerTWH CreateAnswerObject(AnswerTWHElement pAnswerElement)
    {
        GameObject answerObject = answerObjectPool.GetObject();
        answerGameObjects.Add(answerObject);
        answerObject.transform.SetParent(answerParent);
        answerObject.transform.localScale = Vector3.one;
        // The AnswerTWH component may sit on a child of the pooled object, so it is searched for
        // in children.
        AnswerTWH answer = answerObject.GetComponentInChildren<AnswerTWH>();
        answer.Setup(pAnswerElement);
        currentQuestionAnswerObjects.Add(answer);
        return answer;
    }

    public override void SetQuestion(QuestionData pQuestionData)
    {
        currentQuestion = (QuestionTWHData) pQuestionData;
    }

    public override void Submit()
    {
        Submit_Base();
    }

    private Transform GetCell(string pCell)
    {
        for (int i = 0; i < selectedGrid.childCount; i++)
        {
            // Names must match exactly, and null is returned if no child of selectedGrid has that
            // name.
            if (selectedGrid.GetChild(i).name.Equals(pCell))
            {
                return selectedGrid.GetChild(i);
            }
        }

        return null;
    }

    private void RemoveAnswer()
    {
        while (answerGameObjects.Count > 0)
        {
            // Each object is moved under the temporary parent before it goes back to the pool, and
            // items are removed from the front until the list is empty.
            answerGameObjects[0].transform.SetParent(answerTempParent);
            answerObjectPool.ReturnObject(answerGameObjects[0]);
            answerGameObjects.RemoveAt(0);
        }
    }

    public void ShuffleAnswers()
    {
        for (int i = 0; i < currentQuestionAnswerObjects.Count; i++)
        {
            // Random.Range with ints excludes its upper bound, so each object moves to a sibling
            // index from 0 to Count - 1 and the display order is scrambled.
            int randomIndex = Random.Range(0, currentQuestionAnswerObjects.Count);
            currentQuestionAnswerObjects[i].transform.SetSiblingIndex(randomIndex);
        }
    }
}
