/*
 * Runs the account settings panel. Open copies the session email, the parent type and the audio
 * volumes into the panel's fields. The email and password buttons send their Request objects, and
 * only on success is the new value written to Session and saved through SaveSystem. The volume,
 * language and type controls write straight to AudioManager, LanguageManager and the session
 * parent. Start must run before Open, because Open reads audioManager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AccountUpdater : MonoBehaviour
{
    [SerializeField] private Button accountButton = null;
    [SerializeField] private GameObject accountUpdaterPanel = null;

    [Header("Update email")]
    [SerializeField] private TMP_InputField update_emailInputfield = null;
    [SerializeField][Space(5)] private Request updateEmailRequest = null;

    [Header("Update password")]
    [SerializeField] private TMP_InputField update_passwordInputfield = null;
    [SerializeField] [Space(5)] private Request updatePasswordRequest = null;

    [Header("Update type")]
    [SerializeField] private Toggle teacherToggle = null;

    [Header("Volume")]
    [SerializeField] private Slider voiceSlider = null;
    [SerializeField] private Slider musicSlider = null;
    [SerializeField] private Slider effectSlider = null;

    [Header("Language")]
    [SerializeField] private List<Toggle> languages = null;

    AudioManager audioManager;
    LanguageManager languageManager;

    // Start is called before the first frame update
    void Start()
    {
        update_passwordInputfield.SetPasswordChar();
        accountButton.onClick.AddListener(Open);

        audioManager = ServiceLocator.GetService<AudioManager>();
        languageManager = ServiceLocator.GetService<LanguageManager>();

        // Sets the toggle without firing its events, so startup does not trigger language
        // handlers. The list needs at least CurrentLang + 1 entries.
        languages[languageManager.CurrentLang].SetIsOnWithoutNotify(true);
    }


    public void Open()
    {
        accountUpdaterPanel.SetActive(true);
        update_emailInputfield.text = Session.parent.email;
        update_passwordInputfield.text = "";

        // Volumes are handled as a fraction of each slider's maxValue. For example, VoiceVolume
        // 0.5 with maxValue 10 puts the slider at 5. ValidSoundVolume divides by maxValue to
        // convert back.
        voiceSlider.value = audioManager.VoiceVolume * voiceSlider.maxValue;
        musicSlider.value = audioManager.MusicVolume * musicSlider.maxValue;
        effectSlider.value = audioManager.EffectVolume * effectSlider.maxValue;

        // Only the exact string "teacher" turns the toggle on. Any other type, null included,
        // leaves it off.
        if (Session.parent.type == "teacher")
            teacherToggle.isOn = true;
        else
            teacherToggle.isOn = false;

    }


    public void TryUpdatePassword()
    {
        UpdatePassword(update_passwordInputfield.text);
    }

    private void UpdatePassword(string pNewPassword)
    {
        Dictionary<string, string> body = new Dictionary<string, string>();
        body.Add("password_user", pNewPassword);

        // Listeners are cleared and re-added before Prepare and Send, so the success callback is
        // attached before the request goes out.
        updatePasswordRequest.RemoveAllListener();
        updatePasswordRequest.AddSuccessListener(UpdatePasswordSuccess);
        updatePasswordRequest.Prepare(body);
        updatePasswordRequest.Send();
    }

    void UpdatePasswordSuccess()
    {
        // The password is read from the field when success arrives, not from the value that was
        // sent. The saved auth keeps the stored credentials in step with the account, and the
        // field is cleared only after saving.
        Session.auth.pwd = update_passwordInputfield.text;
        SaveSystem.Save(Session.auth, "auth");


        update_passwordInputfield.text = "";
    }


    public void TryUpdateEmail()
    {
        UpdateEmail(update_emailInputfield.text);
    }

    private void UpdateEmail(string pNewEmail)
    {
        Dictionary<string, string> body = new Dictionary<string, string>();
        body.Add("email_user", pNewEmail);

        updateEmailRequest.RemoveAllListener();
        updateEmailRequest.AddSuccessListener(UpdateEmailSuccess);
        updateEmailRequest.Prepare(body);
        updateEmailRequest.Send();
    }

    void UpdateEmailSuccess()
    {
        // The new email becomes both the displayed parent email and the saved login.
        Session.parent.email = update_emailInputfield.text;

        Session.auth.login = update_emailInputfield.text;
        SaveSystem.Save(Session.auth, "auth");

    }

    public void ValidSoundVolume()
    {
        Debug.Log("-------------------- ValidSoundVolume ----------------------------");

        // Turns slider positions back into fractions, e.g. 7 on a slider with max 10 gives 0.7.
        // saveAll then persists all three volumes together.
        audioManager.EffectVolume = effectSlider.value / effectSlider.maxValue;
        audioManager.VoiceVolume = voiceSlider.value / voiceSlider.maxValue;
        audioManager.MusicVolume = musicSlider.value / musicSlider.maxValue;

        audioManager.saveAll();
    }

    public void ValidLanguage()
    {
        // The first toggle that is on wins. If no toggle is on, the language stays as it is.
        for (int i = 0; i < languages.Count; i++)
        {
            if (languages[i].isOn == true)
            {
                languageManager.SetLanguage(i);
                break;
            }
        }
    }

    public void SetLanguage(int i)
    {
        languageManager.SetLanguage(i);
    }

    public void ValidTeacherType()
    {
        // On means "teacher" and off means "parent". The session is changed before the coroutine
        // runs.
        if (teacherToggle.isOn == true)
            Session.parent.type = "teacher";
        else
            Session.parent.type = "parent";

        Debug.Log(Session.parent.type);
        // StartCoroutine ties the update to this MonoBehaviour, so it stops if this object is
        // disabled or destroyed.
        StartCoroutine(Session.parent.UpdateParentType());
    }

}
