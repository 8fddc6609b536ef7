/*
 * Shows a question: entry clears next, blocks answers, shows the panel and has QuizController
 * select and display a question. Exit unblocks answers, and UpdateState leaves once next is set
 * from outside.
 */
using UnityEngine;

public class Question_State : State {
	[Header ("UI")]
	[SerializeField] private GameObject panel;
	[SerializeField] private State m_leaveState;
	[SerializeField] private GameObject userAnswerBlocker;

	public bool next;

	private QuizController quizController;

	private void Start() {
		quizController = ServiceLocator.GetService<QuizController>();
	}

	public override void EnterState() {
        next = false;
		userAnswerBlocker.SetActive (true);
		
		panel.SetActive(true);
		quizController.SelectQuestion();
		quizController.CurrentQuestionHandler.DisplayQuestion();
	}

	public override void ExitState()
    {
		userAnswerBlocker.SetActive (false);
	}

	public override State UpdateState() {
		if (next) {
			return m_leaveState;
		} else {
			return null;
		}
	}
}
