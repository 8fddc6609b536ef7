/*
 * Drives the parental gate of the children menu through its UI: a password check that hides the
 * lock panel, per-child play-time limits shown as a countdown and set from sliders, and the
 * time-out panel. Each test builds a fresh ChildrenMenu and logs in. It then clicks buttons and
 * sets fields found by name with Scene.Get. Game time advances through EngineHost.RunUntil, and
 * the tests read the timer text and the stored child documents.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class ParentalGateTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so Scene.Reset runs before every one of them.
    /// </summary>
    public ParentalGateTests()
    {
        Scene.Reset();
    }

    [Fact]
    public void J8_ParentsPasswordOpensTheGateAndAWrongOneShowsTheError()
    {
        var menu = new ChildrenMenu().Start();
        menu.Login(0);
        bool opened = false;
        Scene.Get<UnityEvent>(menu.Checker, "OnPasswordValid").AddListener(() => opened = true);
        var password = Scene.Get<TMP_InputField>(menu.Checker, "passwordInputField");
        var unlock = Scene.Get<Button>(menu.Checker, "unlockButton");
        var error = Scene.Get<GameObject>(menu.Checker, "textErr");

        // A wrong password must show textErr and leave OnPasswordValid unraised.
        password.text = "Secret-1";
        unlock.onClick.Invoke();
        Assert.True(error.activeSelf);
        Assert.False(opened);

        password.text = ChildrenMenu.Password;
        unlock.onClick.Invoke();
        Assert.True(opened);
        Assert.False(error.activeSelf);
        // The lock panel is only checked as hidden within a second, not at once.
        Assert.True(EngineHost.RunUntil(() => !menu.LockPanel.gameObject.activeSelf, 1f));

        // Locking again shows the panel and empties the password field.
        menu.Checker.Lock();
        Assert.True(menu.LockPanel.gameObject.activeSelf);
        Assert.Equal("", password.text);
    }

    [Fact]
    public void J9_LimitsSetAfterASwitchCountDownInGameTimeThenTimeOutLockAndAreExtended()
    {
        var menu = new ChildrenMenu().Start();
        // Tal has no timer fields, so the timer reads OFF; Noam starts with 900 of 900 seconds,
        // shown as 15:00.
        string tal = ChildrenMenu.AddChild("Tal", new DateTime(2015, 8, 20));
        string noam = ChildrenMenu.AddChild("Noam", new DateTime(2016, 4, 2), ChildrenMenu.TimerFields(DateTime.Now, 900, 900));
        menu.Login(2);
        menu.Select("Tal");
        var timerText = Scene.Get<TextMeshProUGUI>(menu.Timer, "timerText");
        Assert.Equal("OFF", timerText.text);
        // Two seconds pass while Tal is selected; Noam still showing 15:00 afterwards means his
        // time did not run while he was not selected.
        EngineHost.RunUntil(() => false, 2f);
        menu.SelectOther("Noam");
        Assert.Equal("15:00", timerText.text);

        Scene.Get<Button>(menu.TimerSettings, "timeButton").onClick.Invoke();
        var rows = Scene.Get<Transform>(menu.TimerSettings, "pgChildObjectContainer");
        Slider Row(string name) => Scene.Get<Slider>(ChildrenMenu.Row(rows, name).GetComponent<PGChildObject>(), "timeSlider");
        // Slider values are minutes: 1 becomes 60 seconds for Noam and 45 becomes 2700 for Tal, as
        // both stored fields of each document show below.
        Row("Noam").value = 1;
        Row("Tal").value = 45;
        Scene.Get<Button>(menu.TimerSettings, "setTimeButton").onClick.Invoke();
        // Setting times first asks for confirmation in warningPanel.
        Assert.True(Scene.Get<GameObject>(menu.TimerSettings, "warningPanel").activeSelf);
        Scene.Get<Button>(menu.TimerSettings, "confirmTimeButton").onClick.Invoke();

        Assert.True(EngineHost.RunUntil(() => timerText.text == "00:59", 2f));
        Assert.Equal((60.0, 60.0), ((double)ChildrenMenu.Doc(noam)["timerMaxValue"], (double)ChildrenMenu.Doc(noam)["remainingTime"]));
        Assert.Equal((2700.0, 2700.0), ((double)ChildrenMenu.Doc(tal)["timerMaxValue"], (double)ChildrenMenu.Doc(tal)["remainingTime"]));
        Assert.Equal(DateTime.Today, DateTime.Parse(ChildrenMenu.Doc(noam)["lastLoginDate"].ToString().Substring(11)).Date);
        var timeOut = Scene.Get<GameObject>(menu.Gate, "timeOutPanel");
        // With 00:59 showing, the time-out must stay hidden for 58 more seconds and appear within
        // the next 2, bringing back the lock panel.
        Assert.False(EngineHost.RunUntil(() => timeOut.activeSelf, 58f));
        Assert.True(EngineHost.RunUntil(() => timeOut.activeSelf, 2f));
        Assert.True(menu.LockPanel.gameObject.activeSelf);

        // Extending by 20 closes the time-out and restarts the count at 20:00, stored as 1200
        // seconds.
        Scene.Get<Slider>(menu.Gate, "timeExtendSlider").value = 20;
        Scene.Get<Button>(menu.Gate, "timeExtendButton").onClick.Invoke();
        Assert.False(timeOut.activeSelf);
        Assert.Equal("20:00", timerText.text);
        Assert.True(EngineHost.RunUntil(() => timerText.text == "19:59", 2f));
        Assert.Equal(1200.0, (double)ChildrenMenu.Doc(noam)["remainingTime"]);

        // Tal's 45 minutes are untouched by Noam's play.
        menu.SelectOther("Tal");
        Assert.Equal("45:00", timerText.text);
    }

    [Fact]
    public void RemainingTimeRefillsOnANewDayOnlyAndSwitchingChildKeepsTheTimePlayed()
    {
        var menu = new ChildrenMenu().Start();
        // Noa last logged in yesterday, so her 5 seconds left refill to the full 600 (10:00); Eli
        // logged in today and keeps his 5 (00:05).
        ChildrenMenu.AddChild("Noa", new DateTime(2016, 4, 2), ChildrenMenu.TimerFields(DateTime.Now.AddDays(-1), 600, 5));
        ChildrenMenu.AddChild("Eli", new DateTime(2018, 1, 9), ChildrenMenu.TimerFields(DateTime.Now, 600, 5));
        menu.Login(2);
        var timerText = Scene.Get<TextMeshProUGUI>(menu.Timer, "timerText");
        menu.Select("Noa");
        Assert.Equal("10:00", timerText.text);
        // The time played is kept across switching away and back.
        Assert.True(EngineHost.RunUntil(() => timerText.text == "09:57", 4f));
        menu.SelectOther("Noa");
        Assert.Equal("09:57", timerText.text);
        menu.SelectOther("Eli");
        Assert.Equal("00:05", timerText.text);
    }

    [Fact]
    public void WithoutAutoInterruptTimeOutWaitsForCheckAndAPausedTimerStands()
    {
        var menu = new ChildrenMenu().Start();
        ChildrenMenu.AddChild("Noa", new DateTime(2016, 4, 2), ChildrenMenu.TimerFields(DateTime.Now, 600, 3));
        // With autoInterrupt off, running out of time shows nothing until Check is called.
        menu.Gate.autoInterrupt = false;
        menu.Login(1);
        menu.Select(0);
        var timeOut = Scene.Get<GameObject>(menu.Gate, "timeOutPanel");
        var timerText = Scene.Get<TextMeshProUGUI>(menu.Timer, "timerText");

        // A paused timer stays at 00:03 over four seconds, and Check still reports time left.
        menu.Settings.TogglePause();
        EngineHost.RunUntil(() => false, 4f);
        Assert.Equal("00:03", timerText.text);
        Assert.True(menu.Gate.Check());

        // Once resumed, the 3 seconds run out within the 4, but only the Check call returns false
        // and shows the time-out and lock panels.
        menu.Settings.ResumeTimer();
        EngineHost.RunUntil(() => false, 4f);
        Assert.False(timeOut.activeSelf);
        Assert.False(menu.Gate.Check());
        Assert.True(timeOut.activeSelf);
        Assert.True(menu.LockPanel.gameObject.activeSelf);
    }
}
