/*
 * Implements hold-to-confirm. Holding the key or a pointer press for pressTime seconds invokes
 * OnAction. isCounting moves from idle (0) to counting (1) when the key goes down or the pointer
 * is pressed. Update adds time while counting and moves to counted (2) when the time is reached.
 * Init puts everything back to idle. An optional fill image follows the cursor and shows progress.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class InputConfirmation : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private KeyCode key;
    [SerializeField] private float pressTime;
    [SerializeField] private Image loadingImg;
    [SerializeField] private bool autoDisable = false;
    [SerializeField] protected UnityEvent OnAction = new UnityEvent();
    /// <summary>
    /// While the selected object is in this list, counting pauses, but the time already counted is
    /// kept.
    /// </summary>
    [SerializeField] private List<GameObject> exceptions;

    private byte isCounting = 0; //0:idle;1:counting;2:counted
    private float counter;

    private RectTransform imgRectTransform;

    EventSystem eventSystem;
    Rect canvasSize;

    private void Start()
    {
        if (loadingImg)
        {
            imgRectTransform = loadingImg.GetComponent<RectTransform>();
            // When loadingImg is set, the scene needs an object named "UI" with a RectTransform.
            canvasSize = GameObject.Find("UI").GetComponent<RectTransform>().rect;
        }
        
        eventSystem = EventSystem.current;
        Init();
        // Init also runs on every action, alongside the reset at the end of Update.
        OnAction.AddListener(Init);
    }

    private void Update()
    {
        // Counting starts when the key goes down, so a key still held after the action does not count again.
        if (Input.GetKeyDown(key)) { isCounting = 1; }
        if (isCounting == 1) //counting
        {
            //Check if this selectable is an exception
            if (!exceptions.Contains(eventSystem.currentSelectedGameObject))
            {
                //Check if there is loadbar attached
                if (loadingImg)
                {
                    loadingImg.gameObject.SetActive(true);
                    Cursor.visible = false;
                    SetCursorPos();

                    //loading
                    loadingImg.fillAmount += Time.deltaTime / pressTime;
                }
                counter += Time.deltaTime;
                if (counter >= pressTime)
                {
                    isCounting = 2;
                    OnAction.Invoke();

                    // With autoDisable, Update stops after the first action. Init still runs in
                    // this frame.
                    if (autoDisable)
                        this.enabled = false;

                }
            }
        }
        // Releasing the key, or reaching state 2, resets everything.
        if (Input.GetKeyUp(key) || isCounting == 2) 
        {
            Init();
        }
    }

    private void Init()
    {
        //Init variables
        isCounting = 0;
        counter = 0;

        if (loadingImg)
        {
            Cursor.visible = true;
            //unloading
            loadingImg.fillAmount = 0;
            loadingImg.gameObject.SetActive(false);
        }
    }

    private void SetCursorPos()
    {
        // Maps the screen position to canvas units. For example, the mouse at x 960 on a 1920-wide
        // screen with a 1080-wide canvas gives x 540.
        float rectDirX = (Input.mousePosition.x / Screen.width);
        float rectDirY = (Input.mousePosition.y / Screen.height);
        Vector2 cursorPos = new Vector2(rectDirX * canvasSize.width, rectDirY * canvasSize.height);

        imgRectTransform.anchoredPosition = cursorPos;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isCounting = 1;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Setting state 2 does not invoke OnAction. The next Update sees 2 and calls Init, so
        // releasing early cancels.
        isCounting = 2;
    }
}
