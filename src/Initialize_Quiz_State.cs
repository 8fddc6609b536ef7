/*
 * Shows the round intro before the questions start. Entry sets the title, description, sound bar
 * and PDF viewer from the current round and quiz. It then rebuilds pooled tab buttons for each
 * non-empty image and video URL and clicks the first one. The start button sets quizStarted and
 * registers a parental-gate condition. UpdateState then returns nextState, and ExitState starts
 * the round on QuizController.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Initialize_Quiz_State : State {
    [SerializeField] private State nextState;
	/// <summary>
	/// Set by StartQuiz, read by UpdateState and cleared in ExitState.
	/// </summary>
	bool quizStarted;

	[Header("Media")]
	[SerializeField][Space(10)] private GameObject mediaContainer;
	[SerializeField] private ImageDownloader imageDownloader;
	[SerializeField] private VideoHandler videoHandler;
	[SerializeField] private SoundBar soundBar;
	[SerializeField] private SoundDownloader soundDownloader;
	[SerializeField] private Image left_arrow;
	[SerializeField] private Image right_arrow;
	[SerializeField] private PdfViewer pdfviewer;

	[Header ("UI")]
	[SerializeField] private GameObject panel;
	[SerializeField] private Button startButton;
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private GameObject descriptionContainer;
	[SerializeField] private TextMeshProUGUI descriptionText;

	[SerializeField] private SimpleObjectPool mediaButtonPool;
	[SerializeField] private GameObject mediaButtonGroup;
	[SerializeField] private Color baseMediaButtonColor;
	[SerializeField] private Color selectedMediaButtonColor;

	private List<GameObject> mediaButtons;

	private QuizController quizController;

	private void Start()
	{
		quizController = ServiceLocator.GetService<QuizController>();

		mediaButtons = new List<GameObject>();

		startButton.onClick.AddListener(StartQuiz);
    }

	public override void EnterState() {
		Debug.Log ("intro");

		titleText.text = quizController.CurrentRoundData.name;
		RTLChecker.CheckIfRTL(titleText);

		// Tabs from the previous entry go back to the pool before new ones are taken.
		foreach (var button in mediaButtons) {
			mediaButtonPool.ReturnObject (button);
		}
		mediaButtons.Clear ();
		// A round with zero questions gets no start button, so StartQuiz can't be clicked from it.
		startButton.gameObject.SetActive (quizController.CurrentRoundData.questions.Length != 0);

		//display description
		if (!string.IsNullOrEmpty(quizController.CurrentQuiz.description))
		{
			descriptionText.text = quizController.CurrentQuiz.description;
			RTLChecker.CheckIfRTL(descriptionText);
			descriptionContainer.SetActive (true);
		}
		else
		{
			descriptionContainer.SetActive (false);
		}

		//display sound
		if (!string.IsNullOrEmpty(quizController.CurrentRoundData.urlSound))
		{
			// A sound or PDF re-shows the description container even when the description text is
			// empty.
			descriptionContainer.SetActive (true);
			soundDownloader.SetAudio(quizController.CurrentRoundData.urlSound);
			soundBar.InitSoundBar ();
			soundBar.gameObject.SetActive (true);
		}
		else
		{
			soundBar.gameObject.SetActive (false);
		}

		//display pdf
		if (!string.IsNullOrEmpty(quizController.CurrentRoundData.urlpdf))
		{
			descriptionContainer.SetActive (true);
			pdfviewer.LinkNewWebView(quizController.CurrentRoundData.urlpdf);
			pdfviewer.gameObject.SetActive (true);
		}
		else
		{
			pdfviewer.gameObject.SetActive (false);
		}

		//hide media container if no media
		if(quizController.CurrentRoundData.images.Length == 0 && quizController.CurrentRoundData.videos.Length == 0)
		{
			imageDownloader.gameObject.SetActive(false);
			videoHandler.gameObject.SetActive(false);
			mediaContainer.SetActive(false);
		}

		//display images inside description container
		foreach(var url in quizController.CurrentRoundData.images)
		{
			// Empty URLs get no tab. Each handler captures its own url, because a foreach variable
			// is fresh on each iteration.
			if (!string.IsNullOrEmpty(url))
			{
				GameObject mediaButton = mediaButtonPool.GetObject ();
				mediaButton.transform.SetParent (mediaButtonGroup.transform);
				mediaButton.transform.localScale = Vector3.one;

				Button mediaButtonButton = mediaButton.GetComponent<Button> ();
				mediaButtonButton.onClick.RemoveAllListeners ();
				// The image tab shows the image viewer and the container, hides the video player
				// and loads this url.
				mediaButtonButton.onClick.AddListener (delegate {
					if(!imageDownloader.gameObject.activeSelf)
					{
						imageDownloader.gameObject.SetActive(true);
					}
					if(!mediaContainer.gameObject.activeSelf)
					{
						mediaContainer.gameObject.SetActive(true);
					}
					if(videoHandler.gameObject.activeSelf)
					{
						videoHandler.gameObject.SetActive(false);
					}
					imageDownloader.SetImage(url);
					MediaButtonBaseClick(mediaButton);
				});
				mediaButtons.Add(mediaButton);
			}
		}

		//display video inside description container
		foreach(var url in quizController.CurrentRoundData.videos)
		{
			if (!string.IsNullOrEmpty(url))
			{
				GameObject mediaButton = mediaButtonPool.GetObject ();
				mediaButton.transform.SetParent (mediaButtonGroup.transform);
				mediaButton.transform.localScale = Vector3.one;

				Button mediaButtonButton = mediaButton.GetComponent<Button> ();
				mediaButtonButton.onClick.RemoveAllListeners ();
				mediaButtonButton.onClick.AddListener (delegate {
					if(imageDownloader.gameObject.activeSelf)
					{
						imageDownloader.gameObject.SetActive(false);
					}
					if(!mediaContainer.gameObject.activeSelf)
					{
						mediaContainer.gameObject.SetActive(true);
					}
					if(!videoHandler.gameObject.activeSelf)
					{
						videoHandler.gameObject.SetActive(true);
					}
					videoHandler.SetURL(url);
					MediaButtonBaseClick(mediaButton);
				});
				mediaButtons.Add(mediaButton);
			}
		}

		panel.SetActive(true);
		Debug.Log ("intro2");

		//trigger first button
		if (mediaButtons.Count != 0) {
			mediaButtons [0].GetComponent<Button> ().Click();
		}
	}

	/// <summary>
	/// Highlights the clicked tab after resetting the rest. Each arrow shows only when there is a
	/// tab on that side. For example, the last of 3 tabs shows only the left arrow.
	/// </summary>
	private void MediaButtonBaseClick(GameObject mediaButton)
	{
		//cleanup backgrounds
		foreach (var button in mediaButtons) {
			button.GetComponent<Image> ().color = baseMediaButtonColor;
		}
		mediaButton.GetComponent<Image> ().color = selectedMediaButtonColor;

		int index = mediaButtons.IndexOf (mediaButton);
		left_arrow.gameObject.SetActive (index > 0);
		right_arrow.gameObject.SetActive (index + 1 < mediaButtons.Count);
	}

	/// <summary>
	/// StartRound runs on every exit, whatever state the machine moves to next.
	/// </summary>
	public override void ExitState() {
		quizStarted = false;
		panel.SetActive(false);
		quizController.StartRound();
	}

    public override State UpdateState() {
		if (quizStarted) {
            return nextState;
        } else {
            return null;
        }
	}
	
	/// <summary>
	/// The transition itself waits for the next UpdateState. This method also registers the
	/// quiz-end gate condition and turns off the gate's autoInterrupt.
	/// </summary>
	private void StartQuiz() {
		quizStarted = true;
        ParentalGate parentalGate = ServiceLocator.GetService<ParentalGate>();
        parentalGate.AddConditionButton ("session_allow_quiz_end");
        parentalGate.autoInterrupt = false;
	}

}
