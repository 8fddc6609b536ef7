using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterController : MonoBehaviour
{
    /// <summary>
    /// Character type: 0 selects the girl Spine animations, any other value the boy ones; it is
    /// persisted under the "CharacterType" PlayerPrefs key.
    /// </summary>
    private int type = 1;

    [SerializeField] 
    private GameObject character;

    [SerializeField]
    private SpineAnimationController spineAnimationController;

    [SerializeField]
    private Animator characterMovementAnimator;

    [SerializeField][Space(10)]
    private CharacterState[] characterStates;

    /// <summary>
    /// Built in Awake from the inspector array; a duplicate key throws on Add, so every state key
    /// must be unique.
    /// </summary>
    private Dictionary<string, CharacterState> characterStateDico;

    private SkeletonAnimation skeleton;
    private CharacterState previousState;
    private CharacterState currentState;

    private string currentKey;

    /// <summary>
    /// Seconds left before the current timed state ends; only counts down while waiting is true.
    /// </summary>
    private float countdown;
    private bool waiting = false;

    /// <summary>
    /// gets the current character game object
    /// </summary>
    public GameObject Character { get => character; }

    #region mono

    /// <summary>
    /// handles the different character states passed in the editor, saves them in a dictionnary
    /// handles character gender
    /// </summary>
    private void Awake()
    {
        characterStateDico = new Dictionary<string, CharacterState>();

        // Must run before any SetState call, since SetState silently ignores keys not found here.
        for (int i = 0; i < characterStates.Length; i++)
            characterStateDico.Add(characterStates[i].key, characterStates[i]);
        
        if (PlayerPrefs.HasKey("CharacterType"))
            type = PlayerPrefs.GetInt("CharacterType");

        skeleton = character.GetComponent<SkeletonAnimation>();
    }

    private void Update()
    {
        if(waiting)
        {
            // When the countdown reaches zero, waiting is cleared before EndState so the switch
            // happens only once; EndState may start a new timer.
            countdown -= Time.deltaTime;

            if(countdown <= 0)
            {
                waiting = false;
                EndState();
            }
        }
    }

    #endregion mono

    /// <summary>
    /// switch the character material from LIT to UNLIT
    /// </summary>
    /// <param name="material">new material</param>
    public void ChangeMaterial(Material material)
    {
        // The override maps the atlas's first primary material to the new one; only the first
        // atlas asset is considered.
        Material initialMaterial = skeleton.SkeletonDataAsset.atlasAssets[0].PrimaryMaterial;

        skeleton.CustomMaterialOverride[initialMaterial] = material;
    }


    /// <summary>
    /// starts the timer for a specific state
    /// </summary>
    private void StartTimer(float pValue)
    {
        countdown = pValue;
        waiting = true;
    }

    #region state handler

    /// <summary>
    /// set a character state from a key
    /// </summary>
    /// <param name="pKey"></param>
    public void SetState(string pKey)
    {
        if (characterStateDico.ContainsKey(pKey))
        {
            // Re-requesting the active state is a no-op, so the animation is not restarted and no
            // timer is re-armed.
            if(currentState != characterStateDico[pKey])
            {
                previousState = currentState;
                currentState = characterStateDico[pKey];
                // The previous state's countdown must not end the new one.
                waiting = false;
                
                // An empty movement state means the movement animator is left untouched for this
                // state.
                if (!currentState.characterMovementState.Equals(""))
                {
                    if (characterMovementAnimator)
                        characterMovementAnimator.SetTrigger(currentState.characterMovementState);
                }

                spineAnimationController.SetAnimation(
                    currentState.GetSpineState(type),
                    currentState.loop,
                    1 * currentState.speed
                    );

                // End-of-state timing, in priority: an explicit duration wins; a looping state
                // with a movement trigger waits for the animator clip length; a one-shot Spine
                // clip ends after its length divided by speed, e.g. 2 s at speed 0.5 gives 4 s. A
                // looping state without movement never ends on its own.
                if (currentState.duration > 0)
                    StartTimer(currentState.duration);
                else
                {
                    if (currentState.loop && !currentState.characterMovementState.Equals(""))
                    {
                        if (characterMovementAnimator)
                            StartCoroutine(GetCurrentClipLength());
                    }
                    else
                    {
                        if (!currentState.loop)
                            StartTimer(currentState.GetSpineState(type).Animation.Duration / currentState.speed);
                    }
                }
            }
        }
    }


    /// <summary>
    /// set specific character type, 0 = Girl, else = Boy
    /// relaunch current axnimation with the new type
    /// </summary>
    /// <param name="pType"></param>
    public void SetType(int pType)
    {
        if(pType != type)
        {
            // currentState is cleared so SetState does not treat the same key as already active
            // and skips replaying it with the new type's animation; the state before it is kept for
            // EndState.
            CharacterState lastState = previousState;
            previousState = currentState;
            currentState = null;
            type = pType;

            if (previousState != null)
            {
                SetState(previousState.key);
                previousState = lastState;
            }

            PlayerPrefs.SetInt("CharacterType",type);
        }
    }


    /// <summary>
    /// gets the current animator clip length
    /// used when a character clip is looping, and with the character movement animator
    /// </summary>
    /// <returns></returns>
    private IEnumerator GetCurrentClipLength()
    {
        // Waits a frame end so the trigger set in SetState has started a transition; the next
        // state's info is read, not the current one.
        yield return new WaitForEndOfFrame();
        AnimatorStateInfo info = characterMovementAnimator.GetNextAnimatorStateInfo(0);
        
        StartTimer(info.length);
    }

    /// <summary>
    /// when a character state end with a timer
    /// </summary>
    private void EndState()
    {
        // With no autoSwitchOnEnd, the character returns to the state that was active before;
        // previousState must not be null here.
        if (!currentState.autoSwitchOnEnd.Equals(""))
            SetState(currentState.autoSwitchOnEnd);
        else
            SetState(previousState.key);
    }

    [System.Serializable]
    private class CharacterState
    {
        public string key = "";

        public string characterMovementState = "";

        [Space(5)]
        public AnimationReferenceAsset spineBoyState;
        public AnimationReferenceAsset spineGirlState;

        public float speed = 1;

        public bool loop;
        public float duration;

        [Space(5)]
        public string autoSwitchOnEnd = "";

        /// <summary>
        /// Returns the girl asset only for type 0; every other type gets the boy asset.
        /// </summary>
        public AnimationReferenceAsset GetSpineState(int pType)
        {
            if(pType == 0)
                return spineGirlState;
            else
                return spineBoyState;
        }

    }

    #endregion state handler
}
