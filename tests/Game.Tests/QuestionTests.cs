using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Firebase.Firestore;
using Firebase.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static QuizScene;

public class QuestionTests
{
    public QuestionTests()
    {
        Scene.Reset();
    }

    private static Dictionary<string, object> AnswerDoc(Child child, string questionId)
    {
        QuerySnapshot answers = FirebaseFirestore.DefaultInstance.Collection("StudentAnswers").Document(StudentAnswers("g1", child).Single().Id)
            .Collection("Answers").WhereEqualTo("questionId", questionId).GetSnapshotAsync().Result;
        return answers.Count == 1 ? answers[0].ToDictionary() : null;
    }

    private static bool Stored(string path) => FirebaseStorage.DefaultInstance.GetReference(path).GetDownloadUrlAsync().ContinueWith(t => !t.IsFaulted).Result;

    [Fact]
    public void J21_MultipleChoiceIsRightOnlyWithExactlyTheCorrectAnswers()
    {
        var quiz = new QuizScene();
        quiz.SignInChild();
        Dictionary<string, object> Choices(string s) => Question("multiple", s, 1, 30, Answer("2", true), Answer("3", false), Answer("4", true));
        SeedQuiz("g1", new[] { Choices("Pairs ?"), Choices("Pairs, encore ?"), Choices("Pairs, enfin ?") });
        quiz.Play("g1");

        Assert.True(Run(() => quiz.Current == quiz.input));
        Assert.Equal(new[] { "2", "3", "4" }, quiz.Answers.Select(a => quiz.Text(a, "answerText")));
        quiz.Choose(1, 0, 2, 1);
        quiz.Submit(quiz.classic);
        Assert.Equal("True", quiz.Verdict());
        Assert.Equal(new[] { Good, Color.white, Good }, quiz.Answers.Select(a => a.background.color));
        quiz.Next();

        Assert.True(Run(() => quiz.Current == quiz.input));
        quiz.Choose(0, 1, 2);
        quiz.Submit(quiz.classic);
        Assert.Equal("False", quiz.Verdict());
        Assert.Equal(Color.red, quiz.Answers[1].background.color);
        quiz.Next();

        Assert.True(Run(() => quiz.Current == quiz.input));
        quiz.Choose(2);
        quiz.Submit(quiz.classic);
        Assert.Equal("False", quiz.Verdict());
        Assert.Equal("Dommage", quiz.Text(quiz.explanation, "feedbackDisplayText"));
    }

    [Fact]
    public void J22_OpenQuestionIsAutoCorrectedOnTheExactTextOrSentWithItsRecordingPhotoFileAndVideo()
    {
        var quiz = new QuizScene();
        Child child = quiz.SignInChild();
        SeedQuiz("g1", new[] {
            Question("open", "Capitale de la France ?", 2, 60, Answer("Paris", true, auto: true)),
            Question("open", "Capitale de l'Italie ?", 2, 60, Answer("Rome", true, auto: true)),
            Question("open", "Raconte ta journée", 5, 60, Answer("", true)) });
        string picked = Path.Combine(Scene.DataPath, "photo.png");
        File.WriteAllBytes(picked, new Texture2D(8, 6).EncodeToPNG());
        Environment.SetEnvironmentVariable("GAME_PICKED_IMAGE", picked);
        try
        {
            quiz.Play("g1");
            foreach (var (typed, verdict) in new[] { ("Paris", "True"), ("rome", "False") })
            {
                Assert.True(Run(() => quiz.Current == quiz.question));
                Scene.Get<Button>(quiz.open, "showAnswerButton").onClick.Invoke();
                Assert.True(Run(() => quiz.Current == quiz.input));
                Scene.Get<TMP_InputField>(quiz.open, "answerField").text = typed;
                quiz.Submit(quiz.open);
                Assert.Equal(verdict, quiz.Verdict());
                quiz.Next();
            }
            Assert.Equal("Paris", AnswerDoc(child, "q1")["textAnswer"]);

            Assert.True(Run(() => quiz.Current == quiz.question));
            Scene.Get<Button>(quiz.open, "showAnswerButton").onClick.Invoke();
            Assert.True(Run(() => quiz.Current == quiz.input));
            quiz.open.DoRecordButtonClick();
            Run(() => false, 3f);
            quiz.open.DoStopButtonClick();
            AudioClip clip = Scene.Get<AudioSource>(quiz.open, "audioSource").clip;
            Assert.Equal(48000f, clip.samples / clip.length);
            quiz.open.AddPhotoMedia();
            Assert.True(Run(() => Scene.Get<GameObject>(quiz.open, "saveImageToGallery").activeSelf));
            quiz.open.SaveImageToGallery();
            Assert.True(File.Exists(Path.Combine(Scene.DataPath, "Gallery", "CalleRo", "photo.png")));
            Assert.True(Run(() => !Scene.Get<GameObject>(quiz.open, "notifyPanel").activeSelf));
            foreach (var (name, pick) in new (string, Action)[] { ("devoir.pdf", quiz.open.AddMedia), ("film.mp4", quiz.open.AddCaptureVideoMedia), ("devoir.zip", quiz.open.AddMedia) })
            {
                File.WriteAllText(Path.Combine(Scene.DataPath, name), name);
                Environment.SetEnvironmentVariable("GAME_PICKED_FILE", Path.Combine(Scene.DataPath, name));
                pick();
                EngineHost.Step();
            }
            Scene.Get<TMP_InputField>(quiz.open, "answerField").text = "J'ai joué";
            quiz.Submit(quiz.open);
            Assert.Equal("Wait", quiz.Verdict());
            Assert.False(Scene.Get<GameObject>(quiz.explanation, "winnedPoint").activeSelf);

            Dictionary<string, object> doc = AnswerDoc(child, "q3");
            Assert.Equal(true, doc["toCorrect"]);
            Assert.Equal(5L, doc["value"]);
            var audio = (Dictionary<string, object>)doc["audioFile"];
            var media = ((List<object>)doc["media"]).Cast<Dictionary<string, object>>().ToList();
            var pdf = (Dictionary<string, object>)doc["pdfFile"];
            Assert.Equal(new[] { "image/png", "video" }, media.Select(m => m["type"]));
            Assert.Equal("pdf", pdf["type"]);
            Assert.Equal(new[] { "audioFile", "pdfFile" }, doc.Keys.Where(k => k.EndsWith("File")).OrderBy(k => k));
            Assert.True(Stored("Audio/" + audio["id"] + "/audio"));
            Assert.True(Stored("Images/" + media[0]["id"] + "/image"));
            string storage = Path.Combine(Scene.DataPath, "firebase-storage");
            byte[] wav = File.ReadAllBytes(Path.Combine(storage, "Audio", (string)audio["id"], "audio"));
            Assert.Equal(("audio/wav", "RIFF", 48000, clip.samples * 2), (audio["type"], System.Text.Encoding.ASCII.GetString(wav, 0, 4), BitConverter.ToInt32(wav, 24), BitConverter.ToInt32(wav, 40)));
            Assert.Equal("devoir.pdf", File.ReadAllText(Path.Combine(storage, "PDF", (string)pdf["id"], "pdf")));
            Assert.Equal("film.mp4", File.ReadAllText(Path.Combine(storage, "Videos", (string)media[1]["id"], "video")));
            Assert.Equal(120, child.Money);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_PICKED_IMAGE", null);
            Environment.SetEnvironmentVariable("GAME_PICKED_FILE", null);
        }
    }

    [Fact]
    public void J23_DrawingQuestionUploadsThePngAndWritesItsAnswer()
    {
        var quiz = new QuizScene();
        Child child = quiz.SignInChild();
        SeedImage("model");
        SeedQuiz("g1", new[] { Question("drawing", "Dessine un chat", 4, 60, Answer("", true, media: "model")) });
        quiz.Play("g1");

        Scene.Get<Button>(quiz.draw, "showAnswerButton").onClick.Invoke();
        Assert.True(Run(() => quiz.Current == quiz.input && quiz.draw.imageDownloaded.sprite != null));
        quiz.draw.SwitchFromPreviewToDrawingCanvas();
        quiz.draw.SwitchFromDrawingCanvasToPreview();
        Assert.True(Run(() => !Scene.Get<GameObject>(quiz.draw, "drawingCanvas").activeSelf));
        quiz.Submit(quiz.draw);
        Assert.Equal("Wait", quiz.Verdict());

        var media = (Dictionary<string, object>)AnswerDoc(child, "q1")["media"];
        Assert.Equal("image/png", media["type"]);
        string url = FirebaseStorage.DefaultInstance.GetReference("Images/" + media["id"] + "/image").GetDownloadUrlAsync().Result.LocalPath;
        var drawing = new Texture2D(2, 2);
        Assert.True(drawing.LoadImage(File.ReadAllBytes(url)));
        Assert.Equal(1024, drawing.width);
    }

    // A teacher-corrected open question with a recording, then a drawing question whose feedback the teacher wrote.
    private static QuizScene OpenThenDrawing(out Child child)
    {
        var quiz = new QuizScene();
        child = quiz.SignInChild();
        SeedImage("model");
        var drawing = Question("drawing", "Dessine un chien", 4, 60, Answer("", true, media: "model"));
        ((Dictionary<string, object>)((List<object>)drawing["feedbacks"])[0])["answer"] = "Ton professeur regardera";
        SeedQuiz("g1", new[] { Question("open", "Raconte", 5, 60, Answer("", true)), drawing });
        quiz.Play("g1");
        Scene.Get<Button>(quiz.open, "showAnswerButton").onClick.Invoke();
        Assert.True(Run(() => quiz.Current == quiz.input));
        quiz.open.DoRecordButtonClick();
        Run(() => false, 1f);
        quiz.open.DoStopButtonClick();
        return quiz;
    }

    private static void SubmitDrawing(QuizScene quiz)
    {
        quiz.Next();
        Assert.True(Run(() => quiz.Current == quiz.question));
        Scene.Get<Button>(quiz.draw, "showAnswerButton").onClick.Invoke();
        Assert.True(Run(() => quiz.Current == quiz.input && quiz.draw.imageDownloaded.sprite != null));
        quiz.Submit(quiz.draw);
        Assert.Equal("Wait", quiz.Verdict());
    }

    [Fact]
    public void AFailedUploadIsLeftOutOfTheAnswerAndTheDrawingWaitsForItsTeacherWithTheUploadPanelClosed()
    {
        QuizScene quiz = OpenThenDrawing(out Child child);
        FirebaseStorage.FailUploadsForTests();
        quiz.Submit(quiz.open);
        Assert.Equal("Wait", quiz.Verdict());
        Assert.False(AnswerDoc(child, "q1").ContainsKey("audioFile"));
        SubmitDrawing(quiz);
        Assert.True(Run(() => !Scene.Get<GameObject>(quiz.draw, "notifyPanel").activeSelf));
    }

    [Fact]
    public void WhenTheAnswersCannotBeLookedUpTheOpenAndDrawingQuestionsStillGoOn()
    {
        QuizScene quiz = OpenThenDrawing(out Child child);
        FirebaseFirestore.DenyForTests("StudentAnswers/" + quiz.controller.StudentAnswerId + "/Answers");
        var errors = new List<string>();
        Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
        quiz.Submit(quiz.open);
        Assert.Equal("Wait", quiz.Verdict());
        SubmitDrawing(quiz);
        Run(() => false, 1f);
        Assert.Empty(errors);
    }

    [Fact]
    public void J24_PuzzleIsRightOnceAssembledAndLeavesNothingToTheNextQuestion()
    {
        var quiz = new QuizScene();
        Child child = quiz.SignInChild();
        SeedImage("pic");
        var piece = Answer("", true, media: "pic");
        piece["checked"] = true;
        piece["difficulty"] = 4;
        SeedQuiz("g1", new[] { Question("puzzle", "Fais le puzzle", 5, 10, piece), Question("multiple", "Et après ?", 1, 5, Answer("Oui", true)) });
        quiz.Play("g1");

        Scene.Get<Button>(quiz.puzzle, "showPuzzleButton").onClick.Invoke();
        Assert.True(Run(() => quiz.Current == quiz.input));
        var controller = Scene.Get<PuzzleGenerator_Runtime>(quiz.puzzle, "puzzleGenerator").puzzle;
        Assert.Equal(6, controller.transform.childCount - 1);
        Run(() => false, 15f);
        Assert.Equal(quiz.input, quiz.Current);
        controller.PlaceAll();
        quiz.Submit(quiz.puzzle);
        Assert.Equal("True", quiz.Verdict());
        Assert.Equal(true, AnswerDoc(child, "q1")["isEnded"]);
        Assert.Equal(150, child.Money);
        quiz.Next();

        Assert.True(Run(() => quiz.Current == quiz.input));
        Assert.True(Run(() => quiz.Current == quiz.feedback, 6f));
        Run(() => false, 1f);
        Assert.Equal(quiz.feedback, quiz.Current);
        Assert.Equal("False", quiz.Verdict());
    }

    [Fact]
    public void J25_TextWithHolesFromAJsonQuizIsRightWhenEachWordIsInItsSlot()
    {
        var quiz = new QuizScene();
        quiz.SignInChild();
        string Word(string text, bool good, string cell) => $"{{'id':'{text}','text':'{text}','goodAnswer':{(good ? "true" : "false")},'caseAnswer':'{cell}'}}";
        string holes = $"{{'type':'Texte à trou','time':'0001-01-01T00:00:40','pointsAddedForCorrectAnswer':2,'questionText':'Le ... est ...','questionImgs':[],"
            + $"'questionVideos':[],'feedbacks':[{{'feedbackText':'Bravo'}},{{'feedbackText':'Non'}}],'answers':[{{'responses':[{Word("chat", true, "A1")},"
            + $"{Word("est", false, "A2")},{Word("noir", true, "A3")}],'intrus':[]}},{{'responses':[],'intrus':[{Word("vert", false, "")}]}}]}}";
        quiz.qgm.jsontest = ("{'id_quiz':'json1','name_quiz':'Mots','description':'','loadedData':{'allRoundData':[{'name':'Mots','images':[],'videos':[],"
            + $"'questions':[{holes},{holes.Replace("vert", "file:///vert.png")}]}}]}}}}").Replace('\'', '"');
        quiz.qgm.SelectQuiz();
        quiz.StartRound();

        bool Shown(AnswerTWH a, string part) => Scene.Get<Component>(a, part).gameObject.activeSelf;
        void Drop(string text, string cell)
        {
            var w = quiz.bar.GetComponentsInChildren<AnswerTWH>().Single(a => Shown(a, "answerText") && quiz.Text(a, "answerText") == text).GetComponent<DragHandeler>();
            w.OnBeginDrag(null);
            quiz.slots.Find(cell).GetComponent<Slot>().OnDrop(null);
            w.OnEndDrag(null);
        }
        foreach (var (first, second, verdict) in new[] { ("chat", "noir", "True"), ("noir", "chat", "False") })
        {
            Assert.True(Run(() => quiz.Current == quiz.input));
            Assert.Equal(3, quiz.bar.GetComponentsInChildren<AnswerTWH>().Length);
            Assert.Equal("est", quiz.Text(quiz.slots.Find("A2").GetComponentInChildren<AnswerTWH>(), "answerText"));
            Assert.DoesNotContain(quiz.bar.GetComponentsInChildren<AnswerTWH>(), w => Shown(w, "answerImg") && Shown(w, "answerText"));
            Drop(first, "A1");
            Drop(second, "A3");
            quiz.Submit(quiz.twh);
            Assert.Equal(verdict, quiz.Verdict());
            quiz.Next();
        }
    }
}
