/*
 * Plays Spine animations on track 0 of a skeleton and tracks the current and previous character
 * states. SetAnimation ignores a request whose name matches the last one played, so repeated calls
 * don't restart it.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class SpineAnimationController : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation skeletonAnimation;

    AnimationReferenceAsset currentState;
    AnimationReferenceAsset previousState;

    string currentAnimation;

    public void SetAnimation(AnimationReferenceAsset animation, bool loop, float timescale)
    {
        if (animation.name.Equals(currentAnimation))
        {
            return;
        }

        // TimeScale is set on the returned track entry, so it applies to this animation only.
        skeletonAnimation.state.SetAnimation(0, animation, loop).TimeScale = timescale;
        currentAnimation = animation.name;
    }

    private void AnimationEntry_Complete(TrackEntry animationEntry)
    {
        SetCharacterState(previousState);
    }

    /// <summary>
    /// Continuous
    /// </summary>
    public void SetCharacterState(AnimationReferenceAsset state)
    {
        SetAnimation(state, true, 1);

        // Runs even when SetAnimation returned early, so setting the same state twice makes
        // previous equal current.
        previousState = currentState;
        currentState = state;
    }
}
