/*
 * Each frame asks the current state for a successor. When one is returned or queued through
 * SetNextState, it exits the current state and enters the new one.
 */
using UnityEngine;

public class StateMachine : MonoBehaviour {

	[SerializeField] State m_currentState;
    [SerializeField] State m_nextState;

    private void Awake()
    {
		if (m_currentState != null) {
			Debug.Log ("CurrentState MUST be null");
		}
	}

	private void Update()
    {
		if(m_currentState){
			// A null result overwrites any state queued by SetNextState before this frame.
			m_nextState = m_currentState.UpdateState ();
		}
		
		if (m_nextState) {
			ChangeState (m_nextState);
		}
	}

	public void ChangeState(State p_newState)
    {
        Debug.Log("Change State called");
		if (!p_newState) {
			Debug.Log("new State should not be null");
		}

		if (m_currentState){ 
			m_currentState.ExitState ();
		}

		// Null is logged but still applied, leaving the machine with no current state.
		m_currentState = p_newState;
		if (p_newState) {
			p_newState.EnterState ();
			m_nextState = null;
		}
	}

	public void Clear(){
		m_currentState = null;
		m_nextState = null;
	}

	public void SetNextState(State pState){
		m_nextState = pState;
	}
}
