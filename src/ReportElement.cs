/*
 * Report row showing the player's best score as a percentage for one quiz, or the average over a
 * course's quizzes. Scores come from the same Firestore query and first-round maximum used by the
 * quiz menu. Totals are kept in the shared percentage_sum and nb_quiz fields, so each quiz is
 * computed in turn.
 */
using Firebase.Firestore;
using CalleRo.Firebase;
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

public class ReportElement : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI quizName;
	[SerializeField] private TextMeshProUGUI percentage;

	/// <summary>
	/// These running totals are reset by initPercentage and filled by calcPercentage.
	/// </summary>
	private float percentage_sum;
	private int nb_quiz;

	public void Set(Quiz pQuiz)
	{
		quizName.text = pQuiz.name_quiz;
		StartCoroutine(initPercentage(pQuiz));
	}
	public void Set(Course pCours)
	{
		quizName.text = pCours.name_cours;
		StartCoroutine(initPercentage(pCours));
	}

	/// <summary>
	/// A quiz adds to the totals only when its percentage is between 0 and 100. A quiz with no
	/// saved results adds nothing.
	/// </summary>
	private IEnumerator calcPercentage(Quiz pQuiz)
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
			float quizPercentage = ((float)player / max) * 100;
			if (quizPercentage >= 0 && quizPercentage <= 100) { percentage_sum += quizPercentage; nb_quiz++; }
		}
	}

	private IEnumerator initPercentage(Quiz pQuiz)
	{
		this.nb_quiz = 0;
		this.percentage_sum = 0;
		// The coroutine is awaited so the totals are complete before the text is written.
		yield return StartCoroutine(calcPercentage(pQuiz));
		// One quiz contributes at most once, so the text shows only when it had a valid result.
		// The value is truncated, for example 74.6 becomes "74 %".
		if (nb_quiz == 1)
		{
			gameObject.SetActive(true);
			percentage.text = ((int)percentage_sum).ToString() + " %";
		}
		else percentage.text = "";
	}

	private IEnumerator initPercentage(Course pCours)
	{
		this.nb_quiz = 0;
		this.percentage_sum = 0;
		// Quizzes are processed one after another because they all add to the same fields.
		foreach (Quiz quiz in pCours.quizs)
		{
			yield return StartCoroutine(calcPercentage(quiz));
		}
		if (nb_quiz > 0)
		{
			gameObject.SetActive(true);
			// The average covers only quizzes that had valid results. Example: 80 and 60 give "70
			// %", and a third quiz never played does not lower it.
			percentage.text = ((int)(percentage_sum / nb_quiz)).ToString() + " %";
		}
		else percentage.text = "";
	}
}
