/*
 * Sets the animator's playing flag to true on entering the state this behaviour is attached to and
 * to false on leaving it.
 */
using UnityEngine;

public class CheckAnimationStatus : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("playing", true);
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("playing", false);
    }
}
