using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

//--------------------------------------------------------------------------------------------------------
//  DatePicker:
//          Class to pick a day, month, year in the user interface
//--------------------------------------------------------------------------------------------------------
public class DatePicker : MonoBehaviour {
    [SerializeField] private TMP_InputField dayInput;
    [SerializeField] private TMP_InputField monthInput;
    [SerializeField] private TMP_InputField yearInput;

    [Header("Buttons")]
    [SerializeField] private Button day_UpButton;
    [SerializeField] private Button day_DownButton;
    [SerializeField] private Button month_UpButton;
    [SerializeField] private Button month_DownButton;
    [SerializeField] private Button year_UpButton;
    [SerializeField] private Button year_DownButton;

    private int day;
    private int month;
    private int year;

    private bool init;

    void Start()
    {
        //Butons to set the days
        //Adding the method to their UnityEvents
        day_UpButton.onClick.AddListener(()=>AddDay(1));
        day_DownButton.onClick.AddListener(()=>AddDay(-1));

        //Butons to set the months
        //Adding the method to their UnityEvents
        month_UpButton.onClick.AddListener(()=>AddMonth(1));
        month_DownButton.onClick.AddListener(()=>AddMonth(-1));

        //Butons to set the years
        //Adding the method to their UnityEvents
        year_UpButton.onClick.AddListener(()=>AddYear(1));
        year_DownButton.onClick.AddListener(()=>AddYear(-1));

        // SetDate sets init, so a date given before Start is kept rather than replaced by today.
        if(!init) SetTodayDate();
    }

    /// <summary>
    /// Adding or removing a day and limiting the interactability of the day buttons when they
    /// reach the min (1) or the max (31/30/29/28)
    /// </summary>
    /// <param name="pValue"> the value adding or removing </param>
    public void AddDay(int pValue)
    {
        // DaysInMonth throws for month 0 or year 0, so month and year must be set before this
        // runs; SetDate does that.
        day = day + pValue;
        //The amount of days in the current month
        int daysInMonth = DateTime.DaysInMonth(year, month);
        //Setting up the interactability of the day buttons
        day_DownButton.interactable = day > 1;
        // The buttons use the value before clamping. Day 31 in a 28-day month disables up, then
        // clamps to 28.
        day_UpButton.interactable = day < daysInMonth;
        //Limiting the day count
        if(day > daysInMonth) day = daysInMonth;
        else if(day < 1) day = 1;
        //Setting the input text with the proper format (00)
        dayInput.text = day.ToString("00");
    }

    /// <summary>
    /// Adding or removing a month and limiting the interactability of the month buttons when they
    /// reach the min (1) or the max (12)
    /// </summary>
    /// <param name="pValue"> the value adding or removing </param>
    public void AddMonth(int pValue)
    {
        month = month + pValue;
        //Setting up the interactability of the month buttons
        month_DownButton.interactable = month > 1;
        month_UpButton.interactable = month < 12;
        //Limiting the month count
        if(month > 12) month = 12;
        else if(month < 1) month = 1;
        //Setting the input text with the proper format (00)
        monthInput.text = month.ToString("00");
        // Re-clamps the day to the new month's length, e.g. 31 March becomes 30 April.
        AddDay(0);
    }

    /// <summary>
    /// Adding or removing a year and limiting the interactability of the year buttons when they
    /// reach the min (current year minus 100) or the max (current year)
    /// </summary>
    /// <param name="pValue"> the value adding or removing </param>
    public void AddYear(int pValue)
    {
        year = year + pValue;
        //Setting up the interactability of the year buttons
        year_DownButton.interactable = year > DateTime.Now.Year - 100;
        year_UpButton.interactable = year < DateTime.Now.Year;
        //Limiting the year count
        if(year > DateTime.Now.Year) year = DateTime.Now.Year;
        else if(year < DateTime.Now.Year - 100) year = DateTime.Now.Year - 100;
        //Setting the input text with the proper format (0000)
        yearInput.text = year.ToString("0000");
        // Cascades through the month to the day, so 29 February 2024 becomes 28 February 2023. The
        // year itself is clamped between the current year minus 100 and the current year.
        AddMonth(0);
    }

    /// <summary>
    /// Gets the selected date or today if nothing was picked
    /// </summary>
    /// <returns> The current selected date </returns>
    public DateTime GetDate()
    {
        // Needs SetDate or Start to have run first. With day, month or year still 0, the DateTime
        // constructor throws.
        return new DateTime(year, month, day);
    }

    /// <summary>
    /// Sets the Day, Month and Year to the provided date
    /// </summary>
    /// <param name="pDate"> The provided date </param>
    public void SetDate(DateTime pDate)
    {
        day = pDate.Day;
        month = pDate.Month;
        year = pDate.Year;

        dayInput.text = day.ToString("00");
        monthInput.text = month.ToString("00");
        yearInput.text = year.ToString("0000");  

        // Refreshes every button's interactable state. AddYear also re-runs the month and day
        // steps, so the last call leaves a consistent state.
        AddDay(0);
        AddMonth(0);
        AddYear(0); 

        init = true;
    }

    /// <summary>
    /// Sets the Day, Month and Year to Today
    /// </summary>
    public void SetTodayDate()
    {
        SetDate(DateTime.Now);
    }
    
    /// <summary>
    /// Try to see if the selected date is today
    /// </summary>
    /// <returns>
    /// Value Type Int32
    /// Less than zero if is earlier than today
    /// Zero if it's today
    /// Greater than zero if it's later than today
    /// </returns>
    private int CheckIfDateIsToday()
    {
        //The selected Date
        DateTime selectedDate = GetDate();
        //Comparing Today date with the selected date. -1 is today after. 0 is the same. 1 is the selected date after.
        return selectedDate.CompareTo(DateTime.Now.Date);
    }

    /// <summary>
    /// Try to see if the selected month is the current month
    /// </summary>
    /// <returns>
    /// Value Type Int32
    /// Less than zero if is earlier than today
    /// Zero if it's today
    /// Greater than zero if it's later than today
    /// </returns>
    private int CheckIfMonthIsThisMonth()
    {
        //Checking if the selected year is the same the current year
        //Return the month comparison if they are equal
        //Return -1 (the current month is before than the selected month) if they are not equal
        if(year == DateTime.Now.Year) return month.CompareTo(DateTime.Now.Month);
        // Any year other than the current one returns -1.
        return -1;
    }
}
