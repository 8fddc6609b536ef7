/*
 * Handles a drawing question in a quiz: the student edits an image across a preview, a coloring
 * canvas and a drawing canvas, then submits it. SetQuestion must run first, since the other quiz
 * methods read currentQuestion. Submit starts SubmitAnswer, which uploads the preview sprite as a
 * PNG to Firebase Storage, waits for the quiz controller's student answer id, then adds or updates
 * a Firestore answer document for the question. The preview Image on imageToDraw is the shared
 * state: canvases receive it through imageModified and write their result back into it, and both
 * upload and gallery save read it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRKR.DrawingAndColoring.Logic;
using Firebase.Storage;
using IndieStudio.PaintShapes.Game;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.CoreLibrary;
using VoxelBusters.EssentialKit;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using CalleRo.Firebase;
using Firebase.Firestore;

public class QuestionDrawHandler : AQuestionHandler
{
    [Header("Draw Question - Parameters")]
    [SerializeField] private Button showAnswerButton;
    /// <summary>
    /// Its next flag is set to true once the student reveals the answer.
    /// </summary>
    [SerializeField] private Question_State question_State;

    [SerializeField] private TMP_InputField answerField;
    [SerializeField] private Color goodColor;
    [SerializeField] private Color textSelectedColor;

    [SerializeField] private GameObject notifyPanel;

    [SerializeField] private GameObject imageToDraw;
    public Image imageDownloaded;
    public Image imageModified;

    /// <summary>
    /// PNG bytes of the most recent upload, overwritten on each SendMedia run.
    /// </summary>
    private byte[] imageToSend;

    /// <summary>
    /// Stays null unless the latest upload succeeded; SubmitAnswer uses that to decide whether to
    /// attach media.
    /// </summary>
    private string url;
    /// <summary>
    /// A fresh GUID per upload, used both in the storage path and as the media id in the answer
    /// document.
    /// </summary>
    private string idImage;

    private GalleryAccessStatus readWriteAccessStatus;


    [Header("Coloring Canvas")]
    [SerializeField] private GameObject coloringCanvas;
    [SerializeField] private IndieStudio.PaintShapes.Game.ShapesManager coloringManager;

    [Header("Drawing Canvas")]
    [SerializeField] private GameObject drawingCanvas;
    [SerializeField] private DRKR.DrawingAndColoring.Logic.ShapesManager drawingManager;
    Coroutine getSpriteFromColoring;

    QuestionDrawData currentQuestion;

    public override void DisplayExplanation()
    {
        imageToDraw.GetComponent<Image>().sprite = null;

        // Hides the answer panel and drops the reveal listener, so the button does nothing until
        // DisplayQuestion binds it again.
        AnswerPanel.SetActive(false);
        showAnswerButton.onClick.RemoveAllListeners();
    }

    public override void DisplayFeedback()
    {
        answerField.image.color = goodColor;
        
        // An empty feedback text is replaced inside the question data itself, so a second call
        // finds text and takes the else branch with the same grading status. For example, empty
        // text with autoCorrect false gives "Wait" and the teacher-validation message.
        if (currentQuestion.feedbacks[0].feedbackText == "") 
        {
            if (currentQuestion.answer.autoCorrect) 
            {
                CurrentAnswerIsCorrect = "True";
                answerField.textComponent.color = textSelectedColor;
                currentQuestion.feedbacks[0].feedbackText = "Bravo ! Ton dessin est automatiquement validé.";
                CurrentFeedbackData = currentQuestion.feedbacks[0];
            }
            else 
            {
                CurrentAnswerIsCorrect = "Wait";
                currentQuestion.feedbacks[0].feedbackText = "Bravo ! Ton professeur validera ton dessin.";
                CurrentFeedbackData = currentQuestion.feedbacks[0];
            }
        }
        else 
        {
            // Authored feedback is kept as is; only autoCorrect decides between "True" and "Wait",
            // and the text colour is not changed on this path.
            CurrentAnswerIsCorrect = currentQuestion.answer.autoCorrect ? "True" : "Wait";
            CurrentFeedbackData = currentQuestion.feedbacks[0];
        }
    }

    public override void DisplayQuestion()
    {
        DisplayQuestion_Base(currentQuestion);

        // Clearing first keeps repeated DisplayQuestion calls from stacking several DisplayAnswer
        // handlers on the button.
        showAnswerButton.onClick.RemoveAllListeners();
        showAnswerButton.onClick.AddListener(() => DisplayAnswer());
        
        AllowSubmit(true);
    }

    private void DisplayAnswer()
    {
        // The answer image is loaded into both the preview and imageDownloaded, replacing whatever
        // the student had in the preview.
        imageToDraw.GetComponent<ImageDownloader>().SetImage(currentQuestion.answer.answerImg);
        imageToDraw.GetComponent<Image>().preserveAspect = true;
        imageDownloaded.GetComponent<ImageDownloader>().SetImage(currentQuestion.answer.answerImg);
        imageDownloaded.preserveAspect = true;
        AnswerPanel.SetActive(true);
        question_State.next = true;
    }

    public override void SetQuestion(QuestionData pQuestionData)
    {
        // The cast throws InvalidCastException if another QuestionData subtype is passed in.
        currentQuestion = (QuestionDrawData)pQuestionData;
    }

    public override void Submit()
    {
        Submit_Base();

        // Submit returns at once; the upload and database write run over later frames as a
        // coroutine.
        StartCoroutine(SubmitAnswer());
    }

    public void SaveImageToGallery()
    {
        Texture2D finalImage;

        // The status is read before any request, so a NotDetermined status triggers a request
        // whose callback only logs; the save below runs right after without waiting for it.
        readWriteAccessStatus = MediaServices.GetGalleryAccessStatus(GalleryAccessMode.ReadWrite);
        finalImage = imageToDraw.GetComponent<Image>().sprite.texture;

        if (readWriteAccessStatus == GalleryAccessStatus.NotDetermined)
        {
            MediaServices.RequestGalleryAccess(GalleryAccessMode.ReadWrite, true, (MediaServicesRequestGalleryAccessResult result, Error error) =>
            {
                // Print output.
                Debug.Log("Request for gallery access finished.");
                Debug.Log("Gallery access status: " + result.AccessStatus);
            });
        }

        NativeGallery.SaveImageToGallery(finalImage, "CalleRo", finalImage.name);

        StartCoroutine(NotifyMediaSaved());
    }

    private void NotifyMediaLoading()
    {
        // The child panel is enabled before its text is set so the message shows together with the
        // panel; the timer stays frozen until NotifyMediaFinished or the upload failure path
        // unfreezes it.
        notifyPanel.transform.GetChild(0).gameObject.SetActive(true);
        notifyPanel.SetActive(true);

        notifyPanel.transform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().SetText("Envoie du fichier en cours...");
        FreezeTimer(true);
    }

    private IEnumerator NotifyMediaFinished()
    {
        notifyPanel.transform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().SetText("Le fichier est transmis sur le serveur !");

        // Keeps the success message visible for two seconds before closing the panel and resuming
        // the timer.
        yield return new WaitForSeconds(2);

        notifyPanel.transform.GetChild(0).gameObject.SetActive(false);
        notifyPanel.SetActive(false);
        FreezeTimer(false);
    }

    private IEnumerator NotifyMediaSaved()
    {
        // Unlike the upload notices, this one leaves the timer untouched.
        notifyPanel.SetActive(true);
        notifyPanel.transform.GetChild(0).gameObject.SetActive(true);
        notifyPanel.transform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().SetText("L'image est dans la gallerie !");

        yield return new WaitForSeconds(2);

        notifyPanel.transform.GetChild(0).gameObject.SetActive(false);
        notifyPanel.SetActive(false);
    }

    #region GetImage

    public void SwitchFromPreviewToColoringCanvas()
    {
        // The canvas gets the current preview as its starting image; the preview itself changes
        // only when switching back.
        Sprite sprite = imageToDraw.GetComponent<Image>().sprite;
        imageModified.sprite = sprite;
        coloringCanvas.SetActive(true);
    }

    public void SwitchFromPreviewToDrawingCanvas()
    {
        Sprite sprite = imageToDraw.GetComponent<Image>().sprite;
        imageModified.sprite = sprite;
        drawingCanvas.SetActive(true);
    }

    public void SwitchFromColoringCanvasToPreview()
    {
        // The coloring manager returns its sprite directly, so the preview is updated in the same
        // frame.
        imageToDraw.GetComponent<Image>().sprite = coloringManager.ReturnShapeSprite();
        coloringCanvas.SetActive(false);
    }

    public void SwitchFromColoringCanvasToDrawingCanvas()
    {
        imageModified.sprite = coloringManager.ReturnShapeSprite();
        coloringCanvas.SetActive(false);
        drawingCanvas.SetActive(true);
    }

    public void SwitchFromDrawingCanvasToPreview()
    {
        StartCoroutine(DoSwitchFromDrawingCanvasToPreview());

    }

    private IEnumerator DoSwitchFromDrawingCanvasToPreview()
    {
        // The drawing manager hands its sprite to a callback from its own coroutine; on null the
        // canvas stays open and the preview keeps its old sprite.
        yield return StartCoroutine(drawingManager.ReturnShapeSprite((status) =>
        {
            print(status);
            if (status != null)
            {
                imageToDraw.GetComponent<Image>().sprite = status;
                drawingCanvas.SetActive(false);
            }
            else
            {
                Debug.Log("No Sprite " + status);
            }
        }));
    }

    public void SwitchFromDrawingCanvasToColoringCanvas()
    {
        StartCoroutine(DoSwitchFromDrawingCanvasToColoringCanvas());
    }

    private IEnumerator DoSwitchFromDrawingCanvasToColoringCanvas()
    {
        yield return StartCoroutine(drawingManager.ReturnShapeSprite((status) =>
        {
            print(status);
            if (status != null)
            {
                imageModified.sprite = status;
                drawingCanvas.SetActive(false);
                coloringCanvas.SetActive(true);
            }
            else
            {
                Debug.Log("No Sprite " + status);
            }
        }));
    }
    #endregion
    IEnumerator SendMedia()
    {
        // The preview sprite's whole texture is encoded, not only the sprite's rect.
        imageToSend = imageToDraw.GetComponent<Image>().sprite.texture.EncodeToPNG();

        idImage = System.Guid.NewGuid().ToString();
        // Reset before the upload so a failed upload leaves no link to an earlier one.
        url = null;
        YieldTask myTask = new YieldTask(FirebaseSetup.storage.GetReference("Images/" + idImage + "/image").PutBytesAsync(imageToSend));
        // The wrapped task is cast back to read IsFaulted and IsCanceled after the coroutine
        // yields on it.
        Task<StorageMetadata> uploadTask = (Task<StorageMetadata>)myTask.Task;
        // The loading panel freezes the timer. NotifyMediaFinished unfreezes it on success; a
        // failed or cancelled upload closes the panel and unfreezes it at once.
        NotifyMediaLoading();
        yield return myTask;

        if (!uploadTask.IsFaulted && !uploadTask.IsCanceled)
        {
            // The stored URL follows the same Images/<id>/image path used for the upload
            // reference.
            url = "gs://storage-bucket.example/Images/" + idImage + "/image";
            Debug.Log(url);
            StartCoroutine(NotifyMediaFinished());
        }
        else
        {
            notifyPanel.SetActive(false);
            FreezeTimer(false);
        }
    }

    public IEnumerator SubmitAnswer()
    {
        // The upload finishes first, so url and idImage reflect this submission before the answer
        // document is built.
        yield return StartCoroutine(SendMedia());

        // Polls every frame until the quiz controller has created the student's answer record; if
        // it never does, this coroutine waits indefinitely.
        yield return new WaitUntil(() => ServiceLocator.GetService<QuizController>().StudentAnswerId != null);
        DocumentReference answerReference = FirebaseSetup.db.Collection("StudentAnswers").Document(ServiceLocator.GetService<QuizController>().StudentAnswerId);
        Dictionary<string, object> studentAnswer = new Dictionary<string, object> { { "questionId", currentQuestion.id_question }, { "createdAt", System.DateTime.Now } };
        // Answers that are not auto-corrected are flagged for a teacher, carry the question's
        // point value and record when they were last checked.
        if (!currentQuestion.answer.autoCorrect)
        {
            studentAnswer.Add("toCorrect", true);
            studentAnswer.Add("value", currentQuestion.pointsAddedForCorrectAnswer);
            studentAnswer.Add("lastCheck", System.DateTime.Now);
        }

        // Media is attached only after a successful upload; otherwise the answer is written
        // without an image reference.
        if (url != null)
        {
            Dictionary<string, object> media = new Dictionary<string, object> { { "id", idImage }, { "type", "image/png" } };
            studentAnswer.Add("media", media);
        }

        // Looks up any answer already stored for this question under the same student answer
        // record.
        YieldTask myTask = new YieldTask(answerReference.Collection("Answers").WhereEqualTo("questionId", currentQuestion.id_question).GetSnapshotAsync());
        Task<QuerySnapshot> taskAnswer = (Task<QuerySnapshot>)myTask.Task;

        yield return myTask;

        // An existing answer for this question is overwritten rather than duplicated, so each
        // question keeps one answer document. When several match, only the first returned is
        // updated; when the lookup fails, the answer is added.
        if (!taskAnswer.IsCompletedSuccessfully || taskAnswer.Result.Count == 0)
        {
            myTask = new YieldTask(answerReference.Collection("Answers").AddAsync(studentAnswer));
        }
        else
        {
            myTask = new YieldTask(answerReference.Collection("Answers").Document(taskAnswer.Result[0].Id).UpdateAsync(studentAnswer));
        }
        // The coroutine ends once the add or update task completes; its outcome is not inspected
        // here.
        yield return myTask;
    }
}
