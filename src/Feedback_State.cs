/*
 * Timed feedback state: entry restarts the base countdown and asks the question handler to display
 * feedback. It leaves early when next is set from outside, otherwise when the countdown runs out.
 */
using UnityEngine;

public class Feedback_State : AChrono_State {
	[Header ("UI")]
	[SerializeField] private GameObject panel;
	
	public bool next;
	private QuizController quizController;

	private void Start() {
		quizController = ServiceLocator.GetService<QuizController>();
	}

    public override void EnterState() {
		base.EnterState();
		quizController.CurrentQuestionHandler.DisplayFeedback();
	}
	public override void ExitState() {
		panel.SetActive(false);
		next = false;
	}

	public override State UpdateState() {
		if (next) {
			return m_leaveState;
		} else {
			return base.UpdateState();
		}
	}
}
