/*
 * Timed base state: EnterState resets the countdown, and UpdateState subtracts frame time unless
 * frozen. At zero or below it raises OnTimeOut and returns m_leaveState.
 */
using UnityEngine;

public abstract class AChrono_State : State {
	[Range(0f, 20f)][SerializeField] protected float m_stateDuration = 2f;
    protected float m_coldown = 2f;
	[SerializeField] [Tooltip("the state call when this state end")] protected State m_leaveState;

	public event ChronoStateEvent OnTimeOut;

	[SerializeField]
	public bool freeze;

    public override void EnterState() {
		m_coldown = m_stateDuration;
	}

	public override State UpdateState() {
		if(!freeze){
			m_coldown -= Time.deltaTime;
			
			if (m_coldown <= 0) {
				if(OnTimeOut != null){
					OnTimeOut();
				}
				return m_leaveState;
			}
		}
		return null;
	}

	/// <summary>
	/// Drops every OnTimeOut subscriber at once.
	/// </summary>
	public void RemoveAllListener(){
		OnTimeOut = null;
	}

	public delegate void ChronoStateEvent();
}
