/*
 * Timed answer-input state: entry derives the duration from the question's time. UpdateState then
 * pushes the elapsed ratio and remaining seconds to the question handler until submit is set or
 * the base countdown returns m_leaveState.
 */
using UnityEngine;

public class Player_Input_State : AChrono_State {
    [Header ("UI")]
    [SerializeField] private GameObject userAnswerBlocker;
    public bool submit;
	public bool noTime;

	private QuizController quizController;
	
	private void Start() {
		quizController = ServiceLocator.GetService<QuizController>();
	}

	public override void EnterState() {
		// Only minutes and seconds count. For example, 1 min 30 s gives 90, and a zero duration
		// marks the question as untimed.
		m_stateDuration = quizController.CurrentQuestionData.time.Second + quizController.CurrentQuestionData.time.Minute * 60;
		noTime = m_stateDuration == 0;

		if(!noTime){
			base.EnterState();
		}

		quizController.CurrentQuestionHandler.SetTimer(0, m_coldown);
	}
	public override void ExitState() {
		userAnswerBlocker.SetActive (true);
		submit = false;
        RemoveAllListener();
	}

	public override State UpdateState() {
		//if the player selected an answer. Return to the statemachine to change state.
		if (!submit) {
			if (!noTime) {
				if(!freeze){
					float ratio = (m_stateDuration - m_coldown) / m_stateDuration;
					quizController.CurrentQuestionHandler.SetTimer(ratio, m_coldown);
				}
				return base.UpdateState ();
			} else {
				return null;
			}
		} else {
			return m_leaveState;
		}
	}
}
