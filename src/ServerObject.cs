/*
 * Holds the account data classes stored in Firestore and one room personalization component that
 * reads and writes them. Parent and Child each write their own document in the "Users" collection,
 * keyed by id, from inside a coroutine and merging fields. PlayerInfo is a child's saved
 * personalization, tutorial steps and unlocked quizzes, and Child sends it as JSON text.
 * RoomPersonalization loads its room's selections and lock state from the session player's
 * PlayerInfo, creating defaults when an entry is missing. It applies choices by toggling objects
 * under the room and pushes the whole child document again after every save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firebase.Auth;
using Firebase.Storage;
using CalleRo.Firebase;
using UnityEngine;

#region User
/// <summary>
/// The constructor sets only the email. UpdateParentType needs id_parent to be set, because that
/// value names the document it writes.
/// </summary>
[System.Serializable]
public class Parent
{
    public string email;
    public string id_parent;
    public string type;

    public Child[] childs;

    public Parent( string email)
    {
        this.email = email;
    }

    /// <summary>
    /// Writes only the type field into the document named by id_parent, and MergeAll keeps the
    /// document's other fields. The coroutine yields on the write task before it logs.
    /// </summary>
    public IEnumerator UpdateParentType()

    {
        var userType = new Dictionary<string, object>
        {
            { "type", type }

        };

        var taskupdate = FirebaseSetup.db.Collection("Users").Document(this.id_parent).SetAsync( userType, Firebase.Firestore.SetOptions.MergeAll);

        yield return new YieldTask(taskupdate);

        Debug.Log(String.Format("Updated user with ID: {0}.",this.id_parent));
    }
}
[System.Serializable]
public class Child
{
    public string Name;

    public string Firstname;

    public string Email;

    // "Timestamp: 2023-12-15T00:00:00Z"
    public string Birthday;

    public bool Default_PI;

    public string Infos_joueur;

    public string Id_joueur;

    public int Money;

    /// <summary>
    /// Skipped by serialization; UpdateChild sends it separately as JSON text under "playerInfo".
    /// </summary>
    [NonSerialized]
    public PlayerInfo infoPlayer;

    /// <summary>
    /// Substring(11) cuts the "Timestamp: " prefix and leaves the date and time. A birthday stored at
    /// an evening hour (over 12, as the birthday toggle's 18:00) counts from the following day.
    /// </summary>
    public bool IsBirthdayTomorrow()
    {
        // "Timestamp: 2023-12-15T00:00:00Z" => 2023-12-15T00:00:00Z
        Debug.Log(Birthday.Substring(11));

        // 00:00:00 => GMT 0, peut changer selon l'heure en France 1 ou 2
        return DateTime.Parse(Birthday.Substring(11)).Hour > 12;
    }

    /// <summary>
    /// DateTime.Parse turns the trailing Z into local time, so the hour depends on the machine's
    /// time zone. For example, a stored 18:00 UTC read at UTC+1 gives 19:00, which is over 12, so
    /// the result is moved to the next day at 19:00.
    /// </summary>
    public DateTime GetBirthdayDate()
    {
        // "Timestamp: 2023-12-15T00:00:00Z" => 2023-12-15T00:00:00Z
        Debug.Log(Birthday.Substring(11));

        DateTime birthdayDate = DateTime.Parse(Birthday.Substring(11));

        // 15 => au true, peut varier selon les fuseaux horraires
        if (IsBirthdayTomorrow())
        {
            birthdayDate = birthdayDate.AddDays(1);
        }
        return birthdayDate;
    }

    /// <summary>
    /// The same parse as GetBirthdayDate, without the one-day shift.
    /// </summary>
    public DateTime GetBirthdayDateExact()
    {
        // "Timestamp: 2023-12-15T00:00:00Z" => 2023-12-15T00:00:00Z
        Debug.Log(Birthday.Substring(11));

        DateTime birthdayDate = DateTime.Parse(Birthday.Substring(11));

        return birthdayDate;
    }

    public IEnumerator UpdateChild()
    {
        // The birthday is sent as the parsed DateTime rather than the stored text. infoPlayer is
        // sent as JsonUtility text, and the field names use their own lower-case spelling.
        var userChild = new Dictionary<string, object>
        {
            { "name", Name },
            { "firstName", Firstname },
            { "birthday", DateTime.Parse(Birthday.Substring(11)) },
            { "default_PI", Default_PI },
            { "playerInfo", JsonUtility.ToJson(infoPlayer)},
            { "email", Email},
            { "money",Money}
        };

        // MergeAll keeps any document fields not listed above. The target document is the one
        // named by Id_joueur.
        var taskupdate = FirebaseSetup.db.Collection("Users").Document(this.Id_joueur).SetAsync(userChild, Firebase.Firestore.SetOptions.MergeAll);

        yield return new YieldTask(taskupdate);

        Debug.Log(String.Format("Updated child with ID: {0}.", this.Id_joueur));
    }

    public IEnumerator DeleteChild()
    {
        var taskDelete = FirebaseSetup.db.Collection("Users").Document(this.Id_joueur).DeleteAsync();

        yield return new YieldTask(taskDelete);

        // The local parent list is changed only after the delete has succeeded. IndexOf returns -1
        // if this child is not in the array, and RemoveAt then throws.
        if(!taskDelete.IsFaulted && !taskDelete.IsCanceled)
        {
            // Child does not override Equals, so IndexOf matches by reference: this must be the
            // same instance held in Session.parent.childs.
            List<Child> childList = Session.parent.childs.ConvertToList();
            childList.RemoveAt(childList.IndexOf(this));
            Session.parent.childs = childList.ToArray();
            Debug.Log(String.Format("Deleted child with ID: {0}.", this.Id_joueur));
        }
    }

    /// <summary>
    /// Debug text; Default_PI and infoPlayer are left out.
    /// </summary>
    public override string ToString()
    {
        return  "name: " + Name +
                "\nfirstname: " + Firstname +
                "\nbirthday: " + Birthday +
                "\ninfos_joueur: " + Infos_joueur +
                "\nid_joueur: " + Id_joueur +
                "\nmoney: " + Money + 
                "\nemail: " + Email;
    }
}


#endregion User

#region account
/// <summary>
/// The constructor creates only tutos and unlockedQuizs. rooms and roomsLock must be set before
/// RoomPersonalization calls IndexOf and Add on them.
/// </summary>
[Serializable]
public class PlayerInfo
{
    // The different saved personalisation
    public string version;
    public CharacterPersonalization.CharacterPersonalizationSave character;

    public PersonalizationBase.LockedStruct characterLock;

    // The different saved personalisation
    public List<RoomPersonalization.RoomPersonalizationSave> rooms;

    public List<PersonalizationBase.LockedStruct> roomsLock;

    public string profile_picture;

    public List<string> tutos;

    public List<string> unlockedQuizs;

    public PlayerInfo(CharacterPersonalization.CharacterPersonalizationSave character,string profile_picture)
    {
        this.character = character;
        this.profile_picture = profile_picture;
        tutos = new List<string>();
        unlockedQuizs = new List<string>();
    }

    /// <summary>
    /// Stamps a constant version string.
    /// </summary>
    public void SetVersion()
    {
        version = "1.0.0";
    }

    public void AddTutoStep(string pStep)
    {
        // A null list is created holding the step. A step already in the list is not added twice,
        // but the log line still runs.
        if (tutos == null)
        {
            tutos = new List<string>();
            tutos.Add(pStep);
        }
        else if (!tutos.Contains(pStep))
            tutos.Add(pStep);

        Debug.Log("Tutorial done : "+ pStep);
    }

    public void AddUnlockedQuiz(string unlockedQuiz)
    {
        // Same rule as AddTutoStep: a null list is created, and a quiz already in the list is
        // skipped.
        if (unlockedQuizs == null)
        {
            unlockedQuizs = new List<string>();
            unlockedQuizs.Add(unlockedQuiz);
        }
        else if (!unlockedQuizs.Contains(unlockedQuiz))
            unlockedQuizs.Add(unlockedQuiz);

        Debug.Log("Quiz unlocked : " + unlockedQuiz);
    }

    public bool CheckTutoStep(string pStep)
    {
        // Unlike AddTutoStep, this does not create the list, so tutos must be non-null.
        return tutos.Contains(pStep);
    }

    public bool CheckUnlockedQuiz(string unlockedQuiz)
    {
        return unlockedQuizs.Contains(unlockedQuiz);
    }
}
#endregion account


#region auth
/// <summary>
/// Request.SetToken sends id_token as the Bearer authorization header.
/// </summary>
[System.Serializable]
public class Token
{
    public string id_token;
    public string refresh_token;
    public string access_token;
    public string expires_in;

    DateTime? _expires_in;
}

#endregion auth

#region personalization

#region Room Personalisation

/// <summary>
/// saveFile and lockFile are the keys matched against entries in the player's rooms and roomsLock
/// lists.
/// </summary>
public class RoomPersonalization : PersonalizationBase
{
    [SerializeField]
    private FadeEffect room;

    [SerializeField]
    private string saveFile;
    [SerializeField]
    private string lockFile;
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Save all current personalizations
    /// </summary>
    public void SaveAll()
    {
        SaveData();
        SaveLocked();
    }

    /// <summary>
    /// Open the personalization menu
    /// </summary>
    public void Open()
    {
        Debug.Log("-------------- open");
        // Data and lock state are read into types first, so that ResetObj and DisplayType show the
        // loaded choices.
        LoadData();
        LoadLocked();
        ResetObj();
        DisplayType();
    }

    /// <summary>
    /// Put the current room in the available rooms (desable others)
    /// </summary>
    public void ResetObj()
    {
        Debug.Log("-------------- ResetObj "+ room.gameObject.name);

        // Every child of the room's parent is hidden, including the room itself. The room is then
        // shown again, so it is the only visible child.
        Transform roomParent = room.transform.parent;
        for (int i = 0; i < roomParent.childCount; i++)
        {
            roomParent.GetChild(i).gameObject.SetActive(false);
        }

        // Display the current room
        room.gameObject.SetActive(true);
    }

    public override void Quit()
    {
        Debug.Log("============= quit ================");
        // Saving and then reloading refreshes lastSave from the saved types before the base Quit
        // runs.
        SaveAll();
        LoadData();
        LoadLocked();
        base.Quit();
    }
    
    #region Data Methods
    /// <summary>
    /// apply the show of the object
    /// </summary>
    /// <param name="type">type of the element Type(background, bed, decoration1...)</param>
    /// <param name="choice">element of choice that contains elem</param>
    public override void Apply(Type type, Type.Choice choice)
    {
        // Transform.Find returns null when a name is missing, so the room needs a child named
        // type.name that holds a child named choice.key.
        room.transform.Find(type.name).Find(choice.key).gameObject.SetActive(choice.selected);
    }

    /// <summary>
    /// Load all personalizations from the player info
    /// </summary>
    public override void LoadData()
    {

        // RoomPersonalizationSave equality compares roomName only, so a new empty save built with
        // saveFile finds the stored entry.
        int indexFound = Session.player.infoPlayer.rooms.IndexOf(new RoomPersonalizationSave(saveFile));

        if (indexFound != -1)
        {
            Session.player.infoPlayer.rooms[indexFound].ReadDataFromSave(types, this);
        }
        else
        {
            RoomPersonalizationSave save = new RoomPersonalizationSave(saveFile);
            // With no stored entry, the selection is built from clones of defaultTypes.
            save.WriteDataToSave(defaultTypes.Select(x => x.Clone()).ToList());

            Session.player.infoPlayer.rooms.Add(save);
            // The Firestore write continues in the coroutine. The second lookup finds the entry
            // that was just added and reads it into types.
            StartCoroutine(Session.player.UpdateChild());

            indexFound = Session.player.infoPlayer.rooms.IndexOf(new RoomPersonalizationSave(saveFile));
            if (indexFound != -1)
            {
                Session.player.infoPlayer.rooms[indexFound].ReadDataFromSave(types, this);
            }
        }

        // A cloned snapshot of types as they were loaded.
        lastSave = types.Select(x => x.Clone()).ToList();
        Debug.Log("LastSave :" + lastSave.Count);
    }

    /// <summary>
    /// Load all locked personalizations from the player info
    /// </summary>
    public override void LoadLocked()
    {
        // This lookup relies on LockedStruct equality for an entry keyed by lockFile.
        var indexFound = Session.player.infoPlayer.roomsLock.IndexOf(new LockedStruct(lockFile));

        if (indexFound != -1)
        {
            LockedSave = Session.player.infoPlayer.roomsLock[indexFound] ;

            LockedSave.ReadSavedData(types);
        }
        else
        {
            // With no stored lock entry, one is built from defaultTypes under lockFile, read into
            // types, added to the list and pushed.
            LockedSave = new LockedStruct(defaultTypes, lockFile);
            LockedSave.ReadSavedData(types);

            Session.player.infoPlayer.roomsLock.Add(LockedSave);
            StartCoroutine(Session.player.UpdateChild());
        }       
    }

    /// <summary>
    /// Save the list of types in the player info
    /// </summary>
    public override void SaveData()
    {
        // if exist
        //      remove
        // add
        int indexFound = Session.player.infoPlayer.rooms.IndexOf(new RoomPersonalizationSave(saveFile));
        // The old entry is removed and a new one is added, so one entry per roomName is kept and
        // this room's entry moves to the end of the list.
        Debug.Log("index de save data :" + indexFound);
        if (indexFound != -1)
        {
            Session.player.infoPlayer.rooms.RemoveAt(indexFound);
        }

        RoomPersonalizationSave save = new RoomPersonalizationSave(saveFile);
        save.WriteDataToSave(types);

        Session.player.infoPlayer.rooms.Add(save);
        // Each save starts a write of the whole child document, so SaveAll starts two writes.
        StartCoroutine(Session.player.UpdateChild());
    }
    /// <summary>
    /// Save the locked types in the player info
    /// </summary>
    public override void SaveLocked()
    {
        // if exist
        //      remove
        // add
        int indexFound = Session.player.infoPlayer.roomsLock.IndexOf(LockedSave);
        if (indexFound != -1)
        {
            Session.player.infoPlayer.roomsLock.RemoveAt(indexFound);
        }

        // The lock state is rewritten from the current types, then added again after the removal
        // above.
        LockedSave.WriteDataToSave(types);

        Session.player.infoPlayer.roomsLock.Add(LockedSave);
        StartCoroutine(Session.player.UpdateChild());
    }
    #endregion Data Methods

    #region Save Class
    /// <summary>
    /// The classe used for json file purpose
    /// </summary>
    [Serializable]
    public class RoomPersonalizationSave
    {
        /// <summary>
        /// The only field used by Equals and GetHashCode.
        /// </summary>
        public string roomName;
        public SelectedElement[] selectedElements;

        public RoomPersonalizationSave(string name)
        {
            this.roomName = name;
        }

        /// <summary>
        /// Write data to ths save from the passed list
        /// </summary>
        /// <param name="types"></param>
        public void WriteDataToSave(List<Type> types)
        {
            // Flattens the selection into one pair of type name and key per selected choice; a
            // type with two selected choices gives two pairs with the same name.
            List<SelectedElement> selecteElems = new List<SelectedElement>();
            foreach (var type in types)
            {
                foreach (var choice in type.getSelectedChoices())
                {
                    selecteElems.Add(new SelectedElement { name = type.name, key = choice.key });
                }
            }
            selectedElements = selecteElems.ToArray();
        }

        /// <summary>
        /// Load data into the passed types from this save
        /// </summary>
        /// <param name="types"></param>
        public void ReadDataFromSave(List<Type> types, RoomPersonalization roomPersonalization)
        {
            // A choice is selected only if a saved pair matches both its type name and its key and
            // the choice is not locked, so locked choices always end deselected. Apply runs for
            // every choice, which sets the active state of each object under the room.
            // selectedElements must be non-null.
            bool found = false;
            Debug.Log("=================== ReadDataFromSave ============================");
            foreach (var type in types)
            {
                foreach (var choice in type.Choices)
                {
                    found = false;
                    foreach (var elem in this.selectedElements)
                    {
                        if (elem.name.Equals(type.name) && elem.key.Equals(choice.key) && !choice.Locked)
                        {
                            found = true;
                            choice.selected = true;
                            roomPersonalization.Apply(type, choice);
                        }
                    }
                    if (found == false)
                    {
                        choice.selected = false;
                        roomPersonalization.Apply(type, choice);
                    }
                }
            }
        } 
        public override bool Equals(object? obj)
        {
            if(obj == null)
            { 
                return false; 
            }
            if(!(obj is RoomPersonalizationSave))
            { 
                return false; 
            }

            // Two saves with the same roomName are equal whatever their selections, which is what
            // the IndexOf lookups rely on.
            return this.roomName == ((RoomPersonalizationSave)obj).roomName;
        }

        public override int GetHashCode()
        {
            // roomName must be non-null for hashing.
            return roomName.GetHashCode();
        }
    }
    #endregion Save Class

}

#endregion Room Personalisation
#endregion personalization
