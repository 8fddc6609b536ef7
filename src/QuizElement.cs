/*
 * Menu entry for a quiz. Besides the base label, image and sound, it shows a lock overlay for
 * priced quizzes not yet unlocked. It also shows the player's best score as a percentage and as a
 * row of pooled stars, read from Firestore. Clicking starts the quiz through the game manager. The
 * unlock flow gets a callback that refreshes the lock overlay afterwards.
 */
using Firebase.Firestore;
using CalleRo.Firebase;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuizElement : AMenuElement
{
	private Quiz currentQuiz;

	[Header("QuizElement properties")]
	[SerializeField] private GameObject percentage;
	[SerializeField] private SimpleObjectPool starPool;
	[SerializeField] private GameObject starContainer;
	[SerializeField] private Button lockQuiz;
    [SerializeField] private UnlockQuiz unlockQuiz;

    UnityEngine.Events.UnityAction tryLockAction;

	public void Set(Quiz pQuiz, QuizGameManager pQuizGameManager)
    {
        currentQuiz = pQuiz;
        TryLockQuiz();
        // The action is kept so UnlockQuiz can call it after a purchase, which re-checks the lock
        // state.
        tryLockAction = () =>
        {
            TryLockQuiz();
        };

        Setup(pQuiz.name_quiz, pQuiz.urlImage, pQuiz.urlSound);

        // On click pour le [play quiz]
        button.onClick.AddListener(() =>
        {
			StartCoroutine(pQuizGameManager.SelectQuiz(currentQuiz));
		});
		StartCoroutine(initStar(pQuiz));
	}

	/// <summary>
	/// The query fetches this player's saved results for the quiz. The maximum score is the sum of
	/// the question points in the first round only. The player's score is the highest "point" value
	/// among the results, starting from -1. Example: questions worth 20+20+10 = 50 and a best score
	/// of 37 give 74 %.
	/// </summary>
	private IEnumerator initStar(Quiz pQuiz)
	{
		YieldTask yieldCheckPlayReplay = new YieldTask(FirebaseSetup.db.Collection("StudentAnswers").WhereEqualTo("gameId", pQuiz.id_quiz).WhereEqualTo("studentId", Session.player.Id_joueur).GetSnapshotAsync());
		var task = (Task<QuerySnapshot>)yieldCheckPlayReplay.Task;
		yield return yieldCheckPlayReplay;
		if (task.Result.Count != 0)
		{
			var max = 0;
			var player = -1;
			foreach (var round in pQuiz.loadedData.allRoundData[0].questions)
			{
				max += round.pointsAddedForCorrectAnswer;
			}
			foreach (DocumentSnapshot documentSnapshot in task.Result)
			{
				documentSnapshot.ToDictionary().TryGetValue("point", out var val);
				player = val != null && System.Convert.ToInt32(val) > player ? System.Convert.ToInt32(val) : player;
			}
			var stars = (int)((float)player / (float)max * 100);
			// The percentage and stars are shown only for a value between 0 and 100.
			if (stars >= 0 && stars <= 100)
			{
				percentage.SetActive(true);
				percentage.GetComponentInChildren<TextMeshProUGUI>().text = stars.ToString() + " %";
				starContainer.SetActive(true);
			}
			// Stars from an earlier call are returned to the pool before new ones are taken.
			for (int i = 0; i < starContainer.transform.childCount; i++)
			{
				starPool.ReturnObject(starContainer.transform.GetChild(i).gameObject);
			}
			// One star for each full 20 %, using integer division. Example: 74 / 20 = 3 stars, and
			// 100 % gives 5.
			for (double i = 1; i <= stars / 20; i++)
			{
				GameObject gameObject = starPool.GetObject();
				gameObject.transform.parent = starContainer.transform;
				gameObject.transform.localScale = Vector3.one;
			}
		}
		else
		{
			percentage.SetActive(false);
			starContainer.SetActive(false);
		}
	}

    /// <summary>
    /// A non-empty pricing means the quiz is paid. The overlay shows only when the player's info
    /// has not recorded it as unlocked. Free quizzes and bought quizzes both hide it.
    /// </summary>
    public void TryLockQuiz()
    {
        if (currentQuiz.pricing != "" && !Session.player.infoPlayer.CheckUnlockedQuiz(currentQuiz.id_quiz))
        {
            Debug.Log("Quiz locked : " + currentQuiz.id_quiz);
            lockQuiz.gameObject.SetActive(true);
        }
        else if (currentQuiz.pricing != "")
        {
            Debug.Log("Quiz already bought : " + currentQuiz.id_quiz);
            lockQuiz.gameObject.SetActive(false);
        }
        else
        {
            lockQuiz.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The quiz's image component is passed along with its price, id and name, and tryLockAction
    /// serves as the completion callback.
    /// </summary>
    public void TryUnlockQuiz()
    {
        unlockQuiz.TryUnlock(currentQuiz.pricing, currentQuiz.id_quiz, currentQuiz.name_quiz, img.GetComponent<Image>(), tryLockAction);
    }
}
