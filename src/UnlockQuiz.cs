/*
 * Shows a purchase dialog for a locked quiz. TryUnlock turns a price tier into a coin cost, fills
 * both the affordable and the too-expensive panels, then shows whichever matches the player's
 * balance. Unlock, called later, checks the balance again, deducts the cost, records the quiz as
 * unlocked, runs the stored callback and starts the player update coroutine. TryUnlock must run
 * first, since it stores the price, id and callback that Unlock reads.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class UnlockQuiz : MonoBehaviour
{
    [Header("Enough money")]
    [SerializeField]
    TextMeshProUGUI textRemainingMoney;

    [SerializeField]
    TextMeshProUGUI textCostMoney;
    
    [SerializeField]
    TextMeshProUGUI textNameQuiz;
    
    [SerializeField]
    Image imageQuiz;
    
    [SerializeField]
    GameObject unlockPanel;

    [Header("Not Enough Money")]
    [SerializeField]
    TextMeshProUGUI notRemainingMoney;

    [SerializeField]
    TextMeshProUGUI notCostMoney;

    [SerializeField]
    Image notImageQuiz;

    [SerializeField]
    GameObject notEnoughMoneyPanel;

    private int currentPrice;

    private string currentIdQuiz;
    private UnityAction currentTryUnlock;

    private void SetupUnlockPanel(int price, string name_quiz, Image img_quiz)
    {
        textRemainingMoney.SetText(Session.player.Money.ToString());
        notRemainingMoney.SetText(Session.player.Money.ToString());

        textCostMoney.SetText(price.ToString());
        notCostMoney.SetText(price.ToString());

        textNameQuiz.SetText(name_quiz);

        imageQuiz.sprite = img_quiz.sprite;
        notImageQuiz.sprite = img_quiz.sprite;

        notEnoughMoneyPanel.SetActive(false);
        unlockPanel.SetActive(true);
        gameObject.SetActive(true);
    }

    public void TryUnlock(string price, string id_quiz, string name_quiz, Image img_quiz, UnityAction tryLock)
    {
        currentIdQuiz = id_quiz;
        currentTryUnlock = tryLock;
        
        // An unrecognised tier leaves currentPrice at the previous call's value, or zero on the
        // first call.
        switch (price)
        {
            case "level1":
                currentPrice = 10;
                break;
            case "level2":
                currentPrice = 50;
                break;
            case "level3":
                currentPrice = 200;
                break;
            case "level4":
                currentPrice = 500;
                break;
            case "level5":
                currentPrice = 2500;
                break;
        }
        SetupUnlockPanel(currentPrice, name_quiz, img_quiz);
        // SetupUnlockPanel always shows the unlock panel; this swaps in the other panel when, for
        // example, a balance of 40 meets level2's 50.
        if (Session.player.Money < currentPrice)
        {
            unlockPanel.SetActive(false);
            notEnoughMoneyPanel.SetActive(true);
            gameObject.SetActive(true);
        }
    }

    public void Unlock()
    {
        if (Session.player.Money >= currentPrice)
        {
            Session.player.Money -= currentPrice;

            Session.player.infoPlayer.AddUnlockedQuiz(currentIdQuiz);
            currentTryUnlock();
            StartCoroutine(Session.player.UpdateChild());
        }
    }
}
