/*
 * Base for StateMachine states: enter, a per-frame update that returns the next state or null, and
 * exit.
 */
using UnityEngine;

public abstract class State : MonoBehaviour {
	public abstract void EnterState ();
	public abstract State UpdateState ();
	public abstract void ExitState ();
	
}
