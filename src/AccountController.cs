/*
 * Drives the app's account flow: automatic or manual Firebase email sign-in, account creation,
 * choosing a child profile and deleting the account. Sign-in fills the static Session (parent,
 * auth, player) and saves the credentials under the "auth" key, so TryAutoLogin can replay them on
 * the next launch. After sign-in the player selection panel opens and playerCreator is asked for
 * players. DisplayPlayers builds pooled buttons in the same order as Session.parent.childs, and
 * ConfirmSelectedPlayer relies on that order to map the chosen button back to a child. Panels are
 * switched through PanelDictionnary, and the ParentalGate timer is stopped on the selection screen
 * and started once a player is confirmed.
 */
using Assets.SimpleAndroidNotifications;
using Firebase.Auth;
using Firebase.Extensions;
using Firebase.Firestore;
using CalleRo.Firebase;
using CalleRo.Actuality;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AccountController : MonoBehaviour
{
    [Header("Interfaces")]
    [SerializeField] private FadeEffect selectPlayer;
    [SerializeField] private FadeEffect Account;
    [SerializeField] private FadeEffect Menu;
    [SerializeField] private FadeEffect Title;
    [SerializeField] private FadeEffect Language;

    [SerializeField] private GameObject Lock;

    [Header("Login")]
    [SerializeField] private TMP_InputField login_emailInputfield;
    [SerializeField] private TMP_InputField login_passwordInputfield;
    [SerializeField] private TextMeshProUGUI login_error;

    [Space(5)]
    [Header("Signin")]
    [SerializeField] private TMP_InputField signin_emailInputfield;
    [SerializeField] private TMP_InputField signin_passwordInputfield;
    [SerializeField] private TMP_InputField signin_confirmPasswordInputfield;
    [SerializeField] private TextMeshProUGUI signin_confirmPasswordErrorText;
    [SerializeField] private Button signin_button;
    [SerializeField] private Toggle gdpr;
    [SerializeField] private Toggle age;
    [SerializeField] private Toggle teacher;
    [SerializeField] private TextMeshProUGUI age_errorText;
    [SerializeField] private TextMeshProUGUI signin_error;

    [Header("Player selection")]
    [Space(5)]
    [SerializeField] private SimpleObjectPool playerButtonPool;
    [SerializeField] private Transform playerButtonsParent;
    [SerializeField] private Button selectPlayer_button;
    [SerializeField]
    [Space(5)]
    private Sprite selectedSprite;
    [SerializeField] private Sprite unselectedSprite;
    [SerializeField] private Color selectedColor;
    [SerializeField] private Color unselectedColor;
    [SerializeField] private GameObject noPlayerText;
    [SerializeField] private ActualityHandler actualityHandler;

    [Space(5)]
    [SerializeField] private CharacterPersonalization characterCustomization;

    /// <summary>
    /// Buttons currently shown, in the same order as Session.parent.childs. ClearPlayerList creates
    /// the list on its first call, so AddPlayer must not run before it.
    /// </summary>
    private List<Button> playerButtons;
    /// <summary>
    /// Highlighted button awaiting confirmation, or null. The confirm button is visible only while
    /// this is set.
    /// </summary>
    private Button currentSelectedPlayer;

    [SerializeField]
    [Header("Account Deletion")]
    private TextMeshProUGUI account_deletion_feedback;

    [Header("Player creation")]
    [SerializeField] private PlayerCreator playerCreator;
    [SerializeField]
    [Header("Events")]
    private UnityEvent onPlayerSelected;
    [SerializeField] private UnityEvent onAccountConnected;

    [SerializeField]
    [Header("Personnalisation")]
    private List<PersonalizationBase> personalizations;

    /// <summary>
    /// Services resolved in Start from the ServiceLocator; the later handlers use them and so
    /// assume Start has already run.
    /// </summary>
    private ParentalGate pg;
    private PanelDictionnary panelDictionnary;
    private LanguageManager languageManager;


    /// <summary>
    /// Resolves the services, masks the password fields and wires the confirm and GDPR handlers. If
    /// a parent is already in the Session, it skips the login screens and goes straight to the menu
    /// with personalisations reloaded.
    /// </summary>
    private void Start()
    {
        Debug.Log(Application.systemLanguage);

        pg = ServiceLocator.GetService<ParentalGate>();
        panelDictionnary = ServiceLocator.GetService<PanelDictionnary>();
        languageManager = ServiceLocator.GetService<LanguageManager>();

        login_passwordInputfield.SetPasswordChar();
        signin_passwordInputfield.SetPasswordChar();
        signin_confirmPasswordInputfield.SetPasswordChar();

        selectPlayer_button.onClick.AddListener(ConfirmSelectedPlayer);

        gdpr.onValueChanged.AddListener((bool a) => { GDPRCheck(); });
        gdpr.isOn = false;

        // Setting isOn to the value it already holds does not raise onValueChanged, so GDPRCheck
        // is called here to disable the sign-up button from the start.
        GDPRCheck();

        //Check si le parent est déjà connecté au jeu
        if (Session.parent != null)
        {
            // A parent already held in the static Session, as Login and LoginFail leave it, lets
            // the menu open directly with the same personalisation loading that
            // ConfirmSelectedPlayer performs.
            panelDictionnary.SwitchAll(Menu);
            onPlayerSelected.Invoke();
            foreach (var personalization in personalizations)
            {
                personalization.LoadLocked();
                personalization.LoadData();
                personalization.DisplayType();
                
            }
        }
    }

    /// <summary>
    /// Replays saved credentials as an automatic login. With none saved, the FirstTime preference
    /// picks the language panel while it is still 0 and the account panel afterwards. FirstTime is
    /// set to 1 here only when saved credentials exist.
    /// </summary>
    public void TryAutoLogin()
    {
        
        Auth auth = SaveSystem.Load<Auth>("auth");
        if (auth != null)
        {
            TryLogin(auth.login, auth.pwd, true);
            PlayerPrefs.SetInt("FirstTime", 1);
        }
        else
        {
            // Check si premiere fois lancement application
            if (PlayerPrefs.GetInt("FirstTime", 0) == 0)
            {
                panelDictionnary.SwitchAll(Language);
            }
            else
            {
                panelDictionnary.SwitchAll(Account);
            }       
        }
    }

    public void TryLogin()
    {
        TryLogin(login_emailInputfield.text, login_passwordInputfield.text, false);
    }

    /// <summary>
    /// The login runs as a coroutine, so the Firebase task is awaited through YieldTask without
    /// blocking the frame; pAuto decides how a failure is reported.
    /// </summary>
    public void TryLogin(string pEmail, string pPassword, bool pAuto = false)
    {
        StartCoroutine(DoLogin(pEmail, pPassword, pAuto));
    }

    private IEnumerator DoLogin(string pEmail, string pPassword, bool pAuto = false)
    {
        var loginTask = FirebaseSetup.auth.SignInWithEmailAndPasswordAsync(pEmail, pPassword);

        yield return new YieldTask(loginTask);

        // A cancelled sign-in is only logged and leaves the current panel as it is.
        if (loginTask.IsCanceled)
        {
            Debug.LogError("SignInWithEmailAndPasswordAsync was canceled.");
        }
        else if (loginTask.IsFaulted)
        {
            Debug.Log("SignInWithEmailAndPasswordAsync encountered an error: " + loginTask.Exception);
            LoginFail(pEmail, pPassword, pAuto);
        }
        else
        {
            FirebaseUser newUser = loginTask.Result;
            Debug.LogFormat("User signed in successfully: {0} ({1})",
                newUser.DisplayName, newUser.UserId);

            Login(pEmail, pPassword, newUser.UserId, pAuto);
        }
    }
    /// <summary>
    /// Builds the session parent, starts the Firestore lookup of its id and type, saves the
    /// credentials for auto-login and opens player selection. GetParent returns before its query
    /// completes, so id_parent and type are filled in after the panel switch and the GetPlayers
    /// call.
    /// </summary>
    private void Login(string pEmail, string pPassword, string pUserId, bool pAuto = false)
    {
        Session.parent = new Parent(pEmail);
        Session.parent.email = pEmail;
        GetParent();
        Session.auth = new Auth(pEmail, pPassword);
        SaveSystem.Save<Auth>(Session.auth, "auth");

        panelDictionnary.SwitchAll(selectPlayer);
        playerCreator.GetPlayers();
    }

    /// <summary>
    /// When offline, a failed sign-in still opens player selection with the typed credentials, as
    /// Login does but without the Firestore lookup. When online, the saved credentials are deleted
    /// so the next launch does not retry them, and only a manual attempt shows the error text.
    /// </summary>
    private void LoginFail(string pEmail, string pPassword, bool pAuto)
    {
        if (Session.offline)
        {
            Session.parent = new Parent(pEmail);
            Session.parent.email = pEmail;
            Session.auth = new Auth(pEmail, pPassword);
            SaveSystem.Save<Auth>(Session.auth, "auth");

            panelDictionnary.SwitchAll(selectPlayer);
            playerCreator.GetPlayers();

        }
        else
        {
            SaveSystem.Delete("auth");

            if (pAuto)
            {
                // auto login fail aussi il faut retourner à la page de login sans message d'erreur.
                panelDictionnary.SwitchAll(Account);
            }
            else
            {
                // Si on essaye de se connecter à la main il faut afficher un message d'erreur.
                login_error.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// With the saved credentials removed, the next TryAutoLogin goes to the language or account
    /// panel instead of signing in.
    /// </summary>
    public void Logout()
    {
        SaveSystem.Delete("auth");
        panelDictionnary.SwitchAll(Title);
    }

    public void GetParent()
    {
        StartCoroutine(doGetParent());
    }
    /// <summary>
    /// Looks the email up in Users as a parent first and, only if no parent document matches, as a
    /// teacher. The first matching document supplies id_parent and the type field. Failures are
    /// only logged and leave both values unset.
    /// </summary>
    public IEnumerator doGetParent()
    {
        var parentCollection = FirebaseSetup.db.Collection("Users")
                            .WhereEqualTo("email", Session.parent.email)
                            .WhereEqualTo("type", "parent")
                            .GetSnapshotAsync();
        yield return new YieldTask(parentCollection);
        if (!parentCollection.IsFaulted && !parentCollection.IsCanceled)
        {
            QuerySnapshot parentSnapshot = parentCollection.Result;
            if (parentSnapshot.Count > 0)
            {        
                Dictionary<string, object> dict = parentSnapshot[0].ToDictionary();
                object obj;
                dict.TryGetValue("type", out obj);
                Session.parent.id_parent = parentSnapshot[0].Id;
                Session.parent.type = obj.ToString();
                Debug.Log("Successfully get parents info : " + obj.ToString() + " " + parentSnapshot[0].Id);
            }
            else
            {
                var teacherCollection = FirebaseSetup.db.Collection("Users")
                            .WhereEqualTo("email", Session.parent.email)
                            .WhereEqualTo("type", "teacher")
                            .GetSnapshotAsync();
                yield return new YieldTask(teacherCollection);
                if (!teacherCollection.IsFaulted && !teacherCollection.IsCanceled)
                {
                    QuerySnapshot teacherSnapshot = teacherCollection.Result;
                    if (teacherSnapshot.Count > 0)
                    {
                        Dictionary<string, object> dict = teacherSnapshot[0].ToDictionary();
                        object obj;
                        dict.TryGetValue("type", out obj);
                        Session.parent.id_parent = teacherSnapshot[0].Id;
                        Session.parent.type = obj.ToString();
                        Debug.Log("Successfully get teachers info : " + obj.ToString() + " " + teacherSnapshot[0].Id);
                    }
                }
                else
                {
                    Debug.Log("Error getting teacher info");
                }
            }
        }
        else
        {
            Debug.Log("Error getting parent info");
        }

    }
    /// <summary>
    /// Sign-up is possible only while the GDPR toggle is on; the listener added in Start keeps the
    /// button in step with it.
    /// </summary>
    private void GDPRCheck()
    {
        signin_button.interactable = gdpr.isOn;
    }

    /// <summary>
    /// Checks two conditions in order: the two passwords must match, then the age toggle must be
    /// on. A mismatch shows the confirm error, a missing age confirmation shows the age error, and
    /// only when both pass is the account created.
    /// </summary>
    public void TrySignin()
    {
        if(signin_passwordInputfield.text.Equals(signin_confirmPasswordInputfield.text))
        {
            signin_confirmPasswordErrorText.gameObject.SetActive(false);
            if (!age.isOn)
            {
                age_errorText.gameObject.SetActive(true);
            }
            else
            {
                StartCoroutine(doSignin());
            }
        }
        else
        {
            signin_confirmPasswordErrorText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Creates the Firebase account, starts a sign-in, writes a Users document keyed by the new
    /// user id with the email, local creation time and type, then sends the confirmation mail. If
    /// creation fails, the sign-up error is shown and nothing else happens.
    /// </summary>
    private IEnumerator doSignin()
    {
        var signupTask = FirebaseSetup.auth.CreateUserWithEmailAndPasswordAsync(signin_emailInputfield.text, signin_passwordInputfield.text);
        yield return new YieldTask(signupTask);

        if (signupTask.IsCanceled)
        {
            Debug.LogError("CreateUserWithEmailAndPasswordAsync was canceled.");
        }
        else if (signupTask.IsFaulted)
        {
            Debug.LogError("CreateUserWithEmailAndPasswordAsync encountered an error: " + signupTask.Exception);
            signin_error.gameObject.SetActive(true);
        }
        else
        {
            // Firebase user has been created.
            Firebase.Auth.FirebaseUser newUser = signupTask.Result;
            Debug.LogFormat("Firebase user created successfully: {0} ({1})",
                newUser.DisplayName, newUser.UserId);

            // Signin starts a separate login coroutine, so the sign-in and the document write
            // below run side by side.
            Signin();

            string type;
            if (teacher.isOn)
            {
                type = "teacher";
            } else
            {
                type = "parent";
            }

            // doGetParent later filters on this type, so the value must stay either parent or
            // teacher.
            Dictionary<string, object> userSignin = new Dictionary<string, object>
            {
                {"email", signin_emailInputfield.text},
                {"createdAt", System.DateTime.Now},
                {"type", type }
            };
            Task signinTask = FirebaseSetup.db.Collection("Users").Document(newUser.UserId).SetAsync(userSignin);
            yield return new YieldTask(signinTask);
            Debug.Log(System.String.Format("Added document with ID: {0}.", signinTask.Id));
            SendMail(signin_emailInputfield.text);
        }
    }
    /// <summary>
    /// Sends a plain confirmation mail over SMTP with SSL. Host and port come from environment
    /// variables, with defaults when they are unset; int.Parse throws if the port variable is not a
    /// number.
    /// </summary>
    void SendMail(string mailTo)
    {
         
        System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();  
        mail.From = new System.Net.Mail.MailAddress("noreply@mailer.example");
        mail.To.Add(mailTo);
        mail.Subject = "Confirmation d'inscription !";
        mail.Body = "Merci pour votre inscription à l'application CalleRo.";
           
        System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient(System.Environment.GetEnvironmentVariable("GAME_SMTP_HOST") ?? "smtp.gmail.com");
        smtpClient.Port = int.Parse(System.Environment.GetEnvironmentVariable("GAME_SMTP_PORT") ?? "587");
        smtpClient.Credentials = new System.Net.NetworkCredential("noreply@mailer.example", "SMTP_PASSWORD_PLACEHOLDER");
        smtpClient.EnableSsl = true;
        smtpClient.Send(mail);
        Debug.Log("success");
       
    }
    private void Signin()
    {
        TryLogin(signin_emailInputfield.text, signin_passwordInputfield.text, false);
    }    

    /// <summary>
    /// Takes a button from the pool, labels it with the child's first name and picture, and appends
    /// it both to the list and to the end of the layout, so list index, sibling order and child
    /// index stay aligned. It needs playerButtons already created and infoPlayer already parsed.
    /// </summary>
    public void AddPlayer(Child pChild)
    {
        Button playerButton = playerButtonPool.GetObject().GetComponent<Button>();     
        playerButtons.Add(playerButton);       
        playerButton.transform.SetParent(playerButtonsParent);
        playerButton.transform.localScale = new Vector3(1.5f, 1.5f);

        playerButton.GetComponentInChildren<TextMeshProUGUI>().text = pChild.Firstname;
        playerButton.GetComponentInChildren<ProfilePictureDisplay>().SetProfilePicture(pChild.infoPlayer.profile_picture);

        playerButton.onClick.AddListener(() => { SelectPlayer(playerButton); });

        playerButton.transform.SetAsLastSibling();     
    }

    /// <summary>
    /// Rebuilds the buttons from Session.parent.childs, parsing each child's Infos_joueur JSON into
    /// infoPlayer only when that is still null. With no children it shows the empty-list text
    /// instead. The parental gate timer is stopped while this screen is shown.
    /// </summary>
    public void DisplayPlayers()
    {
        ClearPlayerList();
        if (Session.parent.childs.Length != 0)
        {
            noPlayerText.SetActive(false);
            for (int i = 0; i < Session.parent.childs.Length; i++)
            {
                string Infos_joueur = Session.parent.childs[i].Infos_joueur;
                if(Session.parent.childs[i].infoPlayer == null)
                {
                    Session.parent.childs[i].infoPlayer = JsonUtility.FromJson<PlayerInfo>(Infos_joueur);
                }
                AddPlayer(Session.parent.childs[i]);
            }

        } else
        {
            noPlayerText.SetActive(true);
        }

        pg.StopTimer();
    }

    /// <summary>
    /// Resets each button's look, interactivity and click listeners before returning it to the
    /// pool. AddPlayer adds a new listener on every use, so without this a reused button would also
    /// fire old selections. It also drops the current selection and hides the confirm button.
    /// </summary>
    private void ClearPlayerList()
    {
        if (playerButtons == null)
            playerButtons = new List<Button>();
        else
        { 
            for (int i = 0; i < playerButtons.Count; i++)
            {
                playerButtons[i].interactable = true;
                playerButtons[i].image.color = unselectedColor;
                playerButtons[i].image.sprite = unselectedSprite;
                playerButtons[i].gameObject.SetActive(false);
                playerButtons[i].onClick.RemoveAllListeners();
                playerButtonPool.ReturnObject(playerButtons[i].gameObject);
            }
            playerButtons.Clear();
        }            
        
        currentSelectedPlayer = null;
        selectPlayer_button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the highlight from the previous button to this one and disables it so it cannot be
    /// picked twice; the first pick after a rebuild reveals the confirm button.
    /// </summary>
    private void SelectPlayer (Button pButton)
    {
        if (currentSelectedPlayer)
        {
            currentSelectedPlayer.image.sprite = unselectedSprite;
            currentSelectedPlayer.image.color = unselectedColor;
            currentSelectedPlayer.interactable = true;
        } else
        {
            selectPlayer_button.gameObject.SetActive(true);
        }

        pButton.image.sprite = selectedSprite;
        pButton.image.color = selectedColor;
        pButton.interactable = false;

        currentSelectedPlayer = pButton;

    }

    /// <summary>
    /// Maps the chosen button back to its child by list index, which matches because AddPlayer
    /// appends in the order of childs. It then opens the menu, raises both events, starts the
    /// parental gate timer, loads personalisations and rebuilds the character.
    /// </summary>
    private void ConfirmSelectedPlayer()
    {
        int selectedChild = playerButtons.IndexOf(currentSelectedPlayer);
        Session.player = Session.parent.childs[selectedChild];  
        panelDictionnary.SwitchAll(Menu);

        onPlayerSelected.Invoke();
        onAccountConnected.Invoke();

        pg.SelectPlayer();
        pg.StartTimer();

        foreach (var personalization in personalizations)
        {
            personalization.LoadLocked();
            personalization.LoadData();
            personalization.DisplayType();
        }

        characterCustomization.RebuildCharacter();
        // A player flagged Default_PI that has no profile picture yet gets the rebuilt character
        // saved.
        if (Session.player.Default_PI && string.IsNullOrEmpty(Session.player.infoPlayer.profile_picture))
        {
            characterCustomization.SaveData();
        }
    }

    /// <summary>
    /// Empties the list and stops the timer before asking playerCreator for the players again.
    /// </summary>
    public void SelectOtherPlayer()
    {
        ClearPlayerList(); 
        pg.StopTimer();
        playerCreator.GetPlayers();
    }

    /// <summary>
    /// Deletes the Firebase user. The callback runs on the main thread so it can touch the UI, and
    /// only a successful delete shows the feedback.
    /// </summary>
    private void DeleteAccount(Firebase.Auth.FirebaseUser user)
    {
        Firebase.Auth.FirebaseUser user2 = user;
        if (user2 != null)
        {
            user2.DeleteAsync().ContinueWithOnMainThread(task => {
                if (task.IsCanceled)
                {
                    Debug.LogError("DeleteAsync was canceled.");
                    return;
                }
                if (task.IsFaulted)
                {
                    Debug.LogError("DeleteAsync encountered an error: " + task.Exception);
                    return;
                }
                Debug.Log("User deleted successfully.");
                ShowAccountDeletionFeedback();
            });
        }
        else
        {
            Debug.Log("user is null");
        }
    }
    /// <summary>
    /// Firebase requires a recent sign-in before deleting a user, so this first re-authenticates
    /// the current user with the credentials kept in Session.auth and only then calls
    /// DeleteAccount. A cancellation or failure is only logged.
    /// </summary>
    public void ReAuthenticateBeforeDelete()
    {
        Firebase.Auth.FirebaseAuth def = Firebase.Auth.FirebaseAuth.DefaultInstance;
        Firebase.Auth.FirebaseUser user = def.CurrentUser;
        Firebase.Auth.Credential credential =
            Firebase.Auth.EmailAuthProvider.GetCredential(Session.auth.login, Session.auth.pwd);
        if (user != null)
        {
            user.ReauthenticateAsync(credential).ContinueWithOnMainThread(task => {
                if (task.IsCanceled)
                {
                    Debug.LogError("ReauthenticateAsync was canceled.");
                    return;
                }
                if (task.IsFaulted)
                {
                    Debug.LogError("ReauthenticateAsync encountered an error: " + task.Exception);
                    return;
                }
                Debug.Log("User reauthenticated successfully. : "+user.Email);
                DeleteAccount(user);
            });

        }
        else
        {
            Debug.Log("User is null");
        }
    }

    /// <summary>
    /// Logs out, which deletes the saved credentials and shows the title panel, then hides Lock and
    /// shows the localised success message in its parent panel.
    /// </summary>
    private void ShowAccountDeletionFeedback()
    {
        Logout();
        Lock.SetActive(false);
        account_deletion_feedback.text = languageManager.GetText("account_deletion_feedback_good");
        account_deletion_feedback.transform.parent.gameObject.SetActive(true);
    }
}
