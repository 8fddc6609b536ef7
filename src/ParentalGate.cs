using Firebase.Firestore;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

/// <summary>
/// Class who handle the countdown timer when logged in
/// is saved whenherever the timer changes value
/// when time reaches zero, determines the channel of the logged user
///     if the child is from channel kids, the game will be interrupted with a black screen,
///         asking for a parent to extends the current time,
///         and settings up next time for the current user
///     if the user is from the survey channel, will display a credit screen until the user quit or the countdown is extended
/// </summary>
public class ParentalGate : MonoBehaviour
{
    #region var and delegate

    /// <summary>
    /// if set to true, stop game and call time out routine
    /// </summary>
    public bool autoInterrupt;

    [SerializeField]
    private ParentalGateChecker parentalGateChecker;

    [Header("UI")]
    [SerializeField]
    private GameObject timeOutPanel;
    [SerializeField]
    private Slider timeExtendSlider;
    [SerializeField]
    private Button timeExtendButton;
    [SerializeField]
    private TextMeshProUGUI timeExtendButtonText;


    [Space(5)]
    [SerializeField]
    private Button conditionButton;
    [SerializeField]
    private TextMeshProUGUI conditionButtonText;

    [Header("Debug options")]
    [SerializeField]
    private bool debug;

    /// <summary>
    /// if the countdown value changes
    /// </summary>
    public event  CountdownOnValueChanged CountdownChanged;
    public delegate void CountdownOnValueChanged();

    private float countdown;
    private bool timerStarted;
    private bool waitingCondition;

    private ParentalGateData data;
    private PGChildData playingChildData;

    private LanguageManager languageManager;

    /// <summary>
    /// Play limit in seconds, one hour by default; zero means the timer is off and Update never
    /// counts down.
    /// </summary>
    private float timerMaxValue = 3600f;
    #endregion var and delegate

    public bool WaitingCondition { get => waitingCondition;}

    #region mono
    private void Awake()
    {
        ServiceLocator.AddService<ParentalGate>(gameObject);

        timeExtendButton.onClick.AddListener(ExtendTimer);

        timeExtendSlider.onValueChanged.AddListener(delegate { SliderValueChanged(); });

        conditionButton.onClick.AddListener(WaitConditionCompleted);

        // Set here, not at declaration, so the scene starts without a pending condition.
        waitingCondition = false;
    }


    private void Update()
    {
        //if timer started
        if (timerStarted && timerMaxValue != 0)
        {
            countdown -= Time.deltaTime;
            // Listeners are notified every frame while the timer runs.
            CountdownChanged?.Invoke();


            if (countdown <= 0)
            {
                Debug.Log("reach 0");

                // Stopped first so the zero crossing is handled only once; the countdown may end
                // slightly below zero.
                timerStarted = false;

                //launch session interruption
                if (autoInterrupt)
                {
                    Debug.Log("block");
                    End();
                }
            }

        }
    }
    /// <summary>
    /// save data when crashing or closing game
    /// </summary>
    private void OnApplicationQuit()
    {
        SaveTimer();
    }

    /// <summary>
    /// save data when phone is locked or app is set on background
    /// </summary>
    /// <param name="pause"></param>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        { 
            SaveTimer();
        }
    }

    #endregion mono

    #region data file methods

    /// <summary>
    /// in case file is null, a new file is registered
    /// </summary>
    /// <param name="data"></param>
    public void CheckFileData(ParentalGateData data)
    {
        if (data == null)
        {
            // A null input gets a fresh data object, so data is non-null after this call and Save
            // can dereference it.
            this.data = new ParentalGateData();
        }
        else
        {
            this.data = data;
        }

        this.data.Init();

        // A reloaded list holds new records: the playing child's is looked up again, so a later
        // SaveTimer replaces it instead of appending the old record after it.
        if (playingChildData != null)
            playingChildData = this.data.GetPGChildDataByID(playingChildData.id, out _);
         
        Save();
    }


    /// <summary>
    /// when logged in, a child id is select and all its setting are retrieved
    /// </summary>
    public void SelectPlayer()
    {
        playingChildData = data.GetCurrentPGChildData();

        if(playingChildData != null)
            playingChildData.Select();
        else
        {
            Debug.LogWarning("something went wrong with the selected player");
            return;
        }

        timerMaxValue = playingChildData.timerMaxValue;
        countdown = playingChildData.remainingTime;
        CountdownChanged?.Invoke();

        // The debug option shortens the session to thirty seconds regardless of the saved time.
        if (debug)
            countdown = 30;
    }

    /// <summary>
    /// get chosen child data
    /// </summary>
    /// <param name="pID">child id</param>
    /// <param name="index">child add when logged in, used as pseudo firebase id</param>
    /// <returns></returns>
    public PGChildData GetPGChildDataByID(string pID,out int index)
    {
        return data.GetPGChildDataByID(pID,out index);
    }

    /// <summary>
    /// set up a child countdown max value
    /// </summary>
    /// <param name="pIndex">child index</param>
    /// <param name="pNewTimer">new max value</param>
    public void ReplaceTimerMaxValueAtIndex(int pIndex, float pNewTimer)
    {
        data.ReplaceTimerMaxValueAtIndex(pIndex, pNewTimer);
    }

    /// <summary>
    /// used internaly when a child is selected, to save the usual timer data
    /// </summary>
    private void SaveTimer()
    {
        if(data != null && playingChildData != null)
        {
            // Writes the live countdown back into the child record before saving, so the remaining
            // time survives a restart.
            playingChildData.remainingTime=countdown;
            data.SetCurrentPGChildData(playingChildData);
        
            Save();
        }
    }

    /// <summary>
    /// Those save are caled on demand from multiple other scripts
    /// handle file locale save but also firebase
    /// </summary>
    public void Save()
    {
        Debug.Log(data);
        data.Save();

        // Every child is pushed on each save, not only the current one.
        foreach (PGChildData pgchild in data.pgChildDatas)
            StartCoroutine(pgchild.SaveData());
    }
    #endregion data file methods


    /// <summary>
    /// return the parsed countdown value, checking if timer nto reach 0
    /// </summary>
    /// <returns></returns>
    public string DisplayCountdown()
    {
        if(timerMaxValue == 0)
        {
            return "OFF";
        }

        TimeSpan t = TimeSpan.FromSeconds(countdown);

        // An hour or more prints as "60:00" because the mm:ss format would otherwise drop the
        // hours; for example 3600 s would show "00:00".
        if (t.Hours == 1)
        {
            return "60:00";
        }
        else
        {
            return t.ToString(@"mm\:ss");
        }
    }

    /// <summary>
    /// start timer if not already started
    /// </summary>
    public void StartTimer()
    {
        timerStarted = true;
    }

    /// <summary>
    /// start or pause timer
    /// </summary>
    public void PauseTimer()
    {
        // Toggles rather than sets, so callers must pair calls to restore the original state.
        timerStarted = !timerStarted;
    }

    /// <summary>
    /// reset the timer
    /// </summary>
    public void StopTimer()
    {
        SaveTimer();

        timerStarted = false;
    }

    /// <summary>
    /// if return false means end is triggered,
    /// before that, check if it can waiting for something
    /// if so, it cant
    /// </summary>
    /// <returns></returns>
    public bool Check()
    {
        if (!waitingCondition)
        {
            // Ends the session only when time has run out and the timer is stopped; a pending
            // condition always lets play continue.
            if (countdown <= 0 && !timerStarted)
            {
                End();
                return false;
            }
            else
                return true;
        }
        else
            return true;
    }

    #region session extention

    /// <summary>
    /// when a channel url is reached, or a chosen event is triggered and the child is not considered as "kids",
    /// a condition screen with a retry, back and continue button appears
    /// </summary>
    /// <param name="pText"></param>
    public void AddConditionButton(string pText)
    {
        if(!languageManager)
            languageManager=ServiceLocator.GetService<LanguageManager>();

        conditionButtonText.text = languageManager.GetText(pText);
        conditionButton.gameObject.SetActive(true);
    }

    public void RemoveConditionButton()
    {
        conditionButton.gameObject.SetActive(false);
    }

    private void WaitConditionCompleted()
    {
        waitingCondition = true;
        RemoveConditionButton();
        timeOutPanel.SetActive(false);
    }

    /// <summary>
    /// Ends the current gameplay the child is playing with,
    /// turn on a black screen with a extend time slider
    /// </summary>
    public void End()
    {
        // After one forced end, later zero crossings always interrupt.
        autoInterrupt = true;

        // Default extension offered is 15, in minutes, as ExtendTimer multiplies it by 60.
        timeExtendSlider.value = 15;
        SliderValueChanged();

        waitingCondition = false;

        timeOutPanel.SetActive(true);

        //relock the password panel
        parentalGateChecker.Lock();
    }

    private void SliderValueChanged()
    {
        if(!languageManager)
            languageManager = ServiceLocator.GetService<LanguageManager>();
     
        timeExtendButtonText.text = languageManager.GetText("session_time_add", timeExtendSlider.value.ToString());
    }

    /// <summary>
    /// extend the countdown timer according to the slider value
    /// </summary>
    public void ExtendTimer()
    {
        // Replaces rather than adds; for example a slider value of 20 gives 1200 seconds whatever
        // time was left.
        countdown = timeExtendSlider.value * 60;
        CountdownChanged?.Invoke();

        timerStarted = true;
        timeOutPanel.SetActive(false);

        // playingChildData must have been set by SelectPlayer before this runs.
        playingChildData.remainingTime = countdown;
        StartCoroutine(playingChildData.SaveData());
    }

    public void SetTimer(float pValue)
    {
        timerMaxValue = pValue;
        countdown = timerMaxValue;
    }
    #endregion session extention
}
