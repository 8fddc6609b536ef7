/*
 * Builds a list of buttons, one per child in the session's parent data, and handles editing and
 * deleting those children. Opening the editor switches panels and rebuilds the list. Editing fills
 * an update form, and the change is only applied when the regex checker raises its match event.
 * Edits and deletions write into Session.parent.childs at the index saved when the edit or delete
 * panel was last opened, and both end by rebuilding the list. Start must run first, since it
 * fetches the panel dictionary and wires the events.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerEditor : MonoBehaviour
{
    #region SerializeField
    [SerializeField] private FadeEffect playerEditorPanel;
    [SerializeField] private FadeEffect playerDeletePanel;
    [Space(5)]
    [SerializeField] private TMP_InputField updatePlayer_nameInputfield;
    [SerializeField] private TMP_InputField updatePlayer_firstnameInputfield;
    [SerializeField] private DatePicker updatePlayer_birthdayDatePicker;
    [SerializeField] private Toggle updatePlayer_sunToggle;
    [SerializeField] private Toggle updatePlayer_moonToggle;
    [SerializeField] private  GameObject updatePlayerPanel;
    [SerializeField] private Button updatePlayerButton;
    [Space(5)]
    [SerializeField] private MultipleRegexChecker regex;
    [Space(5)]
    [SerializeField] private SimpleObjectPool playerButtonPool;
    [SerializeField] private Transform playerButtonContainer;

    #endregion

    #region private
    /// <summary>
    /// Holds each row's Edit button, and the pooled row is reached from it as the button's parent's
    /// parent.
    /// </summary>
    private List<Button> playerButtons;
    #endregion
    #region debug
    Child currentChild;
    /// <summary>
    /// Index into Session.parent.childs, set by openDeletePanel or StartEditing and read by
    /// RemoveChild and UpdatePlayer, so whichever panel was opened last decides which child they
    /// change.
    /// </summary>
    private int currentChildIndex;
    #endregion
    private PanelDictionnary panelDictionnary;

    // Start is called before the first frame update
    void Start()
    {
        panelDictionnary = ServiceLocator.GetService<PanelDictionnary>(false);
        // UpdatePlayer runs only through this event, after TryUpdatePlayer asks the checker to
        // validate the form.
        regex.RegexMatch += UpdatePlayer;
        updatePlayerButton.onClick.AddListener(TryUpdatePlayer);
    }

    public void OpenPlayerEditor()
    {
        panelDictionnary.Switch(playerEditorPanel);
        RedisplayChild();
    }

    #region SettingsToggle


    public void RedisplayChild()
    {
        ClearPlayerButtonList();
        for (int i = 0; i < Session.parent.childs.Length; i++)
        {
            string test_player = Session.parent.childs[i].Infos_joueur;
            // Parses infoPlayer from the Infos_joueur JSON only while it is still null, since
            // CreatePlayerButton needs it for the profile picture.
            if ( Session.parent.childs[i].infoPlayer == null)
            {
                Session.parent.childs[i].infoPlayer = JsonUtility.FromJson<PlayerInfo>(test_player);
            }
            CreatePlayerButton( Session.parent.childs[i], i);

        }

    }


    private void CloseTimeSettings()
    {
        playerEditorPanel.gameObject.SetActive(false);
    }

    private void CreatePlayerButton(Child pChild, int pIndex)
    {
        GameObject button = playerButtonPool.GetObject();
        button.transform.SetParent(playerButtonContainer);
        button.transform.localScale = new Vector3(1.2f, 1.2f);
        button.transform.SetAsLastSibling();

        button.transform.Find("Name").GetChild(0).GetComponent<TextMeshProUGUI>().text = pChild.Firstname;
        Button playerEditButton = button.transform.Find("Buttons/Edit").GetComponent<Button>();
        // Pooled rows are reused, so old listeners are removed before binding this child and
        // index.
        playerEditButton.onClick.RemoveAllListeners();
        playerEditButton.onClick.AddListener(delegate { StartEditing(pChild, pIndex); });

        Button playerRemoveButton = button.transform.Find("Buttons/Remove").GetComponent<Button>();
        playerRemoveButton.onClick.RemoveAllListeners();
        playerRemoveButton.onClick.AddListener(delegate { openDeletePanel(pIndex); });

        button.GetComponentInChildren<ProfilePictureDisplay>().SetProfilePicture(pChild.infoPlayer.profile_picture);

        playerButtons.Add(playerEditButton);
    }

    private void ClearPlayerButtonList()
    {
        // On the first call, or when the list is empty, a new list is made; otherwise every row is
        // returned to the pool.
        if (playerButtons != null && playerButtons.Count > 0)
        {
            while (playerButtons.Count > 0)
            {
                // The Edit button sits under Buttons/Edit, so two parents up is the pooled row
                // itself.
                playerButtonPool.ReturnObject(playerButtons[0].transform.parent.parent.gameObject);
                playerButtons.RemoveAt(0);
            }
        }
        else
        {
            playerButtons = new List<Button>();
        }
    }

    #region Remove
    private void openDeletePanel(int pIndex)
    {
        currentChildIndex = pIndex;
        panelDictionnary.Open(playerDeletePanel);
    }

    public void DeleteChild()
    {
        StartCoroutine(RemoveChild());
    }

    private IEnumerator RemoveChild()
    {
        // Waits for the child's delete coroutine to finish before rebuilding, so the list reflects
        // the deletion.
        yield return StartCoroutine(Session.parent.childs[currentChildIndex].DeleteChild());

        RedisplayChild();
    }
    #endregion

    #region edit


    private void StartEditing(Child pChild, int pIndex)
    {
        updatePlayerPanel.SetActive(true);
        updatePlayer_nameInputfield.text = pChild.Name;
        updatePlayer_firstnameInputfield.text = pChild.Firstname;

        System.DateTime birthday = pChild.GetBirthdayDateExact();
        updatePlayer_birthdayDatePicker.SetDate(birthday);

        // The moon toggle is set when IsBirthdayTomorrow reports true, and the sun toggle
        // otherwise.
        if (pChild.IsBirthdayTomorrow())
        {
            updatePlayer_moonToggle.isOn = true;
        }
        else
        {
            updatePlayer_sunToggle.isOn = true;
        }

        currentChild = pChild;
        currentChildIndex = pIndex;
    }


    private void TryUpdatePlayer()
    {
        regex.Check();
    }

    private void UpdatePlayer()
    {
  
        Session.parent.childs[currentChildIndex].Name = updatePlayer_nameInputfield.text;

        System.DateTime birthday = updatePlayer_birthdayDatePicker.GetDate();
        if (updatePlayer_moonToggle.isOn)
        {
            // With moon on, 18 hours are added to the picked date, so a date at midnight becomes
            // 18:00 the same day.
            birthday = birthday.AddHours(18);
        }
        Session.parent.childs[currentChildIndex].Birthday = "Timestamp: " + birthday.ToString();
        Session.parent.childs[currentChildIndex].Firstname = updatePlayer_firstnameInputfield.text;
        // The update coroutine is started but not awaited, so RedisplayChild redraws at once from
        // the values just set.
        StartCoroutine(Session.parent.childs[currentChildIndex].UpdateChild());

        RedisplayChild();

        updatePlayerPanel.SetActive(false);

    }

    #endregion
    #endregion
}
