/*
 * Runs a picture-puzzle question. DisplayQuestion builds the piece-shape buttons and the
 * piece-count slider, then shows either the question's own media or the answer image.
 * DisplayPuzzle has the generator cut that image, and WaitForPuzzleController hooks the generated
 * PuzzleController into the game and camera controllers once it exists, then enables submitting.
 * DisplayFeedback grades by whether the puzzle is assembled and then destroys it. SubmitAnswer
 * writes the result to Firestore under the student's answer document. The puzzle controller,
 * background sprite and Question_State.next flag are shared across these steps, so DisplayPuzzle
 * must run before feedback, ShowReference or Hide/Show.
 */
using Firebase.Firestore;
using CalleRo.Firebase;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class QuestionPuzzleHandler : AQuestionHandler
{
    [Header("Puzzle Question Parameters")]
    [SerializeField] private Button showPuzzleButton;     
    [SerializeField] private GameObject ButtonTypePanel;
    [SerializeField] private PiecesTypeData[] piecesTypes;
    [SerializeField] private GameObject ButtonPrefab;
    [SerializeField] private Slider piecesNumber;
    [SerializeField] private GameObject piecesNumberCanvas;
    [SerializeField] private int[] piecesChoice;
    [SerializeField] private TMP_FontAsset font;

    [Header("Puzzle Controle")]
    [SerializeField] private CameraController cameraController;
    [SerializeField] private GameController gameController;
    [SerializeField] private PuzzleGenerator_Runtime puzzleGenerator;
    [SerializeField] private Question_State question_State;
    [SerializeField] private Feedback_State feedback;

    private QuestionPuzzleData currentQuestion;
    private PiecesTypeData currentPiecesType;
    private PuzzleController puzzleController;
    private int currentPieceNumber;
    private SpriteRenderer backgroundImage;
    private Sprite baseSprite;

    [Range(0,1)]
    [SerializeField] private float backgroundTransparency = 0.3f;

    protected override void Start()
    {
        base.Start();
        // Forces the submit button back to full size after base setup.
        submitButton.transform.localScale = Vector3.one;
    }

    public override void DisplayExplanation()
    {
        AnswerPanel.SetActive(false);
    }

    public override void DisplayFeedback()
    {
        // feedbacks[0] is the success message and feedbacks[1] the failure one; an unfilled entry
        // falls back to a built-in French message.
        if (puzzleController.IsAssembled())
        {
            CurrentAnswerIsCorrect = "True";
            CurrentFeedbackData = currentQuestion.feedbacks[0].isFilled ? currentQuestion.feedbacks[0] : new FeedbackData("Bravo ! Ton puzzle est magnifique");
        }
        else
        {
            CurrentAnswerIsCorrect = "False";
            CurrentFeedbackData = currentQuestion.feedbacks[1].isFilled ? currentQuestion.feedbacks[1] : new FeedbackData("Dommage ! Ton puzzle n'est pas fini");
        }

        // The puzzle is destroyed here, so any later call that reads puzzleController needs a new
        // puzzle first.
        DestroyPuzzle();
        feedback.next = true;
    }

    public void DestroyPuzzle()
    {
        gameController.ResetHimt();
        Destroy(puzzleController.gameObject);
        cameraController.enabled = false;
        gameController.enabled = false;
    }

    /// <summary>
    /// Hide and Show only toggle the three controllers and keep the puzzle object, unlike
    /// DestroyPuzzle.
    /// </summary>
    public void Hide()
    {
        puzzleController.enabled = false;
        cameraController.enabled = false;
        gameController.enabled = false;
    }

    public void Show()
    {
        puzzleController.enabled = true;
        cameraController.enabled = true;
        gameController.enabled = true;
    }

    public override void DisplayQuestion()
    {
        // Listeners are cleared first because this runs once per question on the same UI; without
        // this, each new question would stack another DisplayPuzzle handler and slider callback.
        showPuzzleButton.onClick.RemoveAllListeners();
        piecesNumber.onValueChanged.RemoveAllListeners();

        showPuzzleButton.onClick.AddListener(DisplayPuzzle);

        // Type buttons are built only while the panel is empty, so they are created once and
        // reused. Each lambda captures its own typeData, and while the selection still equals its
        // default, the first type becomes the selection.
        if(ButtonTypePanel.transform.childCount == 0)
        {
            foreach (PiecesTypeData typeData in piecesTypes)
            {
                GameObject typeButton = Instantiate(ButtonPrefab, ButtonTypePanel.transform);
                typeButton.transform.GetChild(1).GetComponent<Image>().sprite = typeData.imageDisplay;
                typeButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentPiecesType = typeData;
                    Debug.Log(typeData.name + " is selected");
                });
                if (currentPiecesType.Equals(default(PiecesTypeData)))
                {
                    currentPiecesType = typeData;
                }
            }
        }

        // The slider value is used as an index into piecesChoice, so its range runs from 0 to
        // Length - 1. For piecesChoice {4, 9, 16}, maxValue is 2.
        piecesNumber.maxValue = piecesChoice.Length - 1;
        currentPieceNumber = piecesChoice[(int)piecesNumber.minValue];

        int index = GetIndex(piecesChoice, currentQuestion.answer.pieces);
        // The slider starts on the question's stored piece count. If that count is not in
        // piecesChoice, GetIndex gives -1 and the slider falls back to index 0.
        piecesNumber.value = index >= 0 ? index : 0;

        // One centred text label per choice is created only the first time, under the canvas, to
        // label the slider positions.
        if(piecesNumberCanvas.transform.childCount == 0)
        {
            foreach (int pieces in piecesChoice)
            {
                GameObject numberInPuzzleButton = new GameObject(pieces.ToString());
                TextMeshProUGUI buttonNumberText = numberInPuzzleButton.AddComponent<TextMeshProUGUI>();
                buttonNumberText.text = pieces.ToString();
                buttonNumberText.fontSize = 15;
                buttonNumberText.font = font;
                buttonNumberText.alignment = TextAlignmentOptions.Center;
                numberInPuzzleButton.transform.SetParent(piecesNumberCanvas.transform);
                numberInPuzzleButton.transform.localScale = Vector3.one;
                numberInPuzzleButton.transform.localPosition = Vector3.zero;
            }
        }

        currentPieceNumber = piecesChoice[(int)piecesNumber.value];
        // The cast truncates the float slider value, so a value such as 1.7 selects
        // piecesChoice[1].
        piecesNumber.onValueChanged.AddListener((float value) =>
        {
            currentPieceNumber = piecesChoice[(int)value];
        });

        DisplayQuestion_Base(currentQuestion);

        Image image = questionDisplayText.transform.parent.GetComponent<Image>();
        // The original sprite is saved so Submit can restore it after the answer image replaces
        // it.
        baseSprite = image.sprite;

        // When the question has its own image, audio or video, that media stays and the method
        // ends here. Otherwise the answer image is loaded into the text panel and the question
        // text is hidden.
        if (currentQuestion.questionImgs.Length != 0 || currentQuestion.questionAudio != null || currentQuestion.questionVideos.Length != 0)
            return;

        image.sprite = null;
        StartCoroutine(LoadTextureFromWeb(currentQuestion.answer.answerImg));
        questionDisplayText.enabled = false;
    }

    private IEnumerator LoadTextureFromWeb(string uri)
    {
        using UnityWebRequest www = UnityWebRequestTexture.GetTexture(uri);
        yield return www.SendWebRequest();

        // On a connection, protocol or processing error, only logs are written and the panel keeps
        // the null sprite set before loading.
        if(www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError || www.result == UnityWebRequest.Result.DataProcessingError)
        {
            Debug.LogWarning("Probably this is wrong external source: " + uri);
            Debug.Log("DON'T FORGET: the path should starts from 'http://'(for online image) or from 'file://'(for local)");
            Debug.Log(www.error);
        }
        else
        {
            Texture2D image = ((DownloadHandlerTexture)www.downloadHandler).texture;
            // The ratio drives the AspectRatioFitter so the panel matches the image; an 800x600
            // image gives 1.333.
            float ratio = (float)image.width / image.height;
            questionDisplayText.transform.parent.GetComponent<Image>().sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), Vector2.zero);
            questionDisplayText.transform.parent.GetComponent<AspectRatioFitter>().aspectRatio = ratio;
        }
    }

    private int GetIndex(int[] array, int value) 
    {
        for(int i = 0; i < array.Length; i++) 
        {
            if (array[i] == value){
                return i;
            }
        }

        // -1 means the value is absent, and callers must check for it before indexing.
        return -1;
    }
 
    public override void SetQuestion(QuestionData pQuestionData)
    {
        currentQuestion = (QuestionPuzzleData)pQuestionData;
    }

    public override void Submit()
    {
        Submit_Base();

        questionDisplayText.enabled = true;
        questionDisplayText.transform.parent.GetComponent<Image>().sprite = baseSprite;
        StartCoroutine(SubmitAnswer());
    }

    private void DisplayPuzzle()
    {
        // The panel is reopened on every click, but once Question_State.next is set the puzzle
        // already exists and is not generated again.
        AnswerPanel.SetActive(true);

        if (question_State.next)
            return;

        cameraController.enabled = true;

        puzzleGenerator.subElement = currentPiecesType.piecesElementMask;

        // The requested count becomes a grid of floor(sqrt) rows and one more column. For 24
        // pieces this gives 4 rows and 5 columns, so 20 pieces; for 16 it gives 4 by 5.
        int pieces = (int) Math.Floor(Math.Sqrt(currentPieceNumber));
        Debug.Log("pieces: " + pieces);
        puzzleGenerator.cols = pieces + 1;
        puzzleGenerator.rows = pieces;

        // With only the left flag set, the generator lays the loose pieces out on the left side.
        puzzleGenerator.decomposeToBottom = false;
        puzzleGenerator.decomposeToLeft = true;
        puzzleGenerator.decomposeToRight = false;
        puzzleGenerator.decomposeToTop = false;

        puzzleGenerator.CreateFromExternalImage(currentQuestion.answer.answerImg);

        StartCoroutine(WaitForPuzzleController());
    }

    private IEnumerator WaitForPuzzleController()
    {
        // Generation finishes on a later frame, so this polls every frame until the generator
        // exposes its puzzle.
        yield return new WaitUntil(() => puzzleGenerator.puzzle != null);

        puzzleController = puzzleGenerator.puzzle;
        gameController.puzzle = puzzleController;
        gameController.enabled = true;
        gameController.gameCamera = Camera.main;
        puzzleController.centerDraggedPiece = false;
        puzzleController.dragTiltSpeed = 0;
        puzzleController.dragOffsetZ = 0;
        puzzleController.mobileDragOffsetY = 0;

        backgroundImage = puzzleController.GenerateBackground(puzzleGenerator.image, true, true);
        // The background tint is black to hide the reference image, or white to show it when the
        // answer allows it. ShowReference relies on the red channel to tell the two states apart.
        backgroundImage.color = new Color(0, 0, 0, backgroundTransparency);
        if (currentQuestion.answer.isDisplayReference)
        {
            backgroundImage.color = new Color(1, 1, 1, backgroundTransparency);
        }

        gameController.StartPuzzle(puzzleController);
        gameController.ResetPuzzle();

        // Setting next here makes later DisplayPuzzle clicks skip regeneration.
        question_State.next = true;

        // Stops the timer while the pupil assembles the puzzle.
        player_Input_State.noTime = true;
        player_Input_State.freeze = true;
        AllowSubmit(true);
    }

    public void ShowReference()
    {
        // A red channel above zero means the white reference is showing, so it switches to black,
        // and the reverse.
        if(backgroundImage.color.r > 0)
        {
            backgroundImage.color = new Color(0, 0, 0, backgroundTransparency);
        }
        else
        {
            backgroundImage.color = new Color(1, 1, 1, backgroundTransparency);
        }
    }

    IEnumerator SubmitAnswer()
    {
        // Waits until the quiz has a student answer document to write under.
        yield return new WaitUntil(() => ServiceLocator.GetService<QuizController>().StudentAnswerId != null);
        DocumentReference answerReference = FirebaseSetup.db.Collection("StudentAnswers").Document(ServiceLocator.GetService<QuizController>().StudentAnswerId);
        // isEnded records whether the puzzle is assembled at the moment of submitting, and
        // createdAt uses local time.
        var studentAnswer = new Dictionary<string, object>()
        {
            {"questionId", currentQuestion.id_question},
            {"isEnded", puzzleController.IsAssembled()},
            {"createdAt", DateTime.Now},
        };

        var task = answerReference.Collection("Answers").WhereEqualTo("questionId", currentQuestion.id_question).GetSnapshotAsync(Source.Default);
        yield return new YieldTask(task);

        // Keyed by questionId so a resubmitted question overwrites its earlier answer document
        // instead of adding a duplicate; only the first match is updated if several exist, and a
        // failed lookup adds the answer.
        if (!task.IsCompletedSuccessfully || task.Result.Count == 0)
        {
            yield return new YieldTask(answerReference.Collection("Answers")
                .AddAsync(studentAnswer));
        }
        else
        {
            yield return new YieldTask(answerReference.Collection("Answers").Document(task.Result[0].Id)
                .UpdateAsync(studentAnswer));
        }
    }

    protected override void AllowSubmit(bool pActive)
    {
        if (pActive)
        {
            submitButton.interactable = true;
        }
        else
        {
            submitButton.interactable = false;
        }
    }
}
