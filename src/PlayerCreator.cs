/*
 * Creates a child player and then reloads the parent's players. Start picks a random gender for
 * the form's toggle, and CreatePlayer runs a coroutine that adds a Users document built from the
 * form, a random character, the parent's email and a starting money of 5000. Only once that add
 * succeeds does GetPlayers query every student document with the parent's email. Each result is
 * turned into a Child stored in Session.parent.childs, and the rows that carry timer fields are
 * passed to the ParentalGate before onSuccess is invoked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using Firebase.Firestore;
using System.Threading.Tasks;

public class PlayerCreator : MonoBehaviour
{
    [Header("Player creation")]
    [SerializeField] CharacterPersonalization characterPersonalization;
    [SerializeField] TMP_InputField createPlayer_nameInputfield;
    [SerializeField] TMP_InputField createPlayer_firstnameInputfield;
    [SerializeField] DatePicker createPlayer_birthdayDatePicker;
    [SerializeField] Toggle createPlayer_birthdayToggle;
    [SerializeField] Toggle createPlayer_genderToggle;
    [SerializeField] Image createPlayer_genderPictureBoy;
    [SerializeField] Image createPlayer_genderPictureGirl;
    [SerializeField] GameObject addPlayerPanel;
    [Space(5)]
    [SerializeField] UnityEvent onSuccess;
    /// <summary>
    /// 0 or 1 and matches the gender toggle: isOn true is 1.
    /// </summary>
    int type = -1;
    ParentalGate pg;

    // Start is called before the first frame update
    void Start()
    {
        this.pg = ServiceLocator.GetService<ParentalGate>();

        // The int overload excludes the upper bound, so this gives 0 or 1; 1 turns the toggle on.
        this.type = UnityEngine.Random.Range(0, 2);
        this.createPlayer_genderToggle.isOn = Convert.ToBoolean(this.type);
        // Called by hand because setting isOn just above ran before the listener was added.
        TogglePicture(this.createPlayer_genderToggle.isOn);
        this.createPlayer_genderToggle.onValueChanged.AddListener(TogglePicture);
    }

    public void CreatePlayer()
    {
        StartCoroutine(doCreatePlayer());
    }
    public IEnumerator doCreatePlayer()
    {

        DateTime date = this.createPlayer_birthdayDatePicker.GetDate();


        if (this.createPlayer_birthdayToggle.isOn)
        {
            // Adds 18 hours when the toggle is on, e.g. a picked date at midnight becomes 18:00
            // the same day.
            date = date.AddHours(18);
        }

        this.type = Convert.ToInt32(this.createPlayer_genderToggle.isOn);



        // The character is generated for the gender read just above.
        PlayerInfo newInfoPlayer = new PlayerInfo(this.characterPersonalization.GenerateRandom(type), "");

        characterPersonalization.RebuildCharacter();

        // doGetPlayers reads most of these keys back, and "email" and "type" are the filters of
        // its query.
        Dictionary<string, object> newPlayerDocument = new Dictionary<string, object>
        {
            { "name", this.createPlayer_nameInputfield.text },
            { "firstName", this.createPlayer_firstnameInputfield.text },
            { "birthday", date },
            { "default_PI", true },
            { "createdAt", DateTime.Now },
            { "playerInfo", JsonUtility.ToJson(newInfoPlayer)},
            { "email", Session.parent.email },
            { "type", "student" },
            { "money", 5000 }
        };

        // YieldTask lets the coroutine wait on the Firestore task.
        YieldTask task = new YieldTask(CalleRo.Firebase.FirebaseSetup.db.Collection("Users").AddAsync(newPlayerDocument));
        yield return task;
        // A failed add reloads nothing: the form stays open with what was typed.
        if (task.Task.IsFaulted || task.Task.IsCanceled)
            yield break;
        // Logs the Task's own Id, not the new document's ID.
        Debug.Log(string.Format("Added document with ID: {0}.", task.Task.Id));


        // Reloading closes the add panel and invokes onSuccess when it succeeds.
        GetPlayers();
    }



    /// <summary>
    /// Leaves the gender and birthday toggles as they are.
    /// </summary>
    public void ResetAddPlayerForm()
    {
        this.addPlayerPanel.SetActive(false);

        this.createPlayer_firstnameInputfield.text = "";
        this.createPlayer_nameInputfield.text = "";
        this.createPlayer_birthdayDatePicker.SetTodayDate();
    }

    public void GetPlayers()
    {
        StartCoroutine(doGetPlayers());
    }
    public IEnumerator doGetPlayers()
    {
        YieldTask task = new YieldTask(CalleRo.Firebase.FirebaseSetup.db.Collection("Users").WhereEqualTo("email", Session.parent.email).WhereEqualTo("type", "student").GetSnapshotAsync());
        yield return task;
        // A faulted or canceled query has no Result and goes to the error branch.
        if (!task.Task.IsFaulted && !task.Task.IsCanceled)
        {
            QuerySnapshot allUsersQuerySnapshot = ((Task<QuerySnapshot>)task.Task).Result;
            // Both collections are indexed in step with the snapshot.
            Child[] allchilds = new Child[allUsersQuerySnapshot.Count];
            List<PGChildData> childData = new List<PGChildData>();
            for (int i = 0; i < allUsersQuerySnapshot.Count; i++)
            {
                Dictionary<string, object> documentDictionary = allUsersQuerySnapshot[i].ToDictionary();

                // A missing key leaves null: default_PI then defaults to true and money to 0,
                // while the other four fields are read with ToString and so must be present.
                documentDictionary.TryGetValue("name", out object name);
                documentDictionary.TryGetValue("firstName", out object firstname);
                documentDictionary.TryGetValue("birthday", out object birthday);
                documentDictionary.TryGetValue("default_PI", out object default_PI);
                documentDictionary.TryGetValue("email", out object email);
                documentDictionary.TryGetValue("playerInfo", out object playerInfo);
                documentDictionary.TryGetValue("money", out object money);

                allchilds[i] = new Child
                {
                    Id_joueur = allUsersQuerySnapshot[i].Id,
                    Name = name.ToString(),
                    Firstname = firstname.ToString(),
                    Birthday = birthday.ToString(),
                    Default_PI = default_PI != null ? Convert.ToBoolean(default_PI) : true,
                    Email = email.ToString(),
                    Money = Convert.ToInt32(money),
                    Infos_joueur = playerInfo.ToString()
                };

                // Timer data is optional; a row is added only when all three fields exist.
                documentDictionary.TryGetValue("lastLoginDate", out object lastLoginDate);
                documentDictionary.TryGetValue("timerMaxValue", out object timerMaxValue);
                documentDictionary.TryGetValue("remainingTime", out object remainingTime);

                if (lastLoginDate != null && timerMaxValue != null && remainingTime != null)
                {
                    Debug.Log("CHILDDATAOK");
                    // Drops the first 11 characters of the stored date string and parses the rest
                    // with the current culture, so the string must be longer than that.
                    childData.Add(new PGChildData(allUsersQuerySnapshot[i].Id, DateTime.Parse(lastLoginDate.ToString().Substring(11)), Convert.ToSingle(remainingTime)) { timerMaxValue = Convert.ToSingle(timerMaxValue) });
                }


            }
            // The whole array is replaced, not merged.
            Session.parent.childs = allchilds;

            GetPlayersSuccess(childData.ToArray());
        }
        else
        {
            GetPlayersError();
        }
    }

    void GetPlayersSuccess(PGChildData[] pGChildDatas)
    {
        if (addPlayerPanel.activeSelf)
        {
            addPlayerPanel.SetActive(false);
        }

        pg.CheckFileData(new ParentalGateData() { pgChildDatas = pGChildDatas });

        onSuccess.Invoke();
    }
    /// <summary>
    /// Failure leaves Session.parent.childs and the panel as they were.
    /// </summary>
    void GetPlayersError()
    {

    }

    /// <summary>
    /// Shows the chosen gender at full alpha and the other at 0.65; true means boy.
    /// </summary>
    private void TogglePicture(bool toggled)
    {
        Color boyPicture = this.createPlayer_genderPictureBoy.color;
        Color girlPicture = this.createPlayer_genderPictureGirl.color;

        if (toggled)
        {
            boyPicture.a = 1f;
            girlPicture.a = .65f;
        }
        else
        {
            boyPicture.a = .65f;
            girlPicture.a = 1f;
        }

        // Color is a struct, so the edited copies must be assigned back.
        this.createPlayer_genderPictureBoy.color = boyPicture;
        this.createPlayer_genderPictureGirl.color = girlPicture;

    }


}
