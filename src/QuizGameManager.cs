/*
 * Drives the quiz menu scene. It reads the player's chosen location from PlayerPrefs and loads
 * from Firestore the organisations of that type, their classrooms, each classroom's courses and
 * each course's games, showing each level as a list of pooled UI elements. Selection moves down
 * this chain: SelectClass, SelectCourse and SelectQuiz store the choice in the shared quizGame and
 * start the coroutine for the next level, resolving storage download URLs for audio, images,
 * videos and PDFs on the way. Loading runs as coroutines that wait on Firebase tasks through
 * YieldTask and report progress on the shared loadingBar. Joining or leaving a class rewrites the
 * classroom's students map and then reloads the whole class list, which replaces quizGame and its
 * selections.
 */
using CalleRo.Firebase;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System.Linq;
using Firebase.Firestore;
using System.Text;
using System.Threading.Tasks;
using Firebase.Storage;

public class QuizGameManager : MonoBehaviour
{
    [SerializeField] QuizController quizController;

    [SerializeField] FadeEffect classesPanel;
    [SerializeField] MusicManager backgroundMusic;

    [Header("Join class")]
    [SerializeField] FadeEffect joinClassPanel;
    [SerializeField] TMP_InputField codeInputfield;
    [SerializeField] TextMeshProUGUI errorText;
    [SerializeField] TextMeshProUGUI joinClassText;
    [SerializeField] Request joinClassRequest;

    [Header("Base")]
    [SerializeField] TextMeshProUGUI baseClassNameDisplay;

    [Header("Classes")]
    [SerializeField] GameObject noClassText;
    [SerializeField] SimpleObjectPool classObjectPool;
    [SerializeField] Transform classObjectsParent;
    [SerializeField] TextMeshProUGUI selectedClassNameDisplay;
    /// <summary>
    /// Pool instances now shown in the class list, so that ClearClassList can hand each one back to
    /// classObjectPool. The list is created on the first clear.
    /// </summary>
    List<ClassElement> classesElements;

    [Header("Courses")]
    [SerializeField] SimpleObjectPool courseObjectPool;
    [SerializeField] Transform courseObjectsParent;
    [SerializeField] TextMeshProUGUI selectedCourseNameDisplay;
    /// <summary>
    /// Pool instances now shown in the course list, returned to courseObjectPool by
    /// ClearCourseList.
    /// </summary>
    List<CourseElement> coursesElements;

    [Header("Quizs")]
    [SerializeField] SimpleObjectPool quizObjectPool;
    [SerializeField] Transform quizObjectsParent;
    [SerializeField] FadeEffect quizPanel;
    /// <summary>
    /// Pool instances now shown in the quiz list, returned to quizObjectPool by ClearQuizList.
    /// </summary>
    List<QuizElement> quizsElements;

    [Header("Report")]
    [SerializeField] SimpleObjectPool reportObjectPool;
    [SerializeField] TextMeshProUGUI childName;
    [SerializeField] TextMeshProUGUI courseName;
    [SerializeField] Transform reportObjectsParent;
    /// <summary>
    /// Report rows now shown, returned to reportObjectPool by ClearReport before each new report.
    /// </summary>
    List<ReportElement> ReportElements;



    /// <summary>
    /// Raw JSON that the parameterless SelectQuiz parses into a Quiz with JsonUtility, so a quiz
    /// can be started without any Firestore reads.
    /// </summary>
    [TextArea(10, 500)]
    public string jsontest = "";

    [Header("Quiz Start")]
    [SerializeField] Initialize_Quiz_State Initialize_Quiz_State;
    [SerializeField] StateMachine StateMachine;

    [Header("Transitions")]
    [Space(5)]
    [SerializeField] TransitionEffect class_to_course;
    [SerializeField] TransitionEffect course_to_quiz;

    [Header("UI")]
    [SerializeField] LoadingBar loadingBar;

    [SerializeField] GameObject tutorialQuizHome;
    [SerializeField] Tutorial tutorial;

    //Location Default
    string localisation;
    /// <summary>
    /// Name of the track picked in Start for the current location. QuitQuiz replays it when leaving
    /// a quiz. It stays null if the location matched no case.
    /// </summary>
    string localisationMusic;

    //MANAGER
    LanguageManager languageManager;
    SceneSelector sceneSelector;

    /// <summary>
    /// Shared selection state: the class list plus the current class, course and quiz.
    /// DisplayClassList replaces it with a new instance on every class reload, so an earlier
    /// selection is dropped and SelectClass must run again before course or quiz methods read
    /// currentClass.
    /// </summary>
    QuizGame quizGame;

    /// <summary>
    /// Rebuilt by doGetOrga and appended to by each doGetClass run in turn. It is turned into an
    /// array only after all of those runs have finished.
    /// </summary>
    public List<Class> Classes;

    void Start()
    {
        languageManager = ServiceLocator.GetService<LanguageManager>();

        // The stored location picks the menu title key, the organisation type queried in doGetOrga
        // and the case below. A value outside the four cases leaves the join text, the empty-list
        // text and the music unchanged.
        localisation = PlayerPrefs.GetString("quiz_location");
        baseClassNameDisplay.SetText(languageManager.GetText("q_Menu_" + localisation));
        Debug.Log(localisation);

        sceneSelector = ServiceLocator.GetService<SceneSelector>();

        // The coroutine runs right away up to its first wait. The loading bar therefore opens and
        // the Firestore query is sent before the location texts below are set. localisation must
        // already be read here because the query filters on it.
        GetOrga();

        tutorialQuizHome.SetActive(false);

        switch (localisation)
        {
            case "school":
                joinClassText.SetText(languageManager.GetText("class_add"));
                noClassText.GetComponent<TextMeshProUGUI>().SetText(languageManager.GetText("no_class"));
                backgroundMusic.PlayMusicByName("Ecole");
                localisationMusic = "Ecole";
                break;
            case "home":
                joinClassText.SetText(languageManager.GetText("class_add"));
                noClassText.GetComponent<TextMeshProUGUI>().SetText(languageManager.GetText("no_class"));
                // Only the home location shows the home tutorial object and starts the tutorial.
                // Every other case keeps the object hidden, as set just above.
                tutorialQuizHome.SetActive(true);
                backgroundMusic.PlayMusicByName("Maison");
                localisationMusic = "Maison";
                tutorial.StartTutorial();
                break;
            case "youthMovement":
                joinClassText.SetText(languageManager.GetText("gan_add"));
                noClassText.GetComponent<TextMeshProUGUI>().SetText(languageManager.GetText("no_gan"));
                backgroundMusic.PlayMusicByName("GanIsrael");
                localisationMusic = "GanIsrael";
                break;
            case "synagogue":
                joinClassText.SetText(languageManager.GetText("syna_add"));
                noClassText.GetComponent<TextMeshProUGUI>().SetText(languageManager.GetText("no_syna"));
                backgroundMusic.PlayMusicByName("Synagogue");
                localisationMusic = "Synagogue";
                break;
        }

    }

    #region Display Report

    public void ShowCourseReport()
    {
        // Reads quizGame.currentCourse, which SelectCourse sets. A class reload creates a new
        // quizGame, so a course must be chosen again after one.
        StartCoroutine(DisplayReport(quizGame.currentCourse));
    }

    public void ShowClassReport()
    {
        // Reads quizGame.currentClass, which SelectClass sets.
        StartCoroutine(DisplayReport(quizGame.currentClass));
    }

    /// <summary>
    /// Builds a report with one row per course of a class. It loads the class's courses, then loads
    /// each course's games in report mode, so the quiz list is not rebuilt, and adds a row for each
    /// course. doGetCourses ends by rebuilding the course list and running the class-to-course
    /// transition, so both also happen here. The bar gains i / nb * 100 after each course, with i
    /// counted from zero. With 4 courses it adds 0, 25, 50 and 75 on top of whatever value the
    /// nested loads left.
    /// </summary>
    private IEnumerator DisplayReport(Class pClass)
    {
        float nb = 0;
        float i = 0;

        Debug.Log("---------------- CHARGEMENT DisplayReport class -----------------");

        loadingBar.Open();

        // The report panel root sits four transform levels above the row parent. Activating it
        // shows the whole report view.
        reportObjectsParent.parent.parent.parent.parent.gameObject.SetActive(true);
        ClearReport();

        childName.text = Session.player.Name + " " + Session.player.Firstname;
        courseName.text = "Classe : " + pClass.name_class;

        yield return StartCoroutine(doGetCourses(pClass));

        // Read only after doGetCourses, because that call is what fills pClass.courses.
        nb = pClass.courses.Length;

        foreach (Course cours in pClass.courses)
        {
            yield return StartCoroutine(doGetQuiz(cours, true));
            AddReport(cours);
            loadingBar.SetValue(loadingBar.GetValue() + i / nb * 100);
            i++;
        }

        loadingBar.Close();

        yield return null;
        Debug.Log("---------------- FIN DisplayReport class -----------------");
    }

    /// <summary>
    /// Lists one report row per game of a course, after reloading its games in report mode so the
    /// quiz list stays as it is. Unlike the class report it does not drive the loading bar itself,
    /// although doGetQuiz opens and closes it.
    /// </summary>
    private IEnumerator DisplayReport(Course pCourse)
    {

        Debug.Log("---------------- CHARGEMENT DisplayReport course -----------------");

        reportObjectsParent.parent.parent.parent.parent.gameObject.SetActive(true);
        ClearReport();

        childName.text = Session.player.Name + " " + Session.player.Firstname;
        courseName.text = "Cours : " + pCourse.name_cours;

        yield return StartCoroutine(doGetQuiz(pCourse, true));

        if (pCourse.quizs.Length != 0)
        {
            for (int i = 0; i < pCourse.quizs.Length; i++)
            {
                AddReport(pCourse.quizs[i]);
            }
        }

        yield return null;
        Debug.Log("---------------- CHARGEMENT DisplayReport course -----------------");
    }

    /// <summary>
    /// Shared by both public AddReport overloads. It takes a row from the pool, records it for
    /// ClearReport and appends it as the last child so rows keep load order. It then resets the
    /// local scale, because SetParent keeps world scale by default and a pooled object could
    /// otherwise come out scaled.
    /// </summary>
    private ReportElement AddReport()
    {
        ReportElement clone = reportObjectPool.GetObject().GetComponent<ReportElement>();
        ReportElements.Add(clone);
        clone.transform.SetParent(reportObjectsParent);
        clone.transform.SetAsLastSibling();
        clone.transform.localScale = Vector3.one;
        return clone;
    }

    public void AddReport(Quiz quiz)
    {
        ReportElement add = AddReport();
        add.Set(quiz);
    }

    public void AddReport(Course cours)
    {
        ReportElement add = AddReport();
        add.Set(cours);
    }

    /// <summary>
    /// Returns every shown row to the pool before a new report is built. The first call only
    /// creates the tracking list.
    /// </summary>
    private void ClearReport()
    {
        Debug.Log("---------------- CHARGEMENT ClearReport -----------------");
        if (ReportElements == null)
        {
            ReportElements = new List<ReportElement>();
        }
        else
        {
            for (int i = 0; i < ReportElements.Count; i++)
            {
                reportObjectPool.ReturnObject(ReportElements[i].gameObject);
            }
            ReportElements.Clear();
        }
        Debug.Log("---------------- FIN ClearReport -----------------");
    }

    #endregion

    #region Class

    /// <summary>
    /// Looks up classrooms whose password field equals the typed code. The player is added only
    /// when exactly one classroom matches. No match or several matches change nothing. In every
    /// case the class list is reloaded afterwards.
    /// </summary>
    private System.Collections.IEnumerator doJoinClass()
    {
        Task<QuerySnapshot> classTack = FirebaseSetup.db.Collection("Classrooms").WhereEqualTo("password", codeInputfield.text).GetSnapshotAsync();

        yield return new YieldTask(classTack);

        if (classTack.IsCompleted)
        {
            QuerySnapshot classQuerysnapshot = classTack.Result;
            if (classQuerysnapshot.Count == 1)
            {
                // Merging a one-entry students map with MergeAll adds or overwrites only this
                // player's key, with the value "student". Every other student already listed in
                // the classroom document is kept.
                Dictionary<string, object> studentDictionary = new Dictionary<string, object>
                {
                    {
                        Session.player.Id_joueur,
                        "student"
                    }
                };


                Dictionary<string, object> classDictionary = new Dictionary<string, object>
                {
                    {
                        "students",
                        studentDictionary
                    }
                };
                Task updateTask = FirebaseSetup.db.Collection("Classrooms").Document(classQuerysnapshot[0].Id).SetAsync(classDictionary, SetOptions.MergeAll);
                yield return new YieldTask(updateTask);
                Debug.Log(String.Format("Updated class data with ID: {0}.", classQuerysnapshot[0].Id));
            }
        }

        // The reload rebuilds quizGame, so a joined class appears in the list and any current
        // selection is cleared.
        yield return StartCoroutine(doGetOrga());

    }

    //Default class home
    private System.Collections.IEnumerator doJoinDefaultHomeClass(QuerySnapshot classQuerysnapshot, int i)
    {
        // Performs the same merge write as doJoinClass for the i-th document of a classroom query
        // result that has already been read. doGetClass starts it without waiting, so the class is
        // listed before this write finishes.
        Dictionary<string, object> studentDictionary = new Dictionary<string, object>
                {
                    {
                        Session.player.Id_joueur,
                        "student"
                    }
                };


        Dictionary<string, object> classDictionary = new Dictionary<string, object>
                {
                    {
                        "students",
                        studentDictionary
                    }
                };
        Task updateTask = FirebaseSetup.db.Collection("Classrooms").Document(classQuerysnapshot[i].Id).SetAsync(classDictionary, SetOptions.MergeAll);
        yield return new YieldTask(updateTask);
        Debug.Log(String.Format("Updated class data with ID: {0}.", classQuerysnapshot[i].Id));
    }

    /// <summary>
    /// Removes the player from quizGame.currentClass. It reads the classroom document, deletes the
    /// player's key from its students map and writes the modified dictionary back. SetAsync without
    /// merge options replaces the stored document with this copy, so every other field read a
    /// moment earlier is written back unchanged. The class list is then reloaded, which also drops
    /// the current selection.
    /// </summary>
    public IEnumerator DoLeaveClass()
    {


        Task<DocumentSnapshot> currentClassTask = FirebaseSetup.db.Collection("Classrooms").Document(quizGame.currentClass.id_class).GetSnapshotAsync();

        yield return new YieldTask(currentClassTask);

        if (currentClassTask.IsCompleted)
        {
            Dictionary<string, object> currentClassDictionary = currentClassTask.Result.ToDictionary();

            currentClassDictionary.TryGetValue("students", out object studentObject);
            ((Dictionary<string, object>)studentObject).Remove(Session.player.Id_joueur);

            Task updateTask = FirebaseSetup.db.Collection("Classrooms").Document(currentClassTask.Result.Id).SetAsync(currentClassDictionary, null);

            yield return new YieldTask(updateTask);
        }

        yield return StartCoroutine(doGetOrga());

    }

    public void LeaveCurrentClass()
    {
        // The coroutine is started without being waited on, so this method returns while the read
        // and write are still pending.
        StartCoroutine(DoLeaveClass());
    }

    /// <summary>
    /// The coroutine runs only up to its first wait before the panel changes below. The join panel
    /// therefore closes and the class panel shows while the query is still pending. The error text
    /// and the empty-list message stay hidden until the reload decides again.
    /// </summary>
    public void JoinClass()
    {
        StartCoroutine(doJoinClass());

        errorText.gameObject.SetActive(false);
        noClassText.SetActive(false);
        joinClassPanel.Show(false);
        classesPanel.gameObject.SetActive(true);
    }

    public void GetOrga()
    {
        StartCoroutine(doGetOrga());
    }

    /// <summary>
    /// Fetches the organisations whose type equals the location. It runs doGetClass for each one to
    /// completion before starting the next, so Classes is filled in query order. The bar is set to
    /// 30 after the query, then gains i / nb * 69 per organisation. With 3 organisations it reads
    /// 30, 53 and 99, and it is set to 100 once the list is shown.
    /// </summary>
    public IEnumerator doGetOrga()
    {
        Debug.Log("---------------- CHARGEMENT doGetOrga =-----------------");

        float nb = 0;

        loadingBar.Open();

        Task<QuerySnapshot> task = FirebaseSetup.db.Collection("Organisations").WhereEqualTo("type", localisation).GetSnapshotAsync();

        yield return new YieldTask(task);

        loadingBar.SetValue(30);

        if (task.IsCompleted)
        {
            // Reset only when the query has completed. Each doGetClass run then appends to this
            // list.
            Classes = new List<Class>();
            QuerySnapshot orgaQuerysnapshot = task.Result;

            Debug.Log("found " + orgaQuerysnapshot.Count + " orga");

            nb = orgaQuerysnapshot.Count;

            for (int i = 0; i < nb; i++)
            {
                yield return StartCoroutine(doGetClass(orgaQuerysnapshot[i].Id));
                loadingBar.SetValue(loadingBar.GetValue() + i / nb * 69);
            }

        }
        // Runs even when no organisation was found, so the empty-list message can be shown.
        yield return StartCoroutine(DisplayClassList(Classes.ToArray()));

        loadingBar.SetValue(100);

        loadingBar.Close();

        Debug.Log("---------------- FIN doGetOrga -----------------");
    }

    public void GetClasses(string id)
    {
        StartCoroutine(doGetClass(id));
    }

    /// <summary>
    /// Reads every classroom of one organisation and appends a Class for each one the player may
    /// see. For school, youth movement and synagogue, classrooms whose students map lacks the
    /// player are skipped. For home, every classroom is kept and the player is added to any that
    /// lacks them. Audio and cover URLs are resolved one after the other, so each classroom can
    /// wait on up to two storage lookups before the next is read.
    /// </summary>
    public IEnumerator doGetClass(string id)
    {
        Debug.Log("---------------- CHARGEMENT doGetClass -----------------");

        Task<QuerySnapshot> task = FirebaseSetup.db.Collection("Classrooms").WhereEqualTo("organisationId", id).GetSnapshotAsync();

        yield return new YieldTask(task);

        if (task.IsCompleted)
        {

            QuerySnapshot classQuerysnapshot = task.Result;


            Debug.Log("classes: " + classQuerysnapshot.Count);

            for (int i = 0; i < classQuerysnapshot.Count; i++)
            {
                Dictionary<string, object> classe = classQuerysnapshot[i].ToDictionary();
                classe.TryGetValue("name", out object name);

                if (localisation == "school" || localisation == "youthMovement" || localisation == "synagogue")
                {
                    classe.TryGetValue("students", out object studentDico);
                    // A classroom with no students field at all is skipped just like one without
                    // the player.
                    if (studentDico == null || !((Dictionary<string, object>)studentDico).ContainsKey(Session.player.Id_joueur))
                    {
                        continue;
                    }
                }

                //Default class join for every home accounts
                if (localisation == "home")
                {
                    classe.TryGetValue("students", out object studentDico);

                    if (studentDico != null)
                    {

                        if (!((Dictionary<string, object>)studentDico).ContainsKey(Session.player.Id_joueur))
                        {

                            // Started without yielding, so the write runs alongside the rest of
                            // this loop and the class is listed straight away.
                            StartCoroutine(doJoinDefaultHomeClass(classQuerysnapshot, i));

                        }
                    }
                    else if (studentDico == null)
                    {
                        StartCoroutine(doJoinDefaultHomeClass(classQuerysnapshot, i));
                    }
                }

                bool hasOrder = false;
                List<string> coursesOrder = new List<string>();

                // hasOrder becomes true whenever the field exists, even if its list is empty.
                // doGetCourses then orders the courses by these ids.
                if (classe.TryGetValue("coursesOrder", out object orderList))
                {
                    hasOrder = true;

                    List<object> tempOrderList = (List<object>)orderList;

                    foreach (object o in tempOrderList)
                    {
                        coursesOrder.Add(o.ToString());
                    }
                }

                Class c = new Class
                {
                    id_class = classQuerysnapshot[i].Id,
                    name_class = name.ToString(),
                    coursesOrder = coursesOrder.ToArray(),
                    hasOrder = hasOrder
                };

                classe.TryGetValue("audioFile", out object audioFile);
                if (audioFile != null)
                {
                    Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)audioFile;
                    UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                    UrlPlayerSound.TryGetValue("type", out object outputSoundType);
                    StorageReference soundReference = FirebaseSetup.storage
                                                    .GetReferenceFromUrl("gs://app-storage.example/Audio/" + Convert.ToString(outputSoundUrl) + "/audio");
                    Debug.Log(soundReference);
                    Task<Uri> uriSoundTask = soundReference.GetDownloadUrlAsync();
                    yield return new YieldTask(uriSoundTask);

                    // Stores the download URL, then a '$', then the part of the stored MIME type
                    // after the slash. For type audio/mpeg the result is url$mpeg. If the URL
                    // lookup failed, the field is an empty string.
                    c.urlSound = uriSoundTask.Exception == null ? (uriSoundTask.Result.OriginalString + "$" + System.Convert.ToString(outputSoundType).Split('/')[1]) : "";
                }
                classe.TryGetValue("coverImage", out object coverImage);
                if (coverImage != null)
                {
                    ((Dictionary<string, object>)coverImage).TryGetValue("id", out object coverUrl);

                    Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                    .GetReferenceFromUrl("gs://app-storage.example/Images/" + Convert.ToString(coverUrl) + "/image")
                                                    .GetDownloadUrlAsync();
                    yield return new YieldTask(uriSoundTask);
                    // An empty string marks a failed lookup. The same convention holds for every
                    // URL resolved in this class.
                    c.urlImage = uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : "";
                }

                Classes.Add(c);

            }
        }
        Debug.Log("---------------- FIN doGetClass -----------------");
    }

    /// <summary>
    /// Creates a fresh QuizGame around the given classes, which discards any previous current
    /// class, course or quiz. It then rebuilds the pooled list, or shows the empty message when
    /// there are no classes.
    /// </summary>
    private IEnumerator DisplayClassList(Class[] classes)
    {
        Debug.Log("---------------- CHARGEMENT DisplayClassList -----------------");

        quizGame = new QuizGame();

        quizGame.classes = classes;

        ClearClassList();

        if (quizGame.classes.Length != 0)
        {
            noClassText.SetActive(false);
            for (int i = 0; i < quizGame.classes.Length; i++)
            {
                AddClass(quizGame.classes[i]);
            }
        }
        else
        {
            noClassText.SetActive(true);
        }

        yield return null;
        Debug.Log("---------------- FIN DisplayClassList -----------------");
    }

    /// <summary>
    /// Uses the same pooling steps as the report rows, including the last-sibling order and the
    /// scale reset. Set receives this manager along with the class.
    /// </summary>
    public void AddClass(Class pClass)
    {
        ClassElement clone = classObjectPool.GetObject().GetComponent<ClassElement>();
        classesElements.Add(clone);
        clone.transform.SetParent(classObjectsParent);
        clone.transform.SetAsLastSibling();

        clone.transform.localScale = Vector3.one;

        clone.Set(pClass, this);
    }

    /// <summary>
    /// The first call only creates the tracking list and returns early. Later calls hand every
    /// shown element back to its pool.
    /// </summary>
    private void ClearClassList()
    {
        if (classesElements == null)
        {
            classesElements = new List<ClassElement>();
            return;
        }
        for (int i = 0; i < classesElements.Count; i++)
        {
            classObjectPool.ReturnObject(classesElements[i].gameObject);
        }
        classesElements.Clear();
    }

    #endregion

    #region Course

    //GetCourses
    private IEnumerator doGetCourses(Class c)
    {
        // Loads the courses of class c and keeps those whose kidsCanSeeCourseInClassroom flag is
        // missing or true. It resolves their audio and cover URLs, orders them, stores them in
        // c.courses and then shows the course list. DisplayCourseList reads quizGame.currentClass
        // rather than c. The list shown is therefore c's courses only when c is the current class,
        // as SelectClass and ShowClassReport arrange.
        Debug.Log("---------------- CHARGEMENT doGetCourses -----------------");

        loadingBar.Open();

        Task<QuerySnapshot> coursesTask = FirebaseSetup.db.Collection("Courses").WhereEqualTo("classroomId", c.id_class).GetSnapshotAsync();

        yield return new YieldTask(coursesTask);


        if (coursesTask.IsCompleted)
        {
            QuerySnapshot coursesQuerysnapshot = coursesTask.Result;

            List<Course> courses = new List<Course>();

            float nb = coursesQuerysnapshot.Count;

            for (int j = 0; j < nb; j++)
            {
                Dictionary<string, object> cours = coursesQuerysnapshot[j].ToDictionary();
                cours.TryGetValue("kidsCanSeeCourseInClassroom", out object visible);
                // A missing flag counts as visible. Only an explicit false hides the course.
                if (visible == null || Convert.ToBoolean(visible))
                {
                    cours.TryGetValue("name", out object name);

                    bool hasOrder = false;
                    List<string> quizOrder = new List<string>();

                    // gamesOrder holds game ids that doGetQuiz later uses to order this course's
                    // games. It follows the same presence rule as coursesOrder.
                    if (cours.TryGetValue("gamesOrder", out object orderList))
                    {
                        hasOrder = true;

                        List<object> tempOrderList = (List<object>)orderList;

                        foreach (object o in tempOrderList)
                        {
                            quizOrder.Add(o.ToString());
                        }
                    }

                    Course course = new Course
                    {
                        id_cours = coursesQuerysnapshot[j].Id,
                        name_cours = name.ToString(),
                        hasOrder = hasOrder,
                        quizOrder = quizOrder.ToArray()
                    };

                    cours.TryGetValue("audioFile", out object audioFile);
                    if (audioFile != null)
                    {
                        Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)audioFile;
                        UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                        UrlPlayerSound.TryGetValue("type", out object outputSoundType);
                        Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                        .GetReferenceFromUrl("gs://app-storage.example/Audio/" + Convert.ToString(outputSoundUrl) + "/audio")
                                                        .GetDownloadUrlAsync();
                        yield return new YieldTask(uriSoundTask);
                        course.urlSound = uriSoundTask.Exception == null ? (uriSoundTask.Result.OriginalString + "$" + System.Convert.ToString(outputSoundType).Split('/')[1]) : "";
                    }
                    cours.TryGetValue("coverImage", out object coverImage);
                    if (coverImage != null)
                    {
                        ((Dictionary<string, object>)coverImage).TryGetValue("id", out object coverUrl);

                        Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                        .GetReferenceFromUrl("gs://app-storage.example/Images/" + Convert.ToString(coverUrl) + "/image")
                                                        .GetDownloadUrlAsync();
                        yield return new YieldTask(uriSoundTask);
                        course.urlImage = uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : "";
                    }

                    courses.Add(course);

                    // Progress is added only for visible courses, as j / nb * 99 with j counted
                    // from zero, on top of the current bar value.
                    loadingBar.SetValue((float)(loadingBar.GetValue() + (float)j / nb * 99));
                }
            }

            List<Course> tempCourses = new List<Course>();

            // Courses named in coursesOrder come first, in that order, followed by the rest in
            // query order. The inner loop runs backwards so that RemoveAt does not shift entries
            // still to be checked. For example, order [B, A] over courses [A, B, C] gives [B, A,
            // C]. Ids in the order list with no matching course are ignored.
            if (c.hasOrder)
            {
                Debug.Log("<color=red> ------------- course hasOrder  </color>");
                int t = 0;
                foreach (string id_order in c.coursesOrder)
                {
                    for (int i = courses.Count - 1; i >= 0; i--)
                    {
                        if (id_order.Equals(courses[i].id_cours))
                        {
                            tempCourses.Add(courses[i]);
                            courses.RemoveAt(i);
                            t++;
                            Debug.Log("<color=red> ------------- course add  </color>");
                        }
                    }
                }
                foreach (Course course in courses)
                {
                    tempCourses.Add(course);
                    Debug.Log("<color=red> ------------- course other  </color>");
                }
                c.courses = tempCourses.ToArray();
            }
            else
            {
                c.courses = courses.ToArray();
            }
        }

        yield return StartCoroutine(DisplayCourseList());

        loadingBar.SetValue(100);

        loadingBar.Close();

        Debug.Log("---------------- FIN doGetCourses -----------------");
    }

    /// <summary>
    /// Records the class before loading, because DisplayCourseList and SelectCourse read it from
    /// quizGame.currentClass.
    /// </summary>
    public void SelectClass(Class pClass)
    {
        quizGame.currentClass = pClass;

        selectedClassNameDisplay.text = pClass.name_class;

        StartCoroutine(doGetCourses(pClass));
    }

    /// <summary>
    /// Runs the class-to-course transition, then refills the course list from
    /// quizGame.currentClass.courses. An empty array leaves the list empty and shows no message.
    /// </summary>
    private IEnumerator DisplayCourseList()
    {
        Debug.Log("---------------- CHARGEMENT DisplayCourseList -----------------");
        class_to_course.Switch();

        ClearCourseList();

        if (quizGame.currentClass.courses.Length != 0)
        {
            for (int i = 0; i < quizGame.currentClass.courses.Length; i++)
            {
                Debug.Log(quizGame.currentClass.courses[i]);
                AddCourse(quizGame.currentClass.courses[i]);
            }
        }

        Debug.Log("---------------- FIN DisplayCourseList -----------------");
        yield return null;
    }

    /// <summary>
    /// Uses the same pooling steps as AddClass. Set receives this manager along with the course.
    /// </summary>
    public void AddCourse(Course pCourse)
    {
        CourseElement clone = courseObjectPool.GetObject().GetComponent<CourseElement>();
        coursesElements.Add(clone);
        clone.transform.SetParent(courseObjectsParent);
        clone.transform.SetAsLastSibling();

        clone.transform.localScale = Vector3.one;

        clone.Set(pCourse, this);
    }

    /// <summary>
    /// Same pattern as ClearReport: the first call creates the list, later calls return each
    /// element to the course pool.
    /// </summary>
    private void ClearCourseList()
    {
        Debug.Log("---------------- CHARGEMENT ClearCourseList -----------------");
        if (coursesElements == null)
        {
            coursesElements = new List<CourseElement>();
        }
        else
        {
            for (int i = 0; i < coursesElements.Count; i++)
            {
                courseObjectPool.ReturnObject(coursesElements[i].gameObject);
            }
            coursesElements.Clear();
        }
        Debug.Log("---------------- FIN ClearCourseList -----------------");
    }

    #endregion

    #region Quiz
    //GetQuizData
    private IEnumerator doGetQuizzData(Quiz q, bool report)
    {
        // Loads one game fully for play. It reads the Questions subcollection and then the game
        // document, one after the other. It builds a single RoundData holding the intro media,
        // intro audio and PDF, the random-order flag, and the questions with their answers,
        // feedbacks and media. It stores this in q.loadedData, replacing the points-only data from
        // doGetQuiz. Every storage URL is awaited in turn, so load time grows with the number of
        // media files.
        Debug.Log("---------------- CHARGEMENT doGetQuizzData -----------------");

        loadingBar.Open();

        Task<QuerySnapshot> queryTask = FirebaseSetup.db.Collection("Games").Document(q.id_quiz).Collection("Questions").GetSnapshotAsync();

        yield return new YieldTask(queryTask);

        Task<DocumentSnapshot> introTask = FirebaseSetup.db.Collection("Games").Document(q.id_quiz).GetSnapshotAsync();

        yield return new YieldTask(introTask);

        loadingBar.SetValueWithCustomText(0, "Quiz en chargement...");

        // Both tasks were already awaited above, so this one check covers both reads together.
        if (introTask.IsCompleted && queryTask.IsCompleted)
        {
            q.loadedData = new GameData();

            QuerySnapshot quizQuerysnapshot = queryTask.Result;

            Dictionary<string, object> intro = introTask.Result.ToDictionary();

            RoundData[] roundDatas = new RoundData[1];
            List<QuestionData> questionDatas = new List<QuestionData>();

            intro.TryGetValue("gameIntroMediaFiles", out object media);
            intro.TryGetValue("isQuestionsOrderRandom", out object randomised);
            List<object> medias = (List<object>)media;

            List<string> images = new List<string>();
            List<string> videos = new List<string>();

            if (medias != null)
            {
                // Intro media entries are sorted by their type field. Any type other than image or
                // video is ignored. Their url values are used as stored, with no storage lookup.
                foreach (Dictionary<string, object> m in medias)
                {
                    m.TryGetValue("url", out object urlType);
                    m.TryGetValue("type", out object type);

                    Debug.Log("<color=red>========== type 1 : </color>" + type.ToString());

                    switch (type.ToString())
                    {
                        case "image":

                            images.Add(urlType.ToString());

                            break;

                        case "video":

                            videos.Add(urlType.ToString());

                            break;
                    }

                }
            }

            roundDatas[0] = new RoundData();

            Debug.Log("QUIZ INTRO AUDIO: START");

            //Audio Intro
            intro.TryGetValue("introAudio", out object introAudio);
            if (introAudio != null)
            {
                Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)introAudio;
                UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                UrlPlayerSound.TryGetValue("type", out object outputSoundType);
                Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                .GetReferenceFromUrl("gs://app-storage.example/Audio/" + Convert.ToString(outputSoundUrl) + "/audio")
                                                .GetDownloadUrlAsync();
                yield return new YieldTask(uriSoundTask);
                Debug.Log("URL AUDIO INTRO: " + (uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : ""));
                // Uses the same url$subtype format as the class and course audio.
                roundDatas[0].urlSound = uriSoundTask.Exception == null ? (uriSoundTask.Result.OriginalString + "$" + System.Convert.ToString(outputSoundType).Split('/')[1]) : "";
            }

            Debug.Log("QUIZ INTRO AUDIO: END");

            Debug.Log("QUIZ INTRO PDF: START");

            //PDF Intro
            intro.TryGetValue("introPDF", out object introPDF);
            intro.TryGetValue("introPDFURL", out object introPDFURL);
            // A PDF uploaded to storage takes precedence. The plain introPDFURL is used only when
            // no storage file is set. With neither, urlpdf keeps its default.
            if (introPDF != null)
            {
                Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)introPDF;
                UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                UrlPlayerSound.TryGetValue("type", out object outputSoundType);
                Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                .GetReferenceFromUrl("gs://app-storage.example/PDF/" + Convert.ToString(outputSoundUrl) + "/pdf")
                                                .GetDownloadUrlAsync();
                yield return new YieldTask(uriSoundTask);
                roundDatas[0].urlpdf = uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : "";
            }
            else if (introPDFURL != null)
            {
                roundDatas[0].urlpdf = introPDFURL.ToString();
                Debug.Log("URL PDF INTRO: " + introPDFURL.ToString());
            }
            Debug.Log("QUIZ INTRO PDF: END");

            roundDatas[0].images = images.ToArray();
            roundDatas[0].videos = videos.ToArray();

            // A missing flag means the questions keep a fixed order, which enables the
            // questionsOrder step further down.
            roundDatas[0].randomQuestions = randomised != null ? Convert.ToBoolean(randomised) : false;


            roundDatas[0].name = q.name_quiz;

            // UnpublishedQuestion counts snapshot entries that are not added to questionDatas.
            // That covers both unpublished questions and questions of an unknown type.
            int baseQueryNumber = quizQuerysnapshot.Count;
            int UnpublishedQuestion = 0;

            //Question Loading
            for (int i = 0; i < baseQueryNumber; i++)
            {

                loadingBar.SetValueWithCustomText(0f, "Quiz " + i + "/" + quizQuerysnapshot.Count + " en chargement...");

                Dictionary<string, object> quiz = quizQuerysnapshot[i].ToDictionary();

                quiz.TryGetValue("publishQuestionInGame", out object onlyForAdmin);

                // Only an explicit false hides a question. A missing flag counts as published.
                if (onlyForAdmin != null && !Convert.ToBoolean(onlyForAdmin))
                {
                    UnpublishedQuestion++;
                }
                else
                {
                    quiz.TryGetValue("type", out object outputSoundType);
                    quiz.TryGetValue("countdown", out object outputTime);
                    quiz.TryGetValue("points", out object outputPoint);

                    quiz.TryGetValue("statement", out object outputStatement);
                    quiz.TryGetValue("statementMediaFiles", out object outputMediaStatement);
                    quiz.TryGetValue("answers", out object answerList);
                    quiz.TryGetValue("feedbacks", out object feedbackList);
                    Debug.Log("<color=red>========== type 2 : </color>" + outputSoundType.ToString());

                    List<object> answers = (List<object>)answerList;
                    List<object> feedbacks = (List<object>)feedbackList;

                    // Both arrays are sized from the stored lists. The loops below fill them by
                    // index, the answers by position and the feedbacks by correctness slot.
                    AnswerData[] answerDatas = new AnswerData[answers.Count];
                    FeedbackData[] feedbackDatas = new FeedbackData[feedbacks.Count];

                    List<string> imageStatements = new List<string>();
                    List<string> videoStatements = new List<string>();

                    Debug.Log("MEDIA STATEMENT: START");

                    if (outputMediaStatement != null)
                    {
                        List<object> mediastatements = (List<object>)outputMediaStatement;

                        for (int j = 0; j < mediastatements.Count; j++)
                        {
                            Dictionary<string, object> statement = (Dictionary<string, object>)mediastatements[j];
                            statement.TryGetValue("type", out object type);
                            statement.TryGetValue("url", out object url);

                            Debug.Log("<color=red>========== type 3 : </color>" + type.ToString());

                            switch (type.ToString())
                            {

                                case "image":
                                    imageStatements.Add(url.ToString());
                                    break;

                                case "video":
                                    videoStatements.Add(url.ToString());
                                    break;
                            }


                        }
                    }

                    Debug.Log("MEDIA STATEMENT: END");

                    loadingBar.SetValueWithCustomText(20f, "Quiz " + i + "/" + quizQuerysnapshot.Count + " en chargement...");

                    // When report is true, this loop and the feedback loop stop at once.
                    // answerDatas and feedbackDatas then keep their sizes but hold only null
                    // entries. SelectQuiz always passes false.
                    for (int j = 0; j < answers.Count; j++)
                    {

                        //Reporting cancel bag
                        if (report) break;

                        Dictionary<string, object> answer = (Dictionary<string, object>)answers[j];
                        answer.TryGetValue("answer", out object text);
                        answer.TryGetValue("answerId", out object answerId);
                        answer.TryGetValue("isCorrectAnswer", out object correctAnswer);
                        answer.TryGetValue("correctAutomatically", out object correctAutomatic);
                        // A missing correctAutomatically counts as false. A missing
                        // isCorrectAnswer also yields false, since Convert.ToBoolean returns false
                        // for null.
                        answerDatas[j] = new AnswerData
                        {
                            id = answerId.ToString(),
                            answerText = text.ToString(),
                            isCorrect = Convert.ToBoolean(correctAnswer),
                            autoCorrect = correctAutomatic != null && Convert.ToBoolean(correctAutomatic)
                        };

                        Debug.Log("ANSWER AUDIO: START");

                        answer.TryGetValue("audio", out object audioFile);
                        if (audioFile != null)
                        {
                            Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)audioFile;
                            UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                            UrlPlayerSound.TryGetValue("type", out object outputAudioType);
                            Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                            .GetReferenceFromUrl("gs://app-storage.example/Audio/" + Convert.ToString(outputSoundUrl) + "/audio")
                                                            .GetDownloadUrlAsync();
                            yield return new YieldTask(uriSoundTask);
                            answerDatas[j].answerAudio = uriSoundTask.Exception == null ? (uriSoundTask.Result.OriginalString + "$" + System.Convert.ToString(outputAudioType).Split('/')[1]) : "";
                            Debug.Log("type audio answer :" + System.Convert.ToString(outputAudioType).Split('/')[1]);
                        }

                        Debug.Log("ANSWER AUDIO: END");

                        Debug.Log("ANSWER MEDIA: START");

                        answer.TryGetValue("media", out object mediaFile);
                        if (mediaFile != null)
                        {
                            Dictionary<string, object> UrlImage = (Dictionary<string, object>)mediaFile;
                            UrlImage.TryGetValue("id", out object outputImageUrl);
                            UrlImage.TryGetValue("type", out object outputMediaType);

                            Debug.Log("<color=red>========== type 4 : </color>" + outputMediaType.ToString());
                            Debug.Log("<color=red>========== type 4 : </color>" + outputImageUrl.ToString());

                            // The image URL is always requested first. If the media's MIME major
                            // type is not image, a second lookup under the Videos folder follows,
                            // and only the video URL is stored, in answerVideo.
                            Task<Uri> uriImageTask = FirebaseSetup.storage
                                                        .GetReferenceFromUrl("gs://app-storage.example/Images/" + Convert.ToString(outputImageUrl) + "/image")
                                                        .GetDownloadUrlAsync();
                            yield return new YieldTask(uriImageTask);

                            if (System.Convert.ToString(outputMediaType).Split('/')[0] == "image")
                            {
                                answerDatas[j].answerImg = uriImageTask.Exception == null ? uriImageTask.Result.OriginalString : "";
                            }
                            else
                            {
                                Task<Uri> uriVideoTask = FirebaseSetup.storage
                                                            .GetReferenceFromUrl("gs://app-storage.example/Videos/" + Convert.ToString(outputImageUrl) + "/video")
                                                            .GetDownloadUrlAsync();
                                yield return new YieldTask(uriVideoTask);
                                answerDatas[j].answerVideo = uriVideoTask.Exception == null ? uriVideoTask.Result.OriginalString : "";

                                Debug.Log(answerDatas[j].answerVideo);
                            }
                        }

                        Debug.Log("ANSWER MEDIA: END");

                    }
                    loadingBar.SetValueWithCustomText(50f, "Quiz " + i + "/" + quizQuerysnapshot.Count + " en chargement...");
                    //Feedback loading
                    for (int j = 0; j < feedbacks.Count; j++)
                    {

                        //Reporting cancel bag
                        if (report) break;

                        Dictionary<string, object> answer = (Dictionary<string, object>)feedbacks[j];
                        answer.TryGetValue("answer", out object text);
                        answer.TryGetValue("isCorrectAnswer", out object correctAnswer);
                        answer.TryGetValue("feedbackId", out object feedbackId);
                        // Feedbacks go into fixed slots: 0 for the correct-answer feedback and 1
                        // for the incorrect one. A second feedback with the same flag overwrites
                        // the first. With two feedbacks, one of each kind, the array reads
                        // [correct, incorrect] whatever their stored order.
                        int index = Convert.ToBoolean(correctAnswer) ? 0 : 1;
                        feedbackDatas[index] = new FeedbackData
                        {
                            feedbackText = text.ToString()
                        };

                        Debug.Log("FB AUDIO: START");

                        answer.TryGetValue("audio", out object audioFile);
                        if (audioFile != null)
                        {
                            Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)audioFile;
                            UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                            UrlPlayerSound.TryGetValue("type", out object outputAudioType);
                            Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                            .GetReferenceFromUrl("gs://app-storage.example/Audio/" + Convert.ToString(outputSoundUrl) + "/audio")
                                                            .GetDownloadUrlAsync();
                            yield return new YieldTask(uriSoundTask);
                            feedbackDatas[index].feedbackAudio = uriSoundTask.Exception == null ? (uriSoundTask.Result.OriginalString + "$" + System.Convert.ToString(outputAudioType).Split('/')[1]) : "";
                        }
                        Debug.Log("FB AUDIO: END");


                        Debug.Log("FB MEDIA: START");
                        answer.TryGetValue("media", out object mediaFile);
                        if (mediaFile != null)
                        {
                            Dictionary<string, object> UrlImage = (Dictionary<string, object>)mediaFile;
                            UrlImage.TryGetValue("id", out object outputImageUrl);


                            UrlImage.TryGetValue("type", out object outputMediaType);
                            Debug.Log("<color=red>========== type 5 : </color>" + outputMediaType.ToString());
                            // The MIME major type picks both the storage folder and the file name.
                            // video/mp4 gives folder Videos and file video. image/png gives folder
                            // Images and file image.
                            string type = outputMediaType.ToString().Split('/')[0];

                            Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                            .GetReferenceFromUrl("gs://app-storage.example/" + Char.ToUpper(type[0]) + type.Substring(1) + "s/" + Convert.ToString(outputImageUrl) + "/" + type)
                                                            .GetDownloadUrlAsync();
                            yield return new YieldTask(uriSoundTask);

                            Debug.Log("URL FB: " + (uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : ""));

                            if (type == "image")
                            {
                                feedbackDatas[index].feedbackImage = uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : "";
                            }
                            else
                            {
                                feedbackDatas[index].feedbackVideo = uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : "";
                            }
                        }
                        Debug.Log("FB MEDIA: END");

                    }
                    loadingBar.SetValueWithCustomText(100f, "Quiz " + i + "/" + quizQuerysnapshot.Count + " en chargement...");

                    Debug.Log(outputSoundType.ToString());
                    // The stored type picks the concrete question class. multiple keeps every
                    // answer. open and drawing keep only the first. puzzle copies the first answer
                    // into an AnswerPuzzleData with extra fields. Any other type is counted in
                    // UnpublishedQuestion, and continue skips the rest of this question, so it is
                    // never added.
                    switch (outputSoundType.ToString())
                    {
                        case "multiple":
                            questionDatas.Add(new QuestionClassicData
                            {
                                answers = answerDatas
                            });
                            break;

                        case "open":
                            questionDatas.Add(new QuestionOpenData
                            {
                                answer = answerDatas[0]
                            });
                            break;
                        case "drawing":
                            questionDatas.Add(new QuestionDrawData
                            {
                                answer = answerDatas[0]
                            });
                            Debug.Log("<color=red>========== drawing </color>");
                            break;

                        case "puzzle":
                            QuestionPuzzleData puzzlequestion = new QuestionPuzzleData();
                            Debug.Log("Get specific puzzle data");
                            // The checked and difficulty fields are read from the raw first
                            // answer, because AnswerData has no place for them. checked goes to
                            // isDisplayReference and difficulty to pieces.
                            Dictionary<string, object> puzzleAnswer = (Dictionary<string, object>)answers[0];
                            puzzleAnswer.TryGetValue("checked", out object reference);
                            puzzleAnswer.TryGetValue("difficulty", out object pieces);
                            puzzlequestion.answer = new AnswerPuzzleData
                            {
                                id = answerDatas[0].id,
                                answerText = answerDatas[0].answerText,
                                isCorrect = answerDatas[0].isCorrect,
                                autoCorrect = answerDatas[0].autoCorrect,
                                answerImg = answerDatas[0].answerImg,
                                isDisplayReference = Convert.ToBoolean(reference),
                                pieces = Convert.ToInt32(pieces)
                            };
                            questionDatas.Add(puzzlequestion);
                            break;
                        default:
                            UnpublishedQuestion++;
                            continue;
                    }

                    Debug.Log("STATEMENT AUDIO: START");

                    quiz.TryGetValue("statementAudioFile", out object statementFile);
                    if (statementFile != null)
                    {
                        Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)statementFile;
                        UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                        UrlPlayerSound.TryGetValue("type", out object outputAudioType);
                        Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                        .GetReferenceFromUrl("gs://app-storage.example/QuestionStatement/" + Convert.ToString(outputSoundUrl) + "/audio-file")
                                                        .GetDownloadUrlAsync();
                        yield return new YieldTask(uriSoundTask);
                        // Only published questions of a known type are added to questionDatas, so
                        // the snapshot index i is shifted down by the number skipped so far. For
                        // example, if i is 3 and one earlier question was skipped, the entry is at
                        // index 2.
                        questionDatas[i - UnpublishedQuestion].questionAudio = uriSoundTask.Exception == null ? (uriSoundTask.Result.OriginalString + "$" + System.Convert.ToString(outputAudioType).Split('/')[1]) : "";
                    }

                    Debug.Log("STATEMENT AUDIO: END");

                    Debug.Log("question:" + questionDatas[i - UnpublishedQuestion]);

                    // These assignments reach the question just added by the switch, at the
                    // shifted index explained above.
                    questionDatas[i - UnpublishedQuestion].questionImgs = imageStatements.ToArray();
                    questionDatas[i - UnpublishedQuestion].questionVideos = videoStatements.ToArray();
                    questionDatas[i - UnpublishedQuestion].id_question = quizQuerysnapshot[i].Id;
                    questionDatas[i - UnpublishedQuestion].type = outputSoundType.ToString();
                    // The countdown in seconds is stored as a DateTime built from the default
                    // value. A countdown of 45 becomes 00:00:45 on that first date, so only the
                    // time part carries the value.
                    questionDatas[i - UnpublishedQuestion].time = new System.DateTime().AddSeconds(Convert.ToInt32(outputTime));
                    questionDatas[i - UnpublishedQuestion].pointsAddedForCorrectAnswer = Convert.ToInt32(outputPoint);
                    questionDatas[i - UnpublishedQuestion].questionText = outputStatement.ToString();
                    questionDatas[i - UnpublishedQuestion].feedbacks = feedbackDatas;

                    outputSoundType = null;
                    outputTime = null;
                    outputPoint = null;
                    outputStatement = null;
                }

            }
            Debug.Log("RandomQuestions");
            //Check if questions is not random

            if (!roundDatas[0].randomQuestions)
            {

                // When questions are not random and the game stores questionsOrder, the list is
                // rebuilt in that order. Only ids present among the loaded questions are kept, and
                // questions whose id is missing from the order list are left out of the result.
                // For example, order [q3, q1, q9] over loaded [q1, q2, q3] gives [q3, q1].
                intro.TryGetValue("questionsOrder", out object questionsOrder);
                if (questionsOrder != null)
                {
                    IEnumerable orderList = questionsOrder as IEnumerable;

                    List<QuestionData> orderedQuestionDatas = new List<QuestionData>();

                    int indexOrder = 0;

                    List<string> tempId = new List<string>();

                    foreach (object idOrder in orderList)
                    {

                        string cleanIdOrder = idOrder.ToString();

                        //Get each questionID available
                        if (questionDatas.Exists(x => x.id_question == cleanIdOrder))
                        {
                            tempId.Add(cleanIdOrder);
                        }
                    }

                    foreach (string id in tempId)
                    {

                        Debug.Log("<color=red>========== id : </color>" + id);

                        foreach (QuestionData question in questionDatas)
                        {

                            if (question.id_question == id)
                            {
                                orderedQuestionDatas.Insert(indexOrder, question);
                                Debug.Log("<color=red>true: </color>");
                            }
                        }
                        // Every id in tempId matched at least one loaded question, so an entry
                        // already exists at indexOrder by this point.
                        if (orderedQuestionDatas[indexOrder] == null) orderedQuestionDatas[indexOrder] = questionDatas[indexOrder];
                        indexOrder++;
                    }

                    questionDatas = orderedQuestionDatas;

                }


            }

            // Only the single round built here is stored. Intro data and questions all live in
            // allRoundData[0].
            roundDatas[0].questions = questionDatas.ToArray();
            q.loadedData.allRoundData = roundDatas;

        }

        loadingBar.Close();

        Debug.Log("---------------- FIN doGetQuizzData -----------------");
    }

    //GetQuiz
    private IEnumerator doGetQuiz(Course c, bool report = false)
    {
        // Loads the games of course c whose gameIsAvailableForKids flag is missing or true, with
        // their audio and cover URLs and a light question list. It orders them by c.quizOrder,
        // stores them in c.quizs and, unless report is true, shows the quiz list. DisplayQuizList
        // reads quizGame.currentCourse, so when report is false c should be that course, as
        // SelectCourse and QuitQuiz arrange.
        Debug.Log("---------------- CHARGEMENT doGetQuiz -----------------");

        loadingBar.Open();

        float nb = 0;

        Task<QuerySnapshot> queryTask = FirebaseSetup.db.Collection("Games").WhereEqualTo("courseId", c.id_cours).GetSnapshotAsync();

        yield return new YieldTask(queryTask);

        if (queryTask.IsCompleted)
        {

            QuerySnapshot quizQuerysnapshot = queryTask.Result;

            List<Quiz> quizs = new List<Quiz>();

            nb = quizQuerysnapshot.Count;

            for (int i = 0; i < nb; i++)
            {
                Dictionary<string, object> quizDico = quizQuerysnapshot[i].ToDictionary();
                quizDico.TryGetValue("gameIsAvailableForKids", out object visible);
                if (visible == null || Convert.ToBoolean(visible))
                {

                    quizDico.TryGetValue("name", out object name);
                    quizDico.TryGetValue("createdByUserId", out object createdByUserId);
                    quizDico.TryGetValue("introDescription", out object description);

                    // The game's own id field, when present, is a second key for matching entries
                    // of the course's gamesOrder. A missing id or pricing becomes an empty string.
                    quizDico.TryGetValue("id", out object order);
                    quizDico.TryGetValue("pricingCategory", out object pricing);
                    // introDescription is preferred, with the description field as the fallback.
                    if (description == null)
                    {
                        quizDico.TryGetValue("description", out description);
                    }
                    if (order == null) order = "";
                    if (pricing == null) pricing = "";
                    Quiz quiz = new Quiz
                    {
                        id_quiz = quizQuerysnapshot[i].Id,
                        name_quiz = name.ToString(),
                        id_admin = createdByUserId.ToString(),
                        description = description.ToString(),
                        id_Order = order.ToString(),
                        pricing = pricing.ToString()
                    };
                    quizDico.TryGetValue("audioFile", out object audioFile);
                    if (audioFile != null)
                    {
                        Dictionary<string, object> UrlPlayerSound = (Dictionary<string, object>)audioFile;
                        UrlPlayerSound.TryGetValue("id", out object outputSoundUrl);
                        UrlPlayerSound.TryGetValue("type", out object outputSoundType);
                        Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                        .GetReferenceFromUrl("gs://app-storage.example/Audio/" + Convert.ToString(outputSoundUrl) + "/audio")
                                                        .GetDownloadUrlAsync();
                        yield return new YieldTask(uriSoundTask);
                        quiz.urlSound = uriSoundTask.Exception == null ? (uriSoundTask.Result.OriginalString + "$" + System.Convert.ToString(outputSoundType).Split('/')[1]) : "";
                    }


                    quizDico.TryGetValue("coverImage", out object coverImage);
                    if (coverImage != null)
                    {
                        ((Dictionary<string, object>)coverImage).TryGetValue("id", out object coverUrl);

                        Task<Uri> uriSoundTask = FirebaseSetup.storage
                                                        .GetReferenceFromUrl("gs://app-storage.example/Images/" + Convert.ToString(coverUrl) + "/image")
                                                        .GetDownloadUrlAsync();
                        yield return new YieldTask(uriSoundTask);
                        quiz.urlImage = uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : "";
                    }




                    //GET DATA
                    Task<QuerySnapshot> queryTask2 = FirebaseSetup.db.Collection("Games").Document(quiz.id_quiz).Collection("Questions").GetSnapshotAsync();

                    // Each question gets only its points here, in plain QuestionData objects.
                    // SelectQuiz later replaces loadedData with the full version from
                    // doGetQuizzData.
                    yield return new YieldTask(queryTask2);
                    if (queryTask2.IsCompleted)
                    {
                        quiz.loadedData = new GameData();
                        QuerySnapshot quizQuerysnapshot2 = queryTask2.Result;

                        RoundData[] roundDatas = new RoundData[1];
                        QuestionData[] questionDatas = new QuestionData[quizQuerysnapshot2.Count];

                        roundDatas[0] = new RoundData();

                        for (int j = 0; j < quizQuerysnapshot2.Count; j++)
                        {
                            questionDatas[j] = new QuestionData();

                            Dictionary<string, object> quiz2 = quizQuerysnapshot2[j].ToDictionary();

                            quiz2.TryGetValue("points", out object outputPoint);
                            questionDatas[j].pointsAddedForCorrectAnswer = Convert.ToInt32(outputPoint);
                        }
                        roundDatas[0].questions = questionDatas;
                        quiz.loadedData.allRoundData = roundDatas;
                    }
                    quizs.Add(quiz);

                    // Progress is added only for visible games, as i / nb * 99 with i counted from
                    // zero.
                    loadingBar.SetValue(loadingBar.GetValue() + i / nb * 99);
                }
            }

            Quiz[] orderedQuizs = quizs.ToArray();

            // Games named in quizOrder come first, in that order, matched by either the document
            // id or the id field. The rest fill the remaining slots in query order. orderedQuizs
            // starts as a copy of quizs, and each placed game is set to null there so the
            // gap-filling pass only takes games not yet placed. For example, games [A, B, C] with
            // order [C, A] give [C, A, B].
            if (c.hasOrder)
            {
                Debug.Log("<color=red> ------------- quizz hasOrder  </color>");

                List<string> orderTemp = new List<string>(c.quizOrder);
                List<string> orderOk = new List<string>();

                foreach (string id in orderTemp)
                {
                    foreach (Quiz q in orderedQuizs)
                    {
                        if (q.id_Order == id || q.id_quiz == id)
                        {
                            orderOk.Add(id);
                        }
                    }
                }


                // Has the same length as the game list, so the slots left after the named games
                // hold the rest.
                Quiz[] orderedQuizs2 = new Quiz[orderedQuizs.Length];

                for (int i2 = 0; i2 < orderOk.Count; i2++)
                {
                    string id = orderOk[i2];
                    foreach (Quiz quiz in quizs)
                    {
                        if (id == quiz.id_quiz || id == quiz.id_Order)
                        {
                            orderedQuizs[quizs.IndexOf(quiz)] = null;

                            orderedQuizs2[i2] = quiz;
                            break;
                        }
                    }
                }

                for (int i = 0; i < orderedQuizs2.Length; i++)
                {
                    if (orderedQuizs2[i] == null)
                    {
                        for (int j = 0; j < orderedQuizs.Length; j++)
                        {
                            if (orderedQuizs[j] != null)
                            {
                                orderedQuizs2[i] = orderedQuizs[j];
                                orderedQuizs[j] = null;
                                break;
                            }
                        }
                    }
                }

                c.quizs = orderedQuizs2;
            }
            else
            {
                c.quizs = quizs.ToArray();
            }
        }

        // In report mode the games are only stored on the course and the visible lists stay as
        // they are.
        if (!report) yield return StartCoroutine(DisplayQuizList());

        loadingBar.SetValue(100);

        loadingBar.Close();
    }

    public void SelectCourse(Course pCourse)
    {
        // Records the course first, because DisplayQuizList reads it from quizGame.currentCourse
        // and QuitQuiz reloads it later.
        quizGame.currentCourse = pCourse;

        selectedCourseNameDisplay.text = quizGame.currentClass.name_class + " - " + pCourse.name_cours;

        StartCoroutine(doGetQuiz(pCourse));
    }

    /// <summary>
    /// Hides the course list root and shows the quiz list root, each four levels above its row
    /// parent. It then adds each game of the current course, skipping any game whose loaded data
    /// holds a classic question with no answers.
    /// </summary>
    private IEnumerator DisplayQuizList()
    {
        Debug.Log("---------------- CHARGEMENT DisplayQuizList -----------------");

        courseObjectsParent.parent.parent.parent.parent.gameObject.SetActive(false);
        quizObjectsParent.parent.parent.parent.parent.gameObject.SetActive(true);

        ClearQuizList();

        if (quizGame.currentCourse.quizs.Length != 0)
        {
            for (int i = 0; i < quizGame.currentCourse.quizs.Length; i++)
            {

                QuestionData[] quizQuestions = quizGame.currentCourse.quizs[i].loadedData.allRoundData[0].questions;

                bool show = true;
                foreach (QuestionData question in quizQuestions)
                {
                    if (question is QuestionClassicData && ((QuestionClassicData)question).answers.Length == 0)
                    {
                        show = false;
                        break;
                    }

                }

                if (show)
                {
                    AddQuiz(quizGame.currentCourse.quizs[i]);
                }


            }
        }
        Debug.Log("---------------- FIN DisplayQuizList -----------------");
        yield return null;
    }

    /// <summary>
    /// Uses the same pooling steps as AddClass. Set receives this manager along with the game.
    /// </summary>
    public void AddQuiz(Quiz pQuiz)
    {
        QuizElement clone = quizObjectPool.GetObject().GetComponent<QuizElement>();
        quizsElements.Add(clone);
        clone.transform.SetParent(quizObjectsParent);
        clone.transform.SetAsLastSibling();

        clone.transform.localScale = Vector3.one;

        clone.Set(pQuiz, this);
    }

    /// <summary>
    /// Same pattern as the other clear methods: create the list on the first call, otherwise return
    /// each element to the quiz pool.
    /// </summary>
    private void ClearQuizList()
    {
        Debug.Log("---------------- CHARGEMENT ClearQuizList -----------------");
        if (quizsElements == null)
        {
            quizsElements = new List<QuizElement>();
        }
        else
        {
            for (int i = 0; i < quizsElements.Count; i++)
            {
                quizObjectPool.ReturnObject(quizsElements[i].gameObject);
            }
            quizsElements.Clear();
        }
        Debug.Log("---------------- FIN ClearQuizList -----------------");
    }

    /// <summary>
    /// Must be started as a coroutine. Yielding the nested enumerator makes Unity run
    /// doGetQuizzData to its end before the quiz is handed to the controller, so LoadQuiz sees the
    /// full question data. The state machine then enters the quiz start state, the music switches
    /// to quiz music and the quiz panel is hidden.
    /// </summary>
    public IEnumerator SelectQuiz(Quiz pQuiz)
    {
        Debug.Log("WAIT");

        yield return doGetQuizzData(pQuiz, false);

        Debug.Log("FINISH");

        quizGame.currentQuiz = pQuiz;

        quizController.LoadQuiz(pQuiz);

        StateMachine.ChangeState(Initialize_Quiz_State);

        backgroundMusic.JoinQuizMusic();

        quizPanel.gameObject.SetActive(false);

        Debug.Log("CALLED");
    }

    public void QuitQuiz()
    {
        // Reloads the current course's games from Firestore and shows the quiz list again, then
        // restores the location track saved in Start.
        SelectCourse(quizGame.currentCourse);
        backgroundMusic.LeaveQuizMusic(localisationMusic);
    }
    //QUIZPATH------------------------
    public void BackToMenu()
    {
        // Leaves this scene through the shared scene selector.
        sceneSelector.LoadScene("Menu");
    }

    #endregion

    //TEST
    public void SelectQuiz()
    {
        // Builds a quiz straight from jsontest, bypassing Firestore and storage. Unlike the
        // coroutine overload, it changes neither quizGame.currentQuiz nor the music, and it leaves
        // the quiz panel as it is.
        Quiz quiz = new Quiz();

        quiz = JsonUtility.FromJson<Quiz>(jsontest);

        quizController.LoadQuiz(quiz);

        StateMachine.ChangeState(Initialize_Quiz_State);
    }
}
