/*
 * Runs a customization screen built from a list of types, each holding choices. DisplayType makes
 * one toggle per type allowed for the player's sexe, and turning a type toggle on lists that
 * type's choices from a pool. Clicking an unlocked choice turns it on or off, swaps the type's
 * default choice in or out, and calls the abstract Apply. Clicking a locked choice opens a buy
 * popup whose Yes deducts the price, unlocks the choice and calls SaveLocked. Valid snapshots
 * types into lastSave and Quit restores from it, while LockedStruct carries the locked and
 * isDefault flags to and from saved data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Firebase.Firestore;

public abstract class PersonalizationBase : MonoBehaviour
{

    /// <summary>
    /// The live model: clicks edit these objects in place, and Quit replaces the list with clones
    /// of lastSave.
    /// </summary>
    [SerializeField] protected List<Type> types;
    /// <summary>
    /// Filled by Valid with deep copies; Quit reads it, so it must hold a list before Quit runs.
    /// </summary>
    [SerializeField] protected List<Type> lastSave;
    /// <summary>
    /// Overwritten in Start with deep copies of types as they stand after the first display.
    /// </summary>
    [SerializeField] protected List<Type> defaultTypes;
    [SerializeField] private GameObject TypePrefab;
    [SerializeField] private GameObject TypeContainer;

    [SerializeField] protected GameObject ChoiceContainer;
    [SerializeField] private SimpleObjectPool choicePool;
    [SerializeField] private TextMeshProUGUI KidsMoney;

    /// <summary>
    /// Toggles of the shown list whose choice is selected; the buy popup's No turns them back on
    /// after a declined purchase.
    /// </summary>
    private List<Toggle> LastSelected = new List<Toggle>();


    /// <summary>
    /// Each button gets SaveData as a click listener in Start.
    /// </summary>
    [SerializeField] private List<Button> validates;

    [Header("Popup")]
    [Space(5)]
    [SerializeField] private FadeEffect BuyPopup;
    [SerializeField] private FadeEffect NotEnoughMoneyPopup;
    [SerializeField] private TextMeshProUGUI BuyPrice;
    [SerializeField] private Button YesButton;
    [SerializeField] private Button NoButton;
    /// <summary>
    /// Parent of the single non-clickable preview of the choice offered in the buy popup.
    /// </summary>
    [SerializeField] private GameObject ElementPosition;
    [SerializeField] private TextMeshProUGUI BuyKidsMoney;


    /// <summary>
    /// Pool object of the shown choice flagged isDefault; ClickedType clears it, so default
    /// handling only applies when the shown list has a default.
    /// </summary>
    [SerializeField] private GameObject objDefault;
    [SerializeField] protected GameObject objCurrent;

    /// <summary>
    /// Data of that default choice; if several choices are flagged, the last one instantiated wins.
    /// </summary>
    [SerializeField] private Type.Choice choiceDefault;

    protected LockedStruct LockedSave;
    private PanelDictionnary panelDictionnary;


    [System.Serializable]
    public class Type
    {
        public string name;

        public Sprite Icon;
        public Sprite ToggledIcon;
        public bool multipleChoice;

        public bool boy;
        public bool girl;

        public Choice[] Choices;

        [System.Serializable]
        public class Choice
        {
            public string key;
            public Sprite Icon;

            /// <summary>
            /// A locked choice shows its lock overlay and opens the buy popup instead of being
            /// selected.
            /// </summary>
            public bool Locked;
            public bool selected;
            public int price;

            public bool boy;
            public bool girl;

            public bool isDefault;

            /// <summary>
            /// Copies every field; the Sprite is shared, not duplicated.
            /// </summary>
            public Choice Clone()
            {
                return new Choice()
                {
                    key = this.key,
                    Icon = this.Icon,
                    Locked = this.Locked,
                    selected = this.selected,
                    price = this.price,
                    boy = this.boy,
                    girl = this.girl,
                    isDefault = this.isDefault
                };
            }
        }

        /// <summary>
        /// Copies the array into a list and filters it, so the result is empty when nothing is
        /// selected.
        /// </summary>
        public List<Type.Choice> getSelectedChoices()
        {
            return new List<Type.Choice>(Choices).FindAll((Choice choice) =>
            {
                return choice.selected;
            });
        }

        /// <summary>
        /// Draws indexes until one is unlocked, so at least one choice must be unlocked for this to
        /// return.
        /// </summary>
        public string GetRandomeChoice()
        {
            int rand;
            do
            {
                rand = Random.Range(0, Choices.Length);
            } while (Choices[rand].Locked);

            return Choices[rand].key;

        }

        /// <summary>
        /// Choices gets a new array of cloned choices, so edits on the copy never reach this type's
        /// choices; Valid, Quit and Start rely on this.
        /// </summary>
        public Type Clone()
        {
            Type type = new Type()
            {
                name = this.name,
                Icon = Icon,
                ToggledIcon = ToggledIcon,
                Choices = new Choice[this.Choices.Length],
                multipleChoice = multipleChoice,
                boy = boy,
                girl = girl
            };

            for (int i = 0; i < this.Choices.Length; i++)
            {
                type.Choices[i] = this.Choices[i].Clone();
            }

            return type;

        }
    }
    /// <summary>
    /// Persistable lock state: types are matched by name and choices by key, and only locked and
    /// isDefault are kept, not selected or price.
    /// </summary>
    [System.Serializable]
    public class LockedStruct
    {
        public string lockName;
        public LockedType[] locked;

        /// <summary>
        /// Leaves locked null, so ReadSavedData and WriteDataToSave can only run once locked has
        /// been filled some other way.
        /// </summary>
        public LockedStruct(string name)
        {
            this.lockName = name;
        }
        /// <summary>
        /// Builds one LockedType per type and one LockedChoice per choice, in the same order as
        /// data.
        /// </summary>
        public LockedStruct(List<Type> data, string name)
        {
            this.lockName = name;
            this.locked = new LockedType[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                locked[i] = new LockedType()
                {
                    name = data[i].name,
                    lockedChoice = new LockedType.LockedChoice[data[i].Choices.Length]
                };

                for (int j = 0; j < data[i].Choices.Length; j++)
                {
                    locked[i].lockedChoice[j] = new LockedType.LockedChoice()
                    {
                        key = data[i].Choices[j].key,
                        locked = data[i].Choices[j].Locked,
                        isDefault = data[i].Choices[j].isDefault
                    };
                }
            }
        }


        [System.Serializable]
        public class LockedType
        {
            public string name;
            public LockedChoice[] lockedChoice;

            [System.Serializable]
            public class LockedChoice
            {
                public string key;
                public bool locked;
                public bool isDefault;

            }

            /// <summary>
            /// Linear search on key; returns the first match, or null when no key matches.
            /// </summary>
            public LockedChoice GetLockedChoice(Type.Choice choice)
            {
                foreach (LockedChoice lc in this.lockedChoice)
                {
                    if (lc.key.Equals(choice.key))
                        return lc;
                }

                return null;
            }
        }

        /// <summary>
        /// Linear search on name; returns the first match, or null.
        /// </summary>
        private LockedType getLockedType(Type type)
        {
            foreach (LockedType lt in this.locked)
            {
                if (lt.name.Equals(type.name))
                    return lt;
            }
            return null;
        }

        /// <summary>
        /// Every type and choice in data needs a saved entry with a matching name and key, because
        /// the lookups' results are dereferenced directly.
        /// </summary>
        public void ReadSavedData(List<Type> data)
        {
            foreach (Type type in data)
            {
                LockedType lockedType = getLockedType(type);

                foreach (Type.Choice choice in type.Choices)
                {
                    choice.Locked = lockedType.GetLockedChoice(choice).locked;
                    choice.isDefault = lockedType.GetLockedChoice(choice).isDefault;
                }

            }
        }


        /// <summary>
        /// Reverse of ReadSavedData: pushes the live flags into the saved entries, under the same
        /// matching rule.
        /// </summary>
        public void WriteDataToSave(List<Type> data)
        {
            foreach (Type type in data)
            {
                LockedType lockedType = getLockedType(type);

                foreach (Type.Choice choice in type.Choices)
                {
                    lockedType.GetLockedChoice(choice).locked = choice.Locked;
                    lockedType.GetLockedChoice(choice).isDefault = choice.isDefault;
                }

            }
        }

        /// <summary>
        /// Equality and the hash use lockName alone, so two instances with the same name are equal
        /// whatever their locked arrays hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is LockedStruct)) return false;

            return lockName == ((LockedStruct)obj).lockName;
        }

        public override int GetHashCode()
        {
            return lockName.GetHashCode();
        }


    }

    [System.Serializable]
    public class SelectedElement
    {
        public string name;
        public string key;
    }

    public abstract void LoadData();
    public abstract void LoadLocked();

    public abstract void SaveData();
    public abstract void SaveLocked();

    /// <summary>
    /// Called both when a choice turns on and when it turns off; an implementation has to read
    /// choice.selected to tell which.
    /// </summary>
    public abstract void Apply(Type type, Type.Choice choice);

    // Start is called before the first frame update
    protected virtual void Start()
    {
        // Fetched before anything else, because every popup opened later goes through it.
        this.panelDictionnary = ServiceLocator.GetService<PanelDictionnary>();


        DisplayType();
        // Destroyed children stay in the hierarchy until the frame ends, and each new toggle goes
        // to the front, so this takes the last child as it stands now.
        Transform selector = TypeContainer.transform.GetChild(TypeContainer.transform.childCount - 1);
        ChangeArrow(selector.gameObject, true);

        foreach (Button button in this.validates)
        {
            button.onClick.AddListener(SaveData);
        }


        this.defaultTypes = this.types.Select(x => x.Clone()).ToList();
    }

    public void DisplayType()
    {

        // Destroy is deferred, so childCount and the indexes stay valid while this loop runs.
        for (int i = 0; i < TypeContainer.transform.childCount; i++)
        {
            Destroy(TypeContainer.transform.GetChild(i).gameObject);
        }

        foreach (Type type in this.types)
        {
            // A type flagged for neither sex is always shown; with sexe 0 only girl types pass,
            // with 1 only boy types, and a null Session.player matches neither check.
            if (type.girl || type.boy)
            {
                if (Session.player?.infoPlayer.character.sexe == 0 && !type.girl)
                    continue;

                if (Session.player?.infoPlayer.character.sexe == 1 && !type.boy)
                    continue;
            }


            GameObject Toggle = Instantiate(this.TypePrefab, this.TypeContainer.transform);
            // Moving each new toggle to the front reverses the order, so the last type in the list
            // is displayed first.
            Toggle.transform.SetAsFirstSibling();
            Toggle.GetComponent<Toggle>().onValueChanged.AddListener((bool a) =>
            {
                ClickedType(Toggle, type);
            });

            Toggle.transform.GetChild(0).GetComponent<Image>().sprite = type.Icon;
            Toggle.SetActive(true);
            Toggle.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = type.ToggledIcon;

        }

    }

    /// <summary>
    /// Fires when the toggle turns on and when it turns off; the arrow follows the state, but only
    /// turning on rebuilds the choice list.
    /// </summary>
    private void ClickedType(GameObject go, Type type)
    {
        Toggle tog = go.GetComponent<Toggle>();
        ChangeArrow(go, tog.isOn);
        this.objDefault = null;
        if (tog.isOn)
        {
            DisplayChoice(type);
        }
    }


    /// <summary>
    /// Shows the first type, so types must not be empty.
    /// </summary>
    public void DisplayChoice()
    {
        this.DisplayChoice(this.types[0]);
    }

    public void DisplayChoice(Type type)
    {
        // The old list's toggles go back to the pool just below, so their references must not be
        // kept.
        LastSelected.Clear();

        foreach (Toggle t in ChoiceContainer.GetComponentsInChildren<Toggle>())
        {
            ReturnChoice(t);
        }


        foreach (Type.Choice choice in type.Choices)
        {
            if (choice.girl || choice.boy)
            {
                if (Session.player?.infoPlayer.character.sexe == 0 && !choice.girl)
                    continue;

                if (Session.player?.infoPlayer.character.sexe == 1 && !choice.boy)
                    continue;
            }


            InstantiateChoice(type, choice, ChoiceContainer);

        }


        // Refreshed on every display, so after a purchase both the panel and the popup show the
        // new balance.
        this.KidsMoney.text = Session.player.Money.ToString();
        this.BuyKidsMoney.text = Session.player.Money.ToString();
    }

    /// <summary>
    /// With clickable false (the popup preview) the toggle state, listener, arrow and default
    /// tracking are skipped.
    /// </summary>
    private void InstantiateChoice(Type type, Type.Choice choice, GameObject parent, bool clickable = true)
    {
        GameObject Choice = choicePool.GetObject();

        if (clickable)
        {
            // Set before the listener is added, so restoring the state does not call
            // ClickedChoice.
            Choice.GetComponent<Toggle>().isOn = choice.selected;

            if (choice.selected)
            {
                this.LastSelected.Add(Choice.GetComponent<Toggle>());
                Debug.Log("-------------- selected ");
            }
            else
            {
                Debug.Log("-------------- not selected ");
            }



            if (choice.isDefault)
            {
                objDefault = Choice;
                choiceDefault = choice;
            }

            ChangeArrow(Choice, choice.selected);


            Choice.GetComponent<Toggle>().onValueChanged.AddListener((bool a) =>
            {
                ClickedChoice(Choice, type, choice);
            });
        }


        Choice.transform.SetParent(parent.transform);
        // Scale and position are applied after reparenting, which keeps them relative to the new
        // parent.
        Choice.transform.localScale = new Vector3(1.5f, 1.5f);
        Choice.transform.localPosition = Vector3.zero;
        Choice.transform.SetAsFirstSibling();

        Choice.GetComponent<Image>().sprite = choice.Icon;

        // Single-choice types share the container's ToggleGroup, so turning one choice on turns
        // the others off.
        if (!type.multipleChoice)
        {
            Choice.GetComponent<Toggle>().group = ChoiceContainer.GetComponent<ToggleGroup>();
        }

        // Child 0 is the lock overlay; ChangeArrow uses the last child.
        Choice.transform.GetChild(0).gameObject.SetActive(choice.Locked);

    }


    protected void ClickedChoice(GameObject go, Type type, Type.Choice choice)
    {

        if (!choice.Locked)
        {
            this.objCurrent = go;

            // The data still says selected, so this click is turning the choice off.
            if (choice.selected)
            {
                choice.selected = false;
                // A single choice is turned off by the group when another is tapped, so only a
                // multiple choice leaves the selection the buy popup's No restores.
                if (type.multipleChoice) this.LastSelected.Remove(go.GetComponent<Toggle>());

                ChangeArrow(go, choice.selected);

                // Apply sees selected false first; then, if a default is shown, it is marked
                // selected and applied, e.g. dropping a hat brings back the default hat.
                Apply(type, choice);

                if (objDefault != null)
                {
                    // Only the data and the arrow change for the default; its toggle's isOn is
                    // left as it is.
                    this.choiceDefault.selected = true;

                    ChangeArrow(this.objDefault, this.choiceDefault.selected);

                    Apply(type, this.choiceDefault);
                }


            }
            else
            {
                // The default is turned off and applied before the new choice, so Apply runs for
                // the default first.
                if (this.objDefault != null)
                {
                    this.choiceDefault.selected = false;

                    ChangeArrow(this.objDefault, this.choiceDefault.selected);

                    Apply(type, this.choiceDefault);
                }


                Toggle tog = go.GetComponent<Toggle>();


                // Copied from the toggle rather than forced to true, so the data follows what the
                // toggle actually shows.
                choice.selected = tog.isOn;
                if (choice.selected && !this.LastSelected.Contains(tog))
                {
                    // A single-choice type keeps only the newest toggle here.
                    if (!type.multipleChoice) this.LastSelected.Clear();
                    this.LastSelected.Add(tog);
                }




                ChangeArrow(go, choice.selected);

                Apply(type, choice);
            }


        }
        else
        {

            Toggle tog = go.GetComponent<Toggle>();

            // Only turning a locked toggle on opens the popup; turning it off does nothing.
            if (tog.isOn)
            {


                // Listeners are replaced on every open, so Yes and No act only on the choice now
                // offered.
                this.YesButton.onClick.RemoveAllListeners();
                this.YesButton.onClick.AddListener(() =>
                {

                    // A price equal to Money is allowed; a higher one opens only the not-enough
                    // popup and changes nothing.
                    if (choice.price > Session.player.Money)
                    {
                        this.panelDictionnary.Open(this.NotEnoughMoneyPopup);
                    }
                    else
                    {
                        
                        if (objDefault != null)
                        {
                            this.choiceDefault.selected = false;

                            ChangeArrow(this.objDefault, this.choiceDefault.selected);

                            Apply(type, this.choiceDefault);
                        }


                        ChangeArrow(go, choice.selected);

                        choice.selected = true;
                        choice.Locked = false;

                        Apply(type, choice);

                        this.panelDictionnary.Close();

                        Session.player.Money -= choice.price;
                        // Rebuilding from the data after the purchase makes the arrows and lock
                        // overlays match the new state, then SaveLocked persists the unlock.
                        this.DisplayChoice(type);
                        this.SaveLocked();


                    }

                });

                this.NoButton.onClick.RemoveAllListeners();
                this.NoButton.onClick.AddListener(() =>
                {
                    this.panelDictionnary.Close();

                    // Turns back on the toggles that were selected before the locked one was
                    // tapped, then rebuilds the list from the data, where the locked choice never
                    // became selected.
                    this.LastSelected.ForEach((Toggle toggle) =>
                    {
                        toggle.isOn = true;
                    });

                    this.DisplayChoice(type);

                });


                // Clears any earlier preview before showing this one.
                foreach (Toggle t in ElementPosition.GetComponentsInChildren<Toggle>())
                {
                    ReturnChoice(t);
                }

                InstantiateChoice(type, choice, ElementPosition, false);

                this.panelDictionnary.Open(this.BuyPopup);
                this.BuyPrice.text = choice.price.ToString();
            }
        }


    }

    /// <summary>
    /// Listeners are removed before isOn is reset, so clearing the toggle does not run
    /// ClickedChoice, and the group is dropped so a reused toggle does not keep a single-choice
    /// group.
    /// </summary>
    private void ReturnChoice(Toggle tog)
    {

        choicePool.ReturnObject(tog.gameObject);

        tog.onValueChanged.RemoveAllListeners();
        tog.isOn = false;
        tog.group = null;
    }

    /// <summary>
    /// The arrow is the object's last child.
    /// </summary>
    protected void ChangeArrow(GameObject go, bool status)
    {
        go.transform.GetChild(go.transform.childCount - 1).gameObject.SetActive(status);
    }


    public void Valid()
    {
        this.lastSave = this.types.Select(x => x.Clone()).ToList();
    }

    public virtual void Quit()
    {

        // Restores clones, so edits made after Quit never reach lastSave; only the type toggles
        // are rebuilt, not the choice list.
        this.types = this.lastSave.Select(x => x.Clone()).ToList();

        this.DisplayType();

    }
}
