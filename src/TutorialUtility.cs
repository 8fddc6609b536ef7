/*
 * Links one chosen event on objectTriggered to eventToActivate. On enable it subscribes a stored
 * delegate to a TMP_InputField's deselect or select, or to a MultipleRegexChecker's
 * onRegexInvalid, and on disable it removes that same delegate. The public methods act on
 * currentTutorial or objectTriggered: advancing the tutorial, showing or hiding its text area,
 * refocusing an empty input field, and turning pages of a TextMeshProUGUI.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class TutorialUtility : MonoBehaviour
{

    /// <summary>
    /// OnEndSound and None subscribe nothing on enable and remove nothing on disable.
    /// </summary>
    private enum Events
    {
        OnDeselectTMPRO,
        OnSelectTMPRO,
        OnRegexInvalid,
        OnEndSound,
        None
    }

    [SerializeField] private Events eventChosen;
    [SerializeField] private GameObject objectTriggered;
    public UnityEvent eventToActivate;
    /// <summary>
    /// The delegates are stored so that removal can pass the same instance; a fresh lambda would
    /// not match and nothing would be removed.
    /// </summary>
    private UnityAction<string> unityActionString;
    private UnityAction unityAction;

    [Header("Optional")] [SerializeField] private Tutorial currentTutorial;
    [SerializeField] private bool currentlyPlayingSound;

    private void OnEnable()
    {
        // Listeners are added on every enable and removed on disable, so re-enabling adds the
        // handler once again.
        switch (eventChosen)
        {
            case Events.OnDeselectTMPRO:
                OnDeselectTMPRO();
                break;
            case Events.OnSelectTMPRO:
                OnSelectTMPRO();
                break;
            case Events.OnRegexInvalid:
                OnRegexInvalid();
                break;
            case Events.OnEndSound:
                break;
            case Events.None:
                break;
        }  
    }

    private void OnDisable()
    {
        if (eventChosen == Events.OnDeselectTMPRO) { RemoveListenerTMPRO(); }
        if (eventChosen == Events.OnSelectTMPRO) { RemoveSelectListenerTMPRO(); }
        if (eventChosen == Events.OnRegexInvalid) { RemoveListnerMultipleRegexChecker(objectTriggered); }
    }

    private void OnDeselectTMPRO()
    {
        // Rebuilt on every enable; disable removes whatever is stored last, which is the one just
        // added. The string argument is ignored.
        unityActionString = (a) =>
        {
            eventToActivate.Invoke(); 
        };
        DoDeselectSingleTmProInputField();
    }

    private void DoDeselectSingleTmProInputField()
    {
        // If objectTriggered has no TMP_InputField, nothing is subscribed and the later removal
        // does nothing either.
        if (objectTriggered.TryGetComponent(out TMP_InputField inputField))
        {
            inputField.onDeselect.AddListener(unityActionString);
            Debug.Log("Deselected TMPRO");
        }
    }

    public void RemoveListenerTMPRO()
    {
        if (objectTriggered.TryGetComponent(out TMP_InputField inputField))
        {
            inputField.onDeselect.RemoveListener(unityActionString);
            Debug.Log("Removing listener");
        }
    }

    private void OnSelectTMPRO()
    {
        unityActionString = (a) =>
        {
            eventToActivate.Invoke();
        };
        DoSelectSingleTmProInputField();
    }

    private void DoSelectSingleTmProInputField()
    {
        if (objectTriggered.TryGetComponent(out TMP_InputField inputField))
        {
            inputField.onSelect.AddListener(unityActionString);
            Debug.Log("Deselected TMPRO Select");
        }
    }

    public void RemoveSelectListenerTMPRO()
    {
        if (objectTriggered.TryGetComponent(out TMP_InputField inputField))
        {
            inputField.onSelect.RemoveListener(unityActionString);
            Debug.Log("Removing listener");
        }
    }

    private void OnRegexInvalid()
    {
        unityAction = () =>
        {
            eventToActivate.Invoke();
        };
        DoMultipleRegexChecker(objectTriggered);
    }

    private void DoMultipleRegexChecker(GameObject gameobject)
    {
        if (gameobject.TryGetComponent(out MultipleRegexChecker multipleRegexChecker))
        {
            // Nothing is subscribed if objectTriggered carries no MultipleRegexChecker.
            multipleRegexChecker.onRegexInvalid.AddListener(unityAction);
            Debug.Log("Checking multiple regex");
        }
    }

    /// <summary>
    /// Called on disable, so the OnRegexInvalid listener leaves with its helper.
    /// </summary>
    private void RemoveListnerMultipleRegexChecker(GameObject gameobject)
    {
        if (gameobject.TryGetComponent(out MultipleRegexChecker multipleRegexChecker))
        {
            multipleRegexChecker.onRegexInvalid.RemoveListener(unityAction);
            Debug.Log("Removing listener");
        }
    }

    public void NextTutorialStep()
    {
        // The Unity object check skips the step when no tutorial is assigned or it was destroyed;
        // the log still runs.
        if (currentTutorial)
        {
            currentTutorial.NextStep();
        }

        Debug.Log("next");
    }

    /// <summary>
    /// With an empty field the input is refocused and this helper stays active; otherwise the
    /// deselect listener is removed, this helper is deactivated and target is activated.
    /// </summary>
    public void SelectOnEmptyField(GameObject target)
    {
        if (objectTriggered.TryGetComponent(out TMP_InputField inputField))
        {
            if (inputField.text.Length == 0)
            {
                inputField.Select();
                Debug.Log("no text");
                return;
            }
            else
            {
                RemoveListenerTMPRO();
                gameObject.SetActive(false);
                target.gameObject.SetActive(true);
            }
        }
    }

    public void HideTextArea()
    {
        // Acts on the textArea of currentTutorial.
        currentTutorial.textArea.SetActive(false);
    }
    public void ShowTextArea()
    {
        currentTutorial.textArea.SetActive(true);
    }


    public void PlayPauseSound()
    {
    }

    private void SetCurrentlyPlayingSound(bool sound)
    {
        currentlyPlayingSound = sound;
    }

    public void TurnPageRight()
    {
        // TextMeshPro pages count from 1; the page advances only while below textInfo.pageCount,
        // so with 3 pages it stops at 3.
        if (objectTriggered.GetComponent<TextMeshProUGUI>().pageToDisplay < objectTriggered.GetComponent<TextMeshProUGUI>().textInfo.pageCount)
        {
            objectTriggered.GetComponent<TextMeshProUGUI>().pageToDisplay++;
        }
    }

    public void TurnPageLeft()
    {
        // Stops at page 1, the first page.
        if (objectTriggered.GetComponent<TextMeshProUGUI>().pageToDisplay != 1)
        {
            objectTriggered.GetComponent<TextMeshProUGUI>().pageToDisplay--;
        }
    }
}
