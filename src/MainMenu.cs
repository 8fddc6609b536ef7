using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class MainMenu : MonoBehaviour
{

    [SerializeField]
    [Header("Intro")]
    private VideoPlayer videoPlayer;
    [SerializeField]
    private GameObject videoBackground;

    [SerializeField]
    private MusicManager menuMusic;

    [SerializeField]
    private Canvas skipCanvas;

    [SerializeField]
    [Header("UI")]
    private TextMeshProUGUI playerNameText;

    /// <summary>
    /// menu announcement panel with fade effect
    /// </summary>
    [SerializeField]
    private FadeEffect announcementPanel;

    [Space(5)]
    [SerializeField]
    private TextMeshProUGUI allDateText;

    /// <summary>
    /// main menu panel with fade effect
    /// </summary>
    [SerializeField]
    private FadeEffect mainMenu;

    /// <summary>
    /// main hall canvas
    /// </summary>
    [SerializeField]
    private Canvas houseCanvas;

    [Header("Others")]
    [SerializeField]
    private MenuCameraController menuCameraController;

    [SerializeField]
    private CharacterController characterController;

    [SerializeField]
    private MenuQuizButton[] menuQuizButtons;

    [SerializeField]
    private PanelLocker locker;

    [SerializeField]
    private RoomPersonalization hall;


    [SerializeField]
    private Camera personalizationCamera;

    [SerializeField]
    private GameObject godApproves;

    #region var state pattern

    private SceneSelector sceneSelector;
    private ParentalGate parentalGate;
    private PanelDictionnary panelDictionnary;

    #endregion var state pattern

    /// <summary>
    /// inner menu quiz button class, handle state pattern of each type of quiz
    /// </summary>
    [System.Serializable]
    protected class MenuQuizButton
    {
        public string name;
        public string characterMovement;
        public Animation anim;
        public AudioSource audio;
        public float focusPos;

        public UnityEvent clickedEvent;

        /// <summary>
        /// when a player clicked on a quiz button
        /// handle animations and notify main menu
        /// </summary>
        /// <param name="pCharacterController"></param>
        public void OnClick(CharacterController pCharacterController)
        {
            pCharacterController.SetState(characterMovement);

            // The clip starts five seconds after the click.
            if (audio)
                audio.PlayDelayed(5);

            clickedEvent.Invoke();
        }


    }

    private void Start()
    {
        sceneSelector = ServiceLocator.GetService<SceneSelector>();
        parentalGate = ServiceLocator.GetService<ParentalGate>();
        panelDictionnary = ServiceLocator.GetService<PanelDictionnary>();

        menuMusic.PlayMusicByName("MenuPrincipal");

        StartCoroutine(HandleDate());
    }

    /// <summary>
    /// setup main menu UI and character
    /// </summary>
    public void Init()
    {
        playerNameText.text = Session.player.Firstname;

        characterController.Character.SetActive(true);
        characterController.SetState("entrance");

        PlayMenuQuizButtonAnimation(true);

        menuCameraController.enabled=true;
    }

    /// <summary>
    /// asynchroneous hebrew date calculator
    /// </summary>
    /// <returns></returns>
    private IEnumerator HandleDate()
    {
        // Delays the date request by five seconds after the menu starts.
        yield return new WaitForSeconds(5);

        //setting up culture here
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");

        HebrewDateGetter hebrewDateGetter = new HebrewDateGetter(System.DateTime.Now);

        yield return hebrewDateGetter.SendRequest();

        // If the request failed, the Hebrew part falls back to the default field values.
        allDateText.text = System.DateTime.Now.ToString("dd' 'MMMM' 'yyyy") + " / "+ hebrewDateGetter.HebrewDate.FormatDate();
    }

    #region loading scene

    private IEnumerator WaitBeforeLoadingScene(string pSceneName)
    {
        // The six-second wait lets the fade effect play before the scene changes.
        yield return new WaitForSeconds(6);
        sceneSelector.LoadScene(pSceneName);
    }

    /// <summary>
    /// used by event to load a new scene
    /// and wait before doing so in order to allow the fade effect
    /// </summary>
    /// <param name="pSceneName"></param>
    public void LoadScene(string pSceneName)
    {
        StartCoroutine(WaitBeforeLoadingScene(pSceneName));
    }

    #region main menu and quiz

    /// <summary>
    /// swtich back to intro main menu 
    /// </summary>
    public void QuitMainMenu()
    {
        PlayMenuQuizButtonAnimation(false);
        menuCameraController.enabled = false;
    }

    /// <summary>
    /// quit the application
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }


    public void AnnouncementClick()
    {
        panelDictionnary.Open(announcementPanel);
        locker.Lock();
    }

    /// <summary>
    /// defocus camera and save state to scene selector,
    /// rapatrie all the needed infos on the next scene for the quiz
    /// </summary>
    /// <param name="pIndex"></param>
    public void MenuQuizButtonClick(int pIndex)
    {
        // Click and touch input are locked before the quiz button reacts, so further quiz clicks
        // are blocked while it runs.
        locker.LockOnlyClickOrTouch();
        panelDictionnary.Close();

        menuQuizButtons[pIndex].OnClick(characterController);
    }

    /// <summary>
    /// specific call from favoris button
    /// </summary>
    public void goToFavoris()
    {
        // "home" is the location key written when the quiz is opened from the favourites button.
        PlayerPrefs.SetString("quiz_location", "home");
        sceneSelector.LoadScene("Quiz");
    }

    /// <summary>
    /// defocus camera and save state to scene selector,
    /// rapatrie all the needed infos on the next scene for the quiz
    /// </summary>
    /// <param name="pIndex"></param>
    public void QuizButtonClick(int pIndex)
    {
        PlayMenuQuizButtonAnimation(false);
        menuCameraController.SetCameraPos("x",menuQuizButtons[pIndex].focusPos);
        // The button name becomes the quiz location read by the Quiz scene.
        PlayerPrefs.SetString("quiz_location", menuQuizButtons[pIndex].name);

        LoadScene("Quiz");
    }

    #endregion main menu and quiz

    /// <summary>
    /// switch to hall camera with delay
    /// handles UI and state pattern system
    /// </summary>
    public void CameraSwitchDelayed()
    {
        houseCanvas.GetComponent<CanvasScaler>().enabled = true;
        houseCanvas.GetComponent<GraphicRaycaster>().enabled = true;
        // The world camera is assigned only after the coroutine's six-second delay, which also
        // unlocks the locker.
        StartCoroutine(WaitBeforeCameraSwitch());
        
        Debug.Log("---------- CameraSwitchDelayed "+ hall.transform.gameObject.name);

        hall.ResetObj();
        hall.SaveAll();
        hall.Open();
        menuMusic.PlayMusicByName("Maison");
        godApproves.SetActive(false);
    }

    /// <summary>
    /// switch to hall camera
    /// handles UI and state pattern system
    /// </summary>
    public void CameraSwitch()
    {
        houseCanvas.GetComponent<CanvasScaler>().enabled = true;
        houseCanvas.GetComponent<GraphicRaycaster>().enabled = true;
        houseCanvas.worldCamera = Camera.main;
        hall.SaveAll();
        hall.Open();
    }

    /// <summary>
    /// switch back to menu camera
    /// </summary>
    public void CameraBack()
    {
        Debug.Log("---------- CameraBack -----------------");

        houseCanvas.GetComponent<CanvasScaler>().enabled = false;
        houseCanvas.GetComponent<GraphicRaycaster>().enabled = false;

        // The house canvas is rendered by the personalization camera while the main menu is shown.
        houseCanvas.worldCamera = personalizationCamera;

        panelDictionnary.Open(mainMenu);
        godApproves.SetActive(true);
        characterController.SetState("entrance");
        menuMusic.PlayMusicByName("MenuPrincipal");
    }


    /// <summary>
    /// retrieve homescene camera after waiting delay
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitBeforeCameraSwitch()
    {
        yield return new WaitForSeconds(6);
        houseCanvas.worldCamera = Camera.main;
        locker.UnLock();
    }

    #endregion loading scene

    /// <summary>
    /// Every entry must have anim assigned; a missing one throws here.
    /// </summary>
    private void PlayMenuQuizButtonAnimation(bool pPlay)
    {
        for (int i = 0; i < menuQuizButtons.Length; i++)
        {
            if (pPlay)
                menuQuizButtons[i].anim.Play();
            else
                menuQuizButtons[i].anim.Stop();
        }
    }

}
