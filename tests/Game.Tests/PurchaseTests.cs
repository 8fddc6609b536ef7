/*
 * Checks coin purchases made through Purchaser against the Unity IAP store for a player starting
 * with 100 coins. Every log message is collected, and tests wait on the messages the store flow
 * logs. A purchase is paid only after UnityPurchasing.PayNextPurchaseForTests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests
{
    private readonly List<string> log = new List<string>();
    private readonly Purchaser purchaser;

    public PurchaseTests()
    {
        Scene.Reset();
        // Messages are recorded so tests can wait for the store's answers.
        Application.logMessageReceived += (text, trace, type) => log.Add(text);
        Session.player = new Child { Firstname = "Lea", Money = 100 };
        GameObject root = Scene.Root("Menu");
        purchaser = Scene.Child<Purchaser>(root, "Purchaser");
        root.SetActive(true);
    }

    private void WaitForStore()
    {
        Assert.True(EngineHost.RunUntil(() => log.Contains("OnInitialized: PASS"), 1f));
    }

    [Fact]
    public void BuyingCoinsIsRefusedUnpaidAndATestPaymentAddsThem()
    {
        WaitForStore();

        purchaser.Buy500();
        // An unpaid purchase fails and adds no coins.
        Assert.True(EngineHost.RunUntil(() => log.Exists(l => l.StartsWith("OnPurchaseFailed")), 1f));
        Assert.Equal(100, Session.player.Money);

        UnityPurchasing.PayNextPurchaseForTests();
        purchaser.Buy500();
        Assert.True(EngineHost.RunUntil(() => Session.player.Money == 600, 1f));
    }

    [Fact]
    public void EachPackAddsItsAmountAndGiftsAddNone()
    {
        WaitForStore();
        var packs = new (System.Action buy, int coins)[]
        {
            (purchaser.Buy500, 500), (purchaser.Buy1K, 1000), (purchaser.Buy2K, 2000),
            (purchaser.Buy5K, 5000), (purchaser.Buy10K, 10000), (purchaser.Gift5, 0), (purchaser.Gift52, 0),
        };
        foreach (var pack in packs)
        {
            int before = Session.player.Money;
            // Counting the earlier ProcessPurchase messages lets each pack wait for its own
            // answer.
            int answers = log.Count(l => l.StartsWith("ProcessPurchase"));
            UnityPurchasing.PayNextPurchaseForTests();
            pack.buy();
            Assert.True(EngineHost.RunUntil(() => log.Count(l => l.StartsWith("ProcessPurchase")) > answers, 1f));
            Assert.Equal(before + pack.coins, Session.player.Money);
        }
    }

    [Fact]
    public void APurchaseBeforeTheStoreAnswersIsRefused()
    {
        UnityPurchasing.PayNextPurchaseForTests();
        purchaser.Buy1K();
        // Two frames are too few for the store to finish initialising, so the paid purchase is
        // still refused.
        EngineHost.Step();
        EngineHost.Step();

        Assert.Contains("BuyProductID FAIL. Not initialized.", log);
        Assert.Equal(100, Session.player.Money);
    }
}
