/*
 * Shows a birthday panel when today's UTC day and month match the player's birth date, and treats
 * 29 February birthdays as falling on 28 February in non-leap years. On a match it starts the
 * particles, fills in the name fields and a Hebrew date, and adds as many tip entries as the age
 * section holding the player's age gives. It then locks panels and opens the birthday panel. A
 * button on the panel saves a screenshot to the persistent data path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BirthdayChecker : MonoBehaviour
{
    [SerializeField, Header("UI")]
    FadeEffect BirthdayPanel;

    [SerializeField]
    GameObject practiceLayout;

    [SerializeField]
    Text firstname;

    [SerializeField]
    TextMeshProUGUI firstname2;

    [SerializeField]
    TextMeshProUGUI date;
    [SerializeField] PanelLocker panelLocker;

    [SerializeField, Space(5), Header("Data loading")]
    List<AgeSectionEntry> practicesCount;

    [SerializeField, Space(5), Header("ScreenShot")]
    Button screenButton;

    [SerializeField, Header("Prefab"), Space(5)]
    GameObject practicePrefab;

    [SerializeField]
    Sprite[] stars;

    [SerializeField, Header("Particle"), Space(5)]
    ParticleSystem particles;

    /// <summary>
    /// Index of the star sprite used by the last tip. -1 matches no index, so the first draw is
    /// always kept.
    /// </summary>
    int lastStarIndex = -1;

    LanguageManager lm;

    PanelDictionnary panelDictionnary;

    private void Awake()
    {
        lm = ServiceLocator.GetService<LanguageManager>();
        panelDictionnary = ServiceLocator.GetService<PanelDictionnary>();

        // The screenshot button is wired once in Awake, so repeated CheckBirthday calls add no
        // further listeners.
        screenButton.onClick.AddListener(takeScreenShot);
    }

    public void CheckBirthday()
    {
        DateTime currentTime = DateTime.UtcNow.Date;
        DateTime birthDate = Session.player.GetBirthdayDate();
        if (dateAreEquals(currentTime.Day, currentTime.Month, birthDate) || (is29FebruaryBirthDay() && dateAreEquals(29, 2, birthDate)))
        {
            particles.Play();
            StartCoroutine(HandleDate());
            firstname.text = Session.player.Firstname;
            firstname2.text = Session.player.Firstname;

            HebrewDateGetter hebrewDateGetter = new(currentTime);
            hebrewDateGetter.SendRequest();

            AgeSectionEntry ageSection = getAgeSection(computeAge(birthDate));
            // An age with no matching section gives zero tips, so the loop below never touches a
            // null ageSection.
            int numPractices = ageSection?.amount ?? 0;

            // Tips are built only while the layout is empty, so a second check reuses the existing
            // entries instead of doubling them.
            if (practiceLayout.transform.childCount == 0)
            {
                for (int i = 0; i < numPractices; i++)
                {
                    InstanciatePractice(ageSection.key, i + 1);
                }
            }

            panelLocker.Lock();
            panelDictionnary.Open(BirthdayPanel);
        }

    }

    /// <summary>
    /// Counts whole years from local time: the current year minus the birth year, less one if this
    /// year's birthday is still ahead. Born 15 August 2010, on 1 June 2024 this gives 14, and 15
    /// August 2024 is later, so the result is 13. The day is capped at the month's length, so a 29
    /// February birth date compares against 28 February in non-leap years.
    /// </summary>
    int computeAge(DateTime DateDeNaissance)
    {
        int age = DateTime.Now.Year - DateDeNaissance.Year;
        int birthdayDay = Math.Min(DateDeNaissance.Day, DateTime.DaysInMonth(DateTime.Now.Year, DateDeNaissance.Month));
        if (new DateTime(DateTime.Now.Year, DateDeNaissance.Month, birthdayDay) > DateTime.Now)
            age--;
        return age;
    }

    bool dateAreEquals(int day, int month, DateTime birthdate)
    {
        return day == birthdate.Day && month == birthdate.Month;
    }

    bool is29FebruaryBirthDay()
    {
        DateTime today = DateTime.UtcNow.Date;

        // True only on 28 February of a non-leap year, the day a 29 February birthday is
        // celebrated.
        return !DateTime.IsLeapYear(today.Year) && dateAreEquals(28, 2, today);
    }

    void InstanciatePractice(string key, int index)
    {
        var practice = Instantiate(practicePrefab, practiceLayout.transform);

        int randomIndex;
        // Draws again until the star differs from the previous one, so two neighbours never match
        // when there is more than one star to draw from.
        do randomIndex = UnityEngine.Random.Range(0, stars.Length);
        while (randomIndex == lastStarIndex && stars.Length > 1);
        lastStarIndex = randomIndex;

        practice.GetComponentInChildren<Image>().sprite = stars[randomIndex];

        // A tip's text key is the section key, an underscore and the 1-based index, so key k with
        // amount 3 reads k_1, k_2 and k_3.
        practice.GetComponent<TextMeshProUGUI>().text = lm.GetText(key + "_" + index);
    }

    AgeSectionEntry getAgeSection(int age)
    {
        // Entries are scanned in list order and both ends of each range are inclusive, so where
        // ranges overlap the first entry wins.
        foreach (AgeSectionEntry practice in practicesCount)
        {
            if (age <= practice.maxAge && age >= practice.minAge)
            {
                return practice;
            }
        }

        // Null when no entry covers the age, and CheckBirthday then builds no tips.
        return null;
    }

    IEnumerator HandleDate()
    {
        // Waits for the request to finish before the formatted Hebrew date is written to the date
        // label.
        HebrewDateGetter hebrewDateGetter = new(System.DateTime.Now);
        yield return hebrewDateGetter.SendRequest();
        date.text = hebrewDateGetter.HebrewDate.FormatDate();
    }

    private void takeScreenShot()
    {
        ScreenshotHelper.iCaptureScreen(onCapturedCallback);
    }

    void onCapturedCallback(Texture2D texture)
    {
        var pickerPathName = new FilePathName();
        // The captured texture is saved under the name screenshot in the persistent data path.
        pickerPathName.SaveTextureAs(texture, FilePathName.AppPath.PersistentDataPath, "screenshot", false);
    }

    /// <summary>
    /// Age range set in the inspector, inclusive at both ends, with the text key prefix and the
    /// number of tips shown for that range.
    /// </summary>
    [System.Serializable]
    class AgeSectionEntry
    {
        public string key;
        public int amount;
        public int minAge;
        public int maxAge;

        /// <summary>
        /// Two entries are equal when they have the same runtime type and the same key; amount and
        /// ages are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                return ((AgeSectionEntry)obj).key.Equals(key);
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

}
