/*
 * Shows the explanation after a question is answered. On entry it scores the current answer, plays
 * good or bad feedback, and builds one pooled tab button for each non-empty feedback text, image
 * and video. It then clicks one or two of those tabs automatically. Every tab click goes through
 * MediaButtonBaseClick, which highlights the selected tab and toggles the arrows. The next button
 * must pass the parental gate. It then picks the leave state from the remaining questions, and
 * UpdateState hands that state to the state machine on a later frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class Explanation_State : State {
	/// <summary>
	/// Index 0 is used while questions remain and index 1 when none remain, so Next needs at least
	/// two entries.
	/// </summary>
	[SerializeField] private State[] possibleLeaveStates;
	private State m_leaveState;

	[Header("Audio")]
	[SerializeField] private AudioSource goodSound;
	[SerializeField] private AudioSource badSound;

	[Header ("UI")]
	[SerializeField] private GameObject panel;
	[SerializeField] private GameObject goodAnswerBackground;
	[SerializeField] private GameObject badAnswerBackground;
	[SerializeField] private GameObject winnedPoint;
	[SerializeField] private Button nextButton;
	[SerializeField] private TextMeshProUGUI feedbackDisplayText;
	[SerializeField][Space(15)] private GameObject mediaContainer;
	[SerializeField] private ImageDownloader imageDownloader;
	[SerializeField] private SoundDownloader soundDownloader;
	[SerializeField] private VideoHandler videoHandler;

	[SerializeField] private SimpleObjectPool mediaButtonPool;
	[SerializeField] private GameObject mediaButtonGroup;
	[SerializeField] private Color baseMediaButtonColor;
	[SerializeField] private Color selectedMediaButtonColor;
	[SerializeField] private Image left_arrow;
	[SerializeField] private Image right_arrow;
	[SerializeField][Space(5)] private CharacterController characterController;

	/// <summary>
	/// Set by Next once the gate passes. UpdateState returns m_leaveState while it is true, and
	/// ExitState clears it.
	/// </summary>
	private bool next;
	private QuizController quizController;
	/// <summary>
	/// Tab buttons currently borrowed from mediaButtonPool, in display order: text, then image,
	/// then video.
	/// </summary>
	List<GameObject> mediaButtons;

	private void Start() {
		quizController = ServiceLocator.GetService<QuizController>();
		mediaButtons = new List<GameObject>();

		nextButton.onClick.AddListener (Next);
		goodAnswerBackground.SetActive (false);
		badAnswerBackground.SetActive (false);

	}

	public override void EnterState() {
		mediaContainer.SetActive (false);
		panel.SetActive(true);
		quizController.CurrentQuestionHandler.DisplayExplanation();
		// Max points grows on every entry whatever the answer, so the end-screen percentage counts
		// each explained question.
		quizController.IncreaseMaxPoints ();

		//switch on answer
		switch (quizController.CurrentQuestionHandler.CurrentAnswerIsCorrect) {
		case "True":
			quizController.result++;
			goodAnswerBackground.SetActive(true);
			goodSound.Play();
			characterController.SetState ("happy");
			quizController.IncreasePoints();
			//display point
			winnedPoint.SetActive (true);
			// The shown value is the question's base points times the multiplicator. For example,
			// 10 points with a multiplicator of 2 displays "20 pts".
			winnedPoint.GetComponentInChildren<TextMeshProUGUI> ().text = (quizController.CurrentQuestionData.pointsAddedForCorrectAnswer * quizController.multiplicator).ToString () + " pts";
			break;
		case "False":
			//hide point that won't be displayed
			winnedPoint.SetActive (false);
			badAnswerBackground.SetActive(true);
			badSound.Play();
			characterController.SetState ("sad");
			break;
		// A pending result gets the happy feedback but adds no result or points.
		case "Wait":
			//display the feedback if the result is to be waited
			goodAnswerBackground.SetActive (true);
			goodSound.Play ();
			characterController.SetState ("happy");

			//hide point that won't be displayed
			winnedPoint.SetActive (false);
			break;
		}

		//si le feedback contient un son
		if (!string.IsNullOrEmpty(quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackAudio)) {
			//display the feedback audio
			soundDownloader.SetAudio(quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackAudio);
			soundDownloader.gameObject.SetActive(true);
		} else {
			soundDownloader.gameObject.SetActive(false);
		}

		//cleanup media buttons 
		foreach (var button in mediaButtons) {
			mediaButtonPool.ReturnObject(button);
		}
		mediaButtons.Clear ();

		//si le feedback contient un text
		if (quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackText != null && quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackText != "") {
			//generate button for feedback text
			GameObject textButton = mediaButtonPool.GetObject ();
			textButton.transform.SetParent (mediaButtonGroup.transform);
			textButton.transform.localScale = Vector3.one;

			Button textButtonButton = textButton.GetComponent<Button> ();
			// Pooled buttons may still carry handlers from an earlier use, so they are stripped
			// before the new one is bound.
			textButtonButton.onClick.RemoveAllListeners ();
			// The text tab hides the image/video container and makes sure the feedback text's
			// parent panel is visible.
			textButtonButton.onClick.AddListener (delegate {
				//activate text media
				if(mediaContainer.gameObject.activeSelf)
				{
					mediaContainer.gameObject.SetActive(false);
				}
				if(!feedbackDisplayText.transform.parent.gameObject.activeSelf)
				{
					feedbackDisplayText.transform.parent.gameObject.SetActive(true);
				}
				feedbackDisplayText.text = quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackText;
				MediaButtonBaseClick(textButton);
			});
			mediaButtons.Add(textButton);
		}

		//si le feedback contient une image

		if (quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackImage != null && quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackImage != "") {
			//display the feedback image
			GameObject imageButton = mediaButtonPool.GetObject ();
			imageButton.transform.SetParent (mediaButtonGroup.transform);
			imageButton.transform.localScale = Vector3.one;

			Button imageButtonButton = imageButton.GetComponent<Button> ();
			imageButtonButton.onClick.RemoveAllListeners ();
			// The image tab shows the container and the image viewer and hides the video player
			// before loading the image URL.
			imageButtonButton.onClick.AddListener (delegate {
				//activate image media
				if(!mediaContainer.gameObject.activeSelf)
				{
					mediaContainer.gameObject.SetActive(true);
				}
				if(!imageDownloader.gameObject.activeSelf)
				{
					imageDownloader.gameObject.SetActive(true);
				}
				if(videoHandler.gameObject.activeSelf)
				{
					videoHandler.gameObject.SetActive(false);
				}
				imageDownloader.SetImage(quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackImage);
				MediaButtonBaseClick(imageButton);
			});
			mediaButtons.Add(imageButton);

		}

		//si le feedback contient une video
		if (quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackVideo != null && quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackVideo != "") {
			//display the feedback video
			GameObject imageButton = mediaButtonPool.GetObject ();
			imageButton.transform.SetParent (mediaButtonGroup.transform);
			imageButton.transform.localScale = Vector3.one;

			Button imageButtonButton = imageButton.GetComponent<Button> ();
			imageButtonButton.onClick.RemoveAllListeners ();
			// The video tab mirrors the image tab: it hides the image viewer, shows the video
			// player and sets the URL.
			imageButtonButton.onClick.AddListener (delegate {
				if(!mediaContainer.gameObject.activeSelf)
				{
					mediaContainer.gameObject.SetActive(true);
				}
				if(imageDownloader.gameObject.activeSelf)
				{
					imageDownloader.gameObject.SetActive(false);
				}
				if(!videoHandler.gameObject.activeSelf)
				{
					videoHandler.gameObject.SetActive(true);
				}
				videoHandler.SetURL(quizController.CurrentQuestionHandler.CurrentFeedbackData.feedbackVideo);
				MediaButtonBaseClick(imageButton);
			});
			mediaButtons.Add(imageButton);
		}

		//trigger first button
		if (mediaButtons.Count == 1) {
			mediaButtons [0].GetComponent<Button> ().Click ();
			AdaptFeedbackTextWhenAlone (0f, 200f);
		} else if (mediaButtons.Count >= 2) {
			mediaButtons [0].GetComponent<Button> ().Click ();
			AdaptFeedbackTextWhenAlone (120f, 60f);
			mediaButtons [1].GetComponent<Button> ().Click ();
		}

		//adapt languages
		RTLChecker.CheckIfRTL(feedbackDisplayText);
		quizController.IncreaseAnswerPoints();
	}

	/// <summary>
	/// Resets every tab to the base color and highlights the clicked one. The left arrow shows only
	/// when the tab isn't first, and the right arrow only when it isn't last. For example, index 1
	/// of 3 shows both arrows.
	/// </summary>
	private void MediaButtonBaseClick(GameObject mediaButton)
	{
		//cleanup backgrounds
		foreach (var button in mediaButtons) {
			button.GetComponent<Image> ().color = baseMediaButtonColor;
		}
		mediaButton.GetComponent<Image>().color = selectedMediaButtonColor;

		int index = mediaButtons.IndexOf (mediaButton);
		left_arrow.gameObject.SetActive (index > 0);
		right_arrow.gameObject.SetActive (index + 1 < mediaButtons.Count);
	}

    /// <summary>
    /// Clearing next stops a later entry from leaving at once. Tabs stay out of the pool until the
    /// next EnterState returns them.
    /// </summary>
    public override void ExitState()
    {
		next = false;
		panel.SetActive(false);
		goodAnswerBackground.SetActive (false);
		badAnswerBackground.SetActive (false);
		feedbackDisplayText.transform.parent.gameObject.SetActive (false);
	}

	public override State UpdateState() {
		if (next) {
			return m_leaveState;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Nothing happens unless pg.Check() returns true. The leave state is fixed at click time from
	/// RemainingQuestions.
	/// </summary>
	private void Next ()
    {
		ParentalGate pg = ServiceLocator.GetService<ParentalGate>();
		if (pg.Check())
		{
			if (quizController.RemainingQuestions > 0)
			{
				m_leaveState = possibleLeaveStates[0];
				Debug.Log("continue: " + possibleLeaveStates[0].name);
			}
			else
			{
				m_leaveState = possibleLeaveStates[1];
			}
			next = true;
		}
	}

	/// <summary>
	/// Moves the text's parent to y = position, reusing x and z from the text's own local position.
	/// It then sets the parent's vertical size to height with the current anchors.
	/// </summary>
	private void AdaptFeedbackTextWhenAlone(float position, float height){
		// fix position because it was bugged
		Vector3 feedbackGroupPosition = feedbackDisplayText.transform.localPosition;
		feedbackGroupPosition.y = position;
		feedbackDisplayText.transform.parent.localPosition = feedbackGroupPosition;

		// fix height because it is not automatic
		feedbackDisplayText.transform.parent.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, height);
	}
}
