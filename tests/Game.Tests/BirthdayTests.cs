/*
 * Checks the birthday screen that ChildrenMenu shows when a child is selected. Each test gets a
 * fresh scene and its own server, with HebcalServer.Host mapped to that server's address. The
 * accounts' onPlayerSelected event is hooked to Birthday.CheckBirthday and the menu is started.
 * Tests then add children with chosen birthdays, log in, select one and poll EngineHost.RunUntil
 * for the panel, the Hebrew date and the tips.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Servers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class BirthdayTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts its own server and Dispose
    /// stops it.
    /// </summary>
    private readonly HebcalServer hebcal = HebcalServer.Start();
    private readonly ChildrenMenu menu;

    public BirthdayTests()
    {
        Scene.Reset();
        GameHostMap.Add(HebcalServer.Host, hebcal.Address);
        menu = new ChildrenMenu();
        // Added before menu.Start, so every selection a test makes runs CheckBirthday.
        Scene.Get<UnityEvent>(menu.Accounts, "onPlayerSelected").AddListener(menu.Birthday.CheckBirthday);
        menu.Start();
    }

    public void Dispose()
    {
        GameHostMap.Remove(HebcalServer.Host);
        hebcal.Dispose();
    }

    [Fact]
    public void J11_OnTheBirthdayTheScreenShowsNameHebrewDateAndTipsAndTheScreenshotIsSaved()
    {
        // Born exactly eight years before today, so today is the birthday; the tips checked below
        // are the ones for this age.
        ChildrenMenu.AddChild("Noa", Picked(DateTime.UtcNow.AddYears(-8)));
        menu.Login(1);
        menu.Select(0);

        var date = Scene.Get<TextMeshProUGUI>(menu.Birthday, "date");
        var hebrew = new HebrewCalendar();
        // The label must start with today's Hebrew day of the month and a space, and end with a
        // space and today's Hebrew year, within 5 seconds; the part between is not checked.
        Assert.True(EngineHost.RunUntil(() => date.text.EndsWith(" " + hebrew.GetYear(DateTime.Now)), 5f));
        Assert.StartsWith(hebrew.GetDayOfMonth(DateTime.Now) + " ", date.text);
        Assert.True(menu.BirthdayPanel.gameObject.activeSelf);
        Assert.Equal(("Noa", "Noa"), (Scene.Get<Text>(menu.Birthday, "firstname").text, Scene.Get<TextMeshProUGUI>(menu.Birthday, "firstname2").text));
        Transform tips = Scene.Get<GameObject>(menu.Birthday, "practiceLayout").transform;
        // Tips are compared in order with the localised texts tips_school_1 to tips_school_3, one
        // TextMeshPro child per tip.
        Assert.Equal(new[] { 1, 2, 3 }.Select(i => menu.Lm.GetText("tips_school_" + i)),
            Enumerable.Range(0, tips.childCount).Select(i => tips.GetChild(i).GetComponent<TextMeshProUGUI>().text));

        Scene.Get<Button>(menu.Birthday, "screenButton").onClick.Invoke();
        string file = Path.Combine(Application.persistentDataPath, "screenshot.png");
        Assert.True(EngineHost.RunUntil(() => File.Exists(file), 1f));
        // LoadImage resizes the 1 by 1 texture to the PNG's size, so the saved screenshot must
        // match the screen.
        var shot = new Texture2D(1, 1);
        Assert.True(shot.LoadImage(File.ReadAllBytes(file)));
        Assert.Equal((Screen.width, Screen.height), (shot.width, shot.height));
    }

    [Fact]
    public void AnEveningBirthIsGreetedTheNextDayAndADayBirthOnlyOnItsDay()
    {
        // Both children were born yesterday four years ago, one at 18:00 and one at midnight; only
        // the evening birth is expected to count as today, with two tips for this age.
        DateTime yesterday = Picked(DateTime.UtcNow.AddDays(-1).AddYears(-4));
        ChildrenMenu.AddChild("Noa", yesterday.AddHours(18));
        ChildrenMenu.AddChild("Eli", yesterday);
        menu.Login(2);

        menu.Select("Eli");
        Assert.False(EngineHost.RunUntil(() => menu.BirthdayPanel.gameObject.activeSelf, 1f));
        menu.SelectOther("Noa");
        Assert.True(EngineHost.RunUntil(() => menu.BirthdayPanel.gameObject.activeSelf, 1f));
        Assert.Equal(2, Scene.Get<GameObject>(menu.Birthday, "practiceLayout").transform.childCount);
    }

    [Fact]
    public void AnAgeNoSectionCoversOpensTheScreenWithoutTipsAndOneStarServesEveryTip()
    {
        Scene.Set(menu.Birthday, "stars", Scene.Get<Sprite[]>(menu.Birthday, "stars").Take(1).ToArray());
        // Thirty years is an age no tip section covers, yet the panel is still expected to open,
        // with no tips.
        ChildrenMenu.AddChild("Ada", Picked(DateTime.UtcNow.AddYears(-30)));
        ChildrenMenu.AddChild("Eli", Picked(DateTime.UtcNow.AddYears(-4)));
        menu.Login(2);

        menu.Select("Ada");
        Assert.True(EngineHost.RunUntil(() => menu.BirthdayPanel.gameObject.activeSelf, 1f));
        Transform tips = Scene.Get<GameObject>(menu.Birthday, "practiceLayout").transform;
        Assert.Equal(0, tips.childCount);
        // Run on a task with a 5 second limit, so a hang in SelectOther fails the test instead of
        // blocking it; the one star left must serve both tips.
        Assert.True(Task.Run(() => menu.SelectOther("Eli")).Wait(TimeSpan.FromSeconds(5)));
        Assert.Equal(2, tips.childCount);
    }

    /// <summary>The day as the date picker gives it (a local date; CheckBirthday compares with UTC's day).</summary>
    private static DateTime Picked(DateTime utc) => new DateTime(utc.Year, utc.Month, utc.Day);
}
