/*
 * Runs one open-answer quiz question in Unity. The player types a text answer and, when the
 * question is not auto-corrected, may attach a microphone recording, a camera photo or picked
 * files; these are uploaded to Firebase Storage and referenced in a Firestore answer document.
 * SetQuestion must run before DisplayQuestion, which resets the text field, the previews and the
 * eight parallel attachment slots (filesToSend, ids, types) that every capture path shares.
 * Microphone, camera and file-picker callbacks each fill a fixed slot. Submit uploads the filled
 * slots in order, drops any that fail, and then writes or updates the answer record before handing
 * control back to the base class.
 */
using CalleRo.Firebase;
using Firebase.Firestore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Events;
using UnityEngine.UI;
using VoxelBusters.CoreLibrary;
using VoxelBusters.EssentialKit;
using static Firebase.Auth.FirebaseAuth;

public class QuestionOpenHandler : AQuestionHandler
{

    #region OpenQuestionView
    [Header("Open Question - Parameters")]
    [SerializeField] Button showAnswerButton;
    /// <summary>
    /// Its next flag is set once the answer panel is opened through the show-answer button.
    /// </summary>
    [SerializeField] Question_State question_State;
    [SerializeField] TMP_InputField answerField;
    [SerializeField] GameObject uploadMedia;
    /// <summary>
    /// Set by SetQuestion. Every display, feedback and submit method reads it, so it must be
    /// assigned first.
    /// </summary>
    QuestionOpenData currentQuestion;
    /// <summary>
    /// Answer-field backgrounds: baseColor while typing, goodColor for a correct or manually graded
    /// answer, badColor for a wrong auto-corrected answer.
    /// </summary>
    [SerializeField] Color baseColor;
    [SerializeField] Color goodColor;
    [SerializeField] Color badColor;
    [SerializeField] Color textSelectedColor;
    [SerializeField] Color textDeselectedColor;
    [SerializeField] GameObject uploadedText;
    [SerializeField] GameObject notifyPanel;

    [SerializeField][Header("Open Question - PhoneCamera")] GameObject photoPreview;
    [SerializeField] Image photo;
    [SerializeField] Image basePhoto;
    [SerializeField] GameObject notifyPhoneCamera;
    [SerializeField] GameObject saveImageToGallery;
    /// <summary>
    /// The last camera capture, kept so SaveImageToGallery can write it out. Nothing else assigns
    /// it.
    /// </summary>
    private Texture2D textureToSave;
    private CameraAccessStatus cameraAccessStatus;
    private GalleryAccessStatus readWriteAccessStatus;

    [Header("Open Question - Audio")]
    [SerializeField] AudioSource audioSource;
    [SerializeField] LoadingBar audioProgress;
    [SerializeField] GameObject audioPreview;
    [SerializeField] GameObject notifyPhoneRecord;
    [SerializeField] GameObject messageListen;
    [SerializeField] Button startRecording;
    [SerializeField] Button stopRecording;
    [SerializeField] Button closePanel;
    /// <summary>
    /// First microphone reported by Unity. Recording is started and ended on this same name.
    /// </summary>
    private string selectedDevice;
    /// <summary>
    /// Whole seconds counted while recording. StopRecording copies it into durationOfClip and
    /// resets it to zero.
    /// </summary>
    private int valueProgressBar = 0;
    /// <summary>
    /// Recorded length in seconds, capped at 30 to match the microphone buffer.
    /// InitializeRecordPlayback reads it and sets it back to zero.
    /// </summary>
    private int durationOfClip = 0;
    /// <summary>
    /// Handle of the 30-second auto-stop coroutine, kept so a manual stop can cancel it.
    /// </summary>
    private Coroutine listening = null;


    /// <summary>
    /// Filter passed to the native file picker on Android. iOS uses type identifiers instead, and
    /// every other platform accepts any file.
    /// </summary>
    private string[] allowedMimeTypesAndroid =
    {
        "audio/m4a",
        "audio/mpeg",
        "audio/wav",
        "image/png",
        "image/jpeg",
        "video/mpeg",
        "video/x-msvideo",
        "application/msword",
        "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        "text/plain"
    };
    private string[] allowedMimeTypesIOS =
    {
        "public.mpeg-4-audio",
        "public.mp3",
        "com.microsoft.waveform-\u200Baudio",
        "public.png",
        "public.jpeg",
        "public.mpeg-4",
        "public.avi",
        "com.microsoft.word.doc",
        "com.microsoft.powerpoint.\u200Bppt",
        "public.plain-text"
    };
    private string[] allowedMimeTypesWindows =
    {
        "*"
    };
    /// <summary>
    /// Slash-separated lists tested with string.Contains, so the test is a substring match: "png"
    /// is found in "jpg/jpeg/png". Matching is case-sensitive, so an extension such as "JPG"
    /// matches no list.
    /// </summary>
    private string allowedImageExtensions = "jpg/jpeg/png";
    private string allowedAudioExtensions = "mp3/wav/m4a";
    private string allowedVideoExtensions = "mp4/avi";
    private string allowedApplicationExtensions = "pdf/doc/docx/pptx/txt";
    /// <summary>
    /// Eight attachment slots, indexed in step with ids and types: 0 audio, 1 image, 2 video, 3
    /// pdf, 4 doc, 5 docx, 6 pptx, 7 txt. A null slot means nothing is attached, and a new file of
    /// the same kind replaces the old one.
    /// </summary>
    private byte[][] filesToSend;
    /// <summary>
    /// Storage path of the most recent successful upload. It is cleared when the explanation is
    /// shown.
    /// </summary>
    private string url;
    /// <summary>
    /// A fresh GUID per slot for each question. It becomes the middle segment of the Storage path
    /// and the id written into the answer document.
    /// </summary>
    private string[] ids;
    private string[] types;

    /// <summary>
    /// Re-initialises the audio preview bar each time the handler is enabled.
    /// </summary>
    private void OnEnable()
    {
        audioPreview.GetComponent<SoundBar>().InitSoundBar();
    }

    /// <summary>
    /// Closes the answer panel, detaches the show-answer handler that DisplayQuestion attached, and
    /// hides the uploaded-file label's container.
    /// </summary>
    public override void DisplayExplanation()
    {
        AnswerPanel.SetActive(false);
        showAnswerButton.onClick.RemoveAllListeners();
        url = null;
        uploadedText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Grading: auto-corrected questions compare the typed text with the expected answer.
    /// feedbacks[0] is the correct-answer feedback and feedbacks[1] the wrong-answer one.
    /// </summary>
    public override void DisplayFeedback()
    {
        if(currentQuestion.answer.autoCorrect)
        {
            // string.Equals is an exact ordinal match, so a difference in case or an extra space
            // counts as wrong.
            if (answerField.text.Equals(currentQuestion.answer.answerText))
            {
                answerField.image.color = goodColor;
                CurrentFeedbackData = currentQuestion.feedbacks[0];
                CurrentAnswerIsCorrect = "True";
            }
            else
            {
                answerField.image.color = badColor;
                CurrentFeedbackData = currentQuestion.feedbacks[1];
                CurrentAnswerIsCorrect = "False";
            }
            answerField.textComponent.color = textSelectedColor;
        }
        else
        {
            answerField.image.color = goodColor;
            CurrentFeedbackData = currentQuestion.feedbacks[0];
            CurrentAnswerIsCorrect = "Wait";
        }
    }

    public override void DisplayQuestion()
    {
        // Media attachments are offered only for manually corrected questions. An auto-corrected
        // answer is graded on text alone.
        if(currentQuestion.answer.autoCorrect)
        {
            uploadMedia.SetActive(false);
            photoPreview.SetActive(false);
        }
        else
        {
            uploadMedia.SetActive(true);
            photoPreview.SetActive(true);
        }

        answerField.text = "";
        answerField.textComponent.color = textDeselectedColor;
        answerField.image.color = baseColor;

        // Phone Camera Preview Image
        Sprite baseSprite = basePhoto.sprite;
        photo.sprite = baseSprite;
        saveImageToGallery.SetActive(false);

        // Sound bar + Play button 
        audioSource.clip = null;
        audioPreview.GetComponent<SoundBar>().ResetScrollbar();
        audioPreview.GetComponent<SoundBar>().ResetDurationText();

        // New empty slots and new GUIDs for every question, so attachments and Storage paths from
        // a previous question are never reused.
        filesToSend = new byte[8][];
        ids = new string[8];
        for (int i = 0; i < ids.Length; i++)
        {
            ids[i] = Guid.NewGuid().ToString();
        }
        types = new string[8];

        AllowSubmit(true);
        DisplayQuestion_Base(currentQuestion);

        // Listeners are cleared before adding, so showing several questions does not stack
        // handlers on the same button.
        showAnswerButton.onClick.RemoveAllListeners();
        showAnswerButton.onClick.AddListener(() => DisplayAnswer());
    }

    void DisplayAnswer()
    {
        AnswerPanel.SetActive(true);
        question_State.next = true;
    }

    /// <summary>
    /// The cast throws if the data is not QuestionOpenData, so only open-question data can reach
    /// this handler.
    /// </summary>
    public override void SetQuestion(QuestionData pQuestionData)
    {
        currentQuestion = (QuestionOpenData)pQuestionData;
    }

    public void AddMedia()
    {
        // The MIME list is chosen by platform: Android, then iPhone, otherwise the wildcard list.
        // The picked path goes to PickMediaFinished.
        NativeFilePicker.PickFile(PickMediaFinished, Application.platform == RuntimePlatform.Android ? allowedMimeTypesAndroid : Application.platform == RuntimePlatform.IPhonePlayer ? allowedMimeTypesIOS : allowedMimeTypesWindows);
    }

    public void AddCaptureVideoMedia()
    {
        Debug.Log("=============== AddCaptureVideoMedia ====================");
        // The recorded video's path is handled like a picked file, so it is stored only when its
        // extension is mp4 or avi.
        NativeCamera.RecordVideo(PickMediaFinished);
    }

    /// <summary>
    /// Freezes the question timer and mutes music while recording. InitializeRecordPlayback
    /// unfreezes the timer afterwards.
    /// </summary>
    public void AddVoiceMedia()
    {
        Debug.Log("=============== AddVoiceMedia ====================");
        FreezeTimer(true);
        MusicManager.Instance.MuteMusicMixer();

        if (Microphone.devices.Length > 0)
        {
            Debug.Log("----------- micro");
            // Takes the first device and stops, so on a multi-microphone device the first one
            // listed is always used.
            foreach (var mic in Microphone.devices)
            {
                Debug.Log("Name: " + mic);
                selectedDevice = mic;
                break;
            }

            new WaitForSeconds(1);
            // Records into a looping 30-second buffer at the output sample rate. With no
            // microphone, nothing starts and listening is not assigned.
            audioSource.clip = Microphone.Start(selectedDevice, true, 30, AudioSettings.outputSampleRate);
            audioSource.loop = true;
            Debug.Log("----------- apres start");
            listening = StartCoroutine(Listening());
        }
    }

    public void DoRecordButtonClick()
    {
        AddVoiceMedia();
        startRecording.gameObject.SetActive(false);
        stopRecording.gameObject.SetActive(true);
        stopRecording.GetComponent<Animation>().Play();
        messageListen.gameObject.SetActive(true);
    }
    /// <summary>
    /// Order matters: the auto-stop coroutine is cancelled first, StopRecording then fixes
    /// durationOfClip, and only after that can InitializeRecordPlayback trim the buffer to that
    /// length.
    /// </summary>
    public void DoStopButtonClick()
    {
        StopCoroutine(listening);
        StopRecording();
        InitializeRecordPlayback();
        startRecording.gameObject.SetActive(true);
        startRecording.GetComponent<Animation>().Play();
        stopRecording.gameObject.SetActive(false);
        messageListen.gameObject.SetActive(false);
        notifyPanel.SetActive(false);
        notifyPhoneRecord.SetActive(false);
    }
    public void OpenRecordPhonePanel()
    {
        notifyPanel.SetActive(true);
        notifyPhoneRecord.SetActive(true);
        startRecording.GetComponent<Animation>().Play();
    }
    public void CloseRecordPhonePanel()
    {
        notifyPanel.SetActive(false);
        notifyPhoneRecord.SetActive(false);
        startRecording.gameObject.SetActive(true);
        stopRecording.gameObject.SetActive(false);
        messageListen.SetActive(false);
    }

    /// <summary>
    /// Called once per second by InvokeRepeating in Listening. It drives the progress bar and the
    /// elapsed-seconds count.
    /// </summary>
    private void CountRecordProgress()
    {
        valueProgressBar++;
        audioProgress.SetValueInSeconds(valueProgressBar);
    }

    /// <summary>
    /// Hides the close button during recording and starts the once-per-second counter at once. If
    /// the player has not stopped after 30 seconds, it performs the stop itself.
    /// </summary>
    public IEnumerator Listening()
    {
        Debug.Log("----------- wait");
        closePanel.gameObject.SetActive(false);
        audioProgress.Open();
        InvokeRepeating("CountRecordProgress", 0, 1);
        yield return new WaitForSeconds(30);
        Debug.Log("after 30 seconds :");
        DoStopButtonClick();
    }

    /// <summary>
    /// Cancels the counter, ends the microphone and restores the close button. The count is capped
    /// at 30 because the buffer holds no more than 30 seconds.
    /// </summary>
    public void StopRecording()
    {
        CancelInvoke("CountRecordProgress");
        Microphone.End(selectedDevice);
        audioProgress.Close();
        durationOfClip = valueProgressBar;
        if(durationOfClip > 30)
        {
            durationOfClip = 30;
        }
        valueProgressBar = 0;
        closePanel.gameObject.SetActive(true);
        Debug.Log("----------- end");
    }

    /// <summary>
    /// Trims the 30-second microphone buffer to the recorded length, installs the trimmed clip for
    /// playback, and stores it as WAV bytes in the audio slot.
    /// </summary>
    public void InitializeRecordPlayback()
    {
        AudioClip oldClip = audioSource.clip;

        float length = oldClip.length;
        int samples = oldClip.samples;
        // Sample rate is derived from the buffer itself. For example, 1,440,000 samples over 30 s
        // gives 48,000 per second, so a 5-second take copies 240,000 samples from the start of the
        // buffer.
        float samplesPerSec = (float)samples / length;
        float[] data = new float[(int)(samplesPerSec * durationOfClip)];

        oldClip.GetData(data, 0);
        int frequency = Mathf.RoundToInt(samplesPerSec);
        // The new clip is mono and holds exactly the trimmed sample count at the rounded sample
        // rate.
        audioSource.clip = AudioClip.Create("RecordedSound", (int)(durationOfClip * samplesPerSec), 1, frequency, false);
        audioSource.clip.SetData(data, 0);

        float[] samplesData = new float[audioSource.clip.samples * audioSource.clip.channels];
        audioSource.clip.GetData(samplesData, 0);

        // The recording is sent as a mono 16-bit PCM WAV file: RIFF header, "fmt " chunk, "data" chunk.
        MemoryStream bytesData = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(bytesData);
        // Each sample takes 2 bytes, so 240,000 samples give a data chunk of 480,000 bytes and a
        // RIFF size of 480,036 (36 header bytes after the size field plus the data).
        writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); writer.Write(36 + samplesData.Length * 2); writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
        // Header fields are chunk size 16, PCM format 1, one channel, the sample rate, byte rate
        // rate*2 and block align 2, which fit mono 16-bit audio.
        writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(frequency); writer.Write(frequency * 2); writer.Write((short)2); writer.Write((short)16);
        writer.Write(System.Text.Encoding.ASCII.GetBytes("data")); writer.Write(samplesData.Length * 2);
        foreach (float sample in samplesData)
        {
            // Samples are clamped to [-1, 1] and scaled by 32767, so 0.5 becomes 16383.
            writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
        }
        // Replaces any audio file picked earlier, because a recording and a picked audio file
        // share slot 0.
        filesToSend[0] = bytesData.ToArray();
        types[0] = "audio/wav";

        audioPreview.GetComponent<SoundBar>().ResetScrollbar();
        audioPreview.GetComponent<SoundBar>().Play();

        durationOfClip = 0;
        FreezeTimer(false);
        Debug.Log("----------- creating audioSourceFeedback");
    }

    public void AddPhotoMedia()
    {
        Debug.Log("=============== AddPhotoMedia ====================");
        GetImageFromCamera();
    }

    public void OpenCameraPhonePanel()
    {
        notifyPanel.SetActive(true);
        notifyPhoneCamera.SetActive(true);
    }
    public void CloseCameraPhonePanel()
    {
        notifyPanel.SetActive(false);
        notifyPhoneCamera.SetActive(false);
    }

    /// <summary>
    /// Continues only when a texture came back. The sprite uses one pixel per unit and a centred
    /// pivot.
    /// </summary>
    private void PickImageFinished(Texture2D _image)
    {
        if (!!_image)
        {
            Rect rect = new Rect(0, 0, _image.width, _image.height);
            Sprite imageSprite = Sprite.Create(_image, rect, new Vector2(0.5f, 0.5f), 1);
            byte[] bytes = _image.EncodeToPNG();

            // The PNG encoding goes into the image slot and replaces any image file picked
            // earlier.
            filesToSend[1] = bytes;
            types[1] = "image/png";
            
            photo.sprite = imageSprite;
            photo.preserveAspect = true;
            saveImageToGallery.SetActive(true);
            Debug.Log("=============== end picture ====================");
        }
        else
        {
            Debug.Log("----- err picture");
        }
    }

    public void GetImageFromCamera()
    {
        // The library asks for camera permission itself. On success the texture is kept for
        // gallery saving and then passed on as the image attachment.
        VoxelBusters.EssentialKit.MediaServices.CaptureImageFromCameraWithUserPermision(allowEditing: true, (TextureData textureData, Error error) =>
        {
            if (error == null)
            {
                Debug.Log("Capture image using camera finished successfully.");
                textureToSave = textureData.GetTexture();

                PickImageFinished(textureData.GetTexture());
            }
            else
            {
                Debug.Log("Capture image using camera failed with error. Error: " + error);
            }
        });
    }

    /// <summary>
    /// When gallery access was never decided, a request is issued whose callback only logs. The
    /// save runs straight after the request is issued, without waiting for its result.
    /// </summary>
    public void SaveImageToGallery()
    {
        readWriteAccessStatus = VoxelBusters.EssentialKit.MediaServices.GetGalleryAccessStatus(GalleryAccessMode.ReadWrite);

        if (readWriteAccessStatus == GalleryAccessStatus.NotDetermined)
        {
            MediaServices.RequestGalleryAccess(GalleryAccessMode.ReadWrite, userPermission: true,
                (MediaServicesRequestGalleryAccessResult result, Error error) =>
                {
                    Debug.Log("Request for gallery access finished.");
                    Debug.Log("Gallery access status: " + result.AccessStatus.ToString());
                });
        }
        // Saves into a named album, using the texture's name as the file name, then shows a
        // two-second confirmation.
        NativeGallery.SaveImageToGallery(textureToSave, "CalleRo", textureToSave.name);
        StartCoroutine(NotifyMediaSaved());
    }

    /// <summary>
    /// Routes a picked or recorded file into its slot by the text after the last dot. A path with
    /// no dot is treated as a whole extension and matches nothing.
    /// </summary>
    private void PickMediaFinished(string path)
    {
        Debug.Log(" path : " + path);
        string[] arrayTmp = path.Split('.');
        string extension = arrayTmp[arrayTmp.Length - 1];

        // Nothing is stored for a path that does not exist.
        if (File.Exists(path))
        {
            if (allowedAudioExtensions.Contains(extension))
            {
                filesToSend[0] = File.ReadAllBytes(path);
                // mp3 is stored under the standard audio/mpeg type. Other audio keeps its
                // extension, for example "audio/wav".
                if (extension == "mp3")
                {
                    types[0] = "audio/mpeg";
                }
                else
                {
                    types[0] = "audio/" + extension;
                }
            }
            else if (allowedImageExtensions.Contains(extension))
            {
                filesToSend[1] = File.ReadAllBytes(path);
                types[1] = "image/" + extension;
            }
            else if (allowedVideoExtensions.Contains(extension))
            {
                filesToSend[2] = File.ReadAllBytes(path);
                // Video keeps only the generic type "video", whichever of mp4 or avi was picked.
                types[2] = "video";
            }
            else if (allowedApplicationExtensions.Contains(extension))
            {
                // Document types are stored as the bare extension. An extension that passes the
                // substring test but matches no case here stores nothing.
                switch (extension)
                {
                    case ("pdf"):
                        {
                            filesToSend[3] = File.ReadAllBytes(path);
                            types[3] = extension;
                            break;
                        }
                    case ("doc"):
                        {
                            filesToSend[4] = File.ReadAllBytes(path);
                            types[4] = extension;
                            break;
                        }
                    case ("docx"):
                        {
                            filesToSend[5] = File.ReadAllBytes(path);
                            types[5] = extension;
                            break;
                        }
                    case ("pptx"):
                        {
                            filesToSend[6] = File.ReadAllBytes(path);
                            types[6] = extension;
                            break;
                        }
                    case ("txt"):
                        {
                            filesToSend[7] = File.ReadAllBytes(path);
                            types[7] = extension;
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Uploads filled slots one at a time in slot order, each finishing before the next starts. The
    /// finished message appears even when there was nothing to send.
    /// </summary>
    private IEnumerator SendMedias()
    {
        if (filesToSend[0] != null)
        {
            NotifyMediaLoading("Envoie de l'audio en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[0], "Audio", ids[0], "audio"));
            Debug.Log("after audio");
        }

        if (filesToSend[1] != null)
        {
            NotifyMediaLoading("Envoie de l'image en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[1], "Images", ids[1], "image"));
            Debug.Log("after image");
        }

        if (filesToSend[2] != null)
        {
            NotifyMediaLoading("Envoie de la vidéo en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[2], "Videos", ids[2], "video"));
        }

        if (filesToSend[3] != null)
        {
            NotifyMediaLoading("Envoie du pdf en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[3], "PDF", ids[3], "pdf"));
        }

        if (filesToSend[4] != null)
        {
            NotifyMediaLoading("Envoie du document word en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[4], "Doc", ids[4], "doc"));
        }

        if (filesToSend[5] != null)
        {
            NotifyMediaLoading("Envoie du document word en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[5], "Docx", ids[5], "docx"));
        }

        if (filesToSend[6] != null)
        {
            NotifyMediaLoading("Envoie du document powerpoint en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[6], "Powerpoint", ids[6], "pptx"));
        }

        if (filesToSend[7] != null)
        {
            NotifyMediaLoading("Envoie du document texte en cours...");
            yield return StartCoroutine(SendMedia(filesToSend[7], "Text", ids[7], "txt"));
        }
        StartCoroutine(NotifyMediaFinished());
        Debug.Log("end");
    }

    private IEnumerator SendMedia(byte[] fileToSend, string folder, string guid, string fileName)
    {
        // Storage path is folder/guid/name, for example Images/<slot GUID>/image. YieldTask lets
        // the coroutine wait on the Firebase task.
        YieldTask task = new YieldTask(FirebaseSetup.storage.GetReference(folder + "/" + guid + "/" + fileName).PutBytesAsync(fileToSend));
        // Typed view of the same task, used only to read how it ended after the yield.
        Task<Firebase.Storage.StorageMetadata> compressUploadTask = (Task<Firebase.Storage.StorageMetadata>)task.Task;
        yield return task;

        if (!compressUploadTask.IsFaulted && !compressUploadTask.IsCanceled)
        {
            url = "gs://callero---prod.appspot.com/" + folder + "/" + guid + "/" + fileName;
            Debug.Log(url);
        }
        else
        {
            // A file that did not reach Storage is left out of the answer.
            filesToSend[Array.IndexOf(filesToSend, fileToSend)] = null;
        }
    }

    /// <summary>
    /// Uploads run first so that failed slots are already null when the document is built. The wait
    /// then polls every frame until the quiz controller has an answer id.
    /// </summary>
    public IEnumerator SubmitAnswer()
    {
        yield return StartCoroutine(SendMedias());
        yield return new WaitUntil(() => ServiceLocator.GetService<QuizController>().StudentAnswerId != null);
        DocumentReference answerReference = FirebaseSetup.db.Collection("StudentAnswers").Document(ServiceLocator.GetService<QuizController>().StudentAnswerId);

        Dictionary<string, object> studentAnswer = new Dictionary<string, object>
        {
            {"questionId", currentQuestion.id_question},
            {"textAnswer", answerField.text },
            {"createdAt", DateTime.Now }
        };
        // Manually corrected answers are flagged for review and carry the question's point value.
        if (!currentQuestion.answer.autoCorrect)
        {
            studentAnswer.Add("toCorrect", true);
            studentAnswer.Add("value", currentQuestion.pointsAddedForCorrectAnswer);
            studentAnswer.Add("lastCheck", DateTime.Now);
        }
        List<object> media = new List<object>();

        // Audio and each document type get their own field. Image and video go into the media
        // list, which is added only when it has entries.
        if (filesToSend[0] != null)
        {
            Dictionary<string, object> audioFile = new Dictionary<string, object>
            {
                {"id", ids[0]},
                {"type", types[0]}
            };
            studentAnswer.Add("audioFile", audioFile);
        }
        if (filesToSend[1] != null)
        {
            Dictionary<string, object> image = new Dictionary<string, object>
            {
                {"id", ids[1]},
                {"type", types[1]}
            };
            media.Add(image);
        }
        if (filesToSend[2] != null)
        {
            Dictionary<string, object> video = new Dictionary<string, object>
            {
                {"id", ids[2]},
                {"type", types[2]}
            };
            media.Add(video);
        }
        if (filesToSend[3] != null)
        {
            Dictionary<string, object> pdfFile = new Dictionary<string, object>
            {
                {"id", ids[3]},
                {"type", types[3]}
            };
            studentAnswer.Add("pdfFile", pdfFile);
        }
        if (filesToSend[4] != null)
        {
            Dictionary<string, object> docFile = new Dictionary<string, object>
            {
                {"id", ids[4]},
                {"type", types[4]}
            };
            studentAnswer.Add("docFile", docFile);
        }
        if (filesToSend[5] != null)
        {
            Dictionary<string, object> docxFile = new Dictionary<string, object>
            {
                {"id", ids[5]},
                {"type", types[5]}
            };
            studentAnswer.Add("docxFile", docxFile);
        }
        if (filesToSend[6] != null)
        {
            Dictionary<string, object> pptxFile = new Dictionary<string, object>
            {
                {"id", ids[6]},
                {"type", types[6]}
            };
            studentAnswer.Add("pptxFile", pptxFile);
        }
        if (filesToSend[7] != null)
        {
            Dictionary<string, object> textFile = new Dictionary<string, object>
            {
                {"id", ids[7]},
                {"type", types[7]}
            };
            studentAnswer.Add("textFile", textFile);
        }
        if (media.Count > 0)
        {
            studentAnswer.Add("media", media);
        }

        // Looks up an existing answer to this question under the same parent document, so
        // resubmitting updates the record instead of adding a second one.
        YieldTask checkTask = new YieldTask(answerReference.Collection("Answers").WhereEqualTo("questionId", currentQuestion.id_question).GetSnapshotAsync());
        Task<QuerySnapshot> task = (Task<QuerySnapshot>)checkTask.Task;
        yield return checkTask;

        // A failed lookup is treated like no match and adds a new document.
        if (!task.IsCompletedSuccessfully || task.Result.Count == 0)
        {
            YieldTask addTask = new YieldTask(answerReference.Collection("Answers").AddAsync(studentAnswer));
            yield return addTask;
        }
        else
        {
            // Only the first matching document is updated.
            YieldTask updateTask = new YieldTask(answerReference.Collection("Answers").Document(task.Result[0].Id).UpdateAsync(studentAnswer));
            yield return updateTask;
        }

        // Runs once the write task has finished, whatever its outcome.
        Submit_Base();
    }
    /// <summary>
    /// Returns immediately. Uploading, writing and the base submit happen later in the coroutine.
    /// </summary>
    public override void Submit()
    {
        StartCoroutine(SubmitAnswer());
    }

    /// <summary>
    /// The first child of the notify panel holds the message text. The timer stays frozen until
    /// NotifyMediaFinished releases it.
    /// </summary>
    private void NotifyMediaLoading(string text)
    {
        notifyPanel.transform.GetChild(0).gameObject.SetActive(true);
        notifyPanel.SetActive(true);
        notifyPanel.transform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().SetText(text);

        FreezeTimer(true);
    }
    /// <summary>
    /// Keeps the completion message up for two seconds, then hides the panel and restarts the
    /// timer.
    /// </summary>
    private IEnumerator NotifyMediaFinished()
    {
        notifyPanel.transform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().SetText("Envoie terminé !");
        yield return new WaitForSeconds(2);
        notifyPanel.transform.GetChild(0).gameObject.SetActive(false);
        notifyPanel.SetActive(false);
        FreezeTimer(false);
    }
    /// <summary>
    /// Same two-second message as the upload notice, but it leaves the timer untouched.
    /// </summary>
    private IEnumerator NotifyMediaSaved()
    {
        notifyPanel.SetActive(true);
        notifyPanel.transform.GetChild(0).gameObject.SetActive(true);
        notifyPanel.transform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().SetText("L'image est dans la gallerie !");
        yield return new WaitForSeconds(2);
        notifyPanel.transform.GetChild(0).gameObject.SetActive(false);
        notifyPanel.SetActive(false);
    }
    public void NextPage()
    {
        // Rebuilds the text mesh so pageCount reflects the current text before it is compared.
        // Pages are numbered from 1.
        answerField.textComponent.ForceMeshUpdate(false);
        if (answerField.textComponent.pageToDisplay < answerField.textComponent.textInfo.pageCount)
        {
            answerField.textComponent.pageToDisplay += 1;
        }
    }
    public void PreviousPage()
    {
        answerField.textComponent.ForceMeshUpdate(false);
        // Stops at page 1.
        if (answerField.textComponent.pageToDisplay != 1)
        {
            answerField.textComponent.pageToDisplay -= 1;
        }
    }

    #endregion Audio_Question
}
