/*
 * Loads news articles from Firestore into a carousel of pooled panels. CheckNews reads the
 * updatedAt field of the first course matching a fixed classroom id. Only when that value differs
 * from the one stored in PlayerPrefs does it store the new value and start DoGetNews. DoGetNews
 * queries the games of a fixed course and resolves each game's intro audio and PDF download URLs
 * from Cloud Storage one after another. It fills one panel per game and shows the first. NextPanel
 * and LastPanel step through the panels with wrap-around by toggling each panel's Canvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Extensions;
using Firebase.Firestore;
using CalleRo.Firebase;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActualityHandler : MonoBehaviour
{
    [Header("Pool")]
    [SerializeField]
    private SimpleObjectPool panelPool;

    [SerializeField]
    private List<GameObject> panelsFromPool;
    
    [Space(5f)]
    [Header("UI")]
    [SerializeField]
    private GameObject Actualitypanel;

    [SerializeField]
    private GameObject loadingActuality;

    [SerializeField]
    private GameObject actualityLeftArrow;
    
    [SerializeField]
    private GameObject actualityRightArrow;

    [SerializeField]
    private GameObject tutorialPanel;

    private const string NEWS_CLASS_ID = "HBqpOXKBkW56JFZ69jgz";

    private const string NEWS_COURSE_ID = "WYVmCzZreh0R5QjgakHL";

    /// <summary>
    /// PlayerPrefs key holding the last seen update time; matching it is how a repeated download is
    /// skipped.
    /// </summary>
    private const string NEWS_PLAYERPREFS = "NewsUpdateTime";

    /// <summary>
    /// Set when DoGetNews finishes, whether or not any news was found; OpenActualityPanel reads it.
    /// </summary>
    private bool doneLoadingNews;

    private int currentPanel = 0;

    private string updateTime;


    public void CheckNews()
    {
        // No check runs while the tutorial panel is active in the hierarchy.
        if (!tutorialPanel.gameObject.activeInHierarchy)
            StartCoroutine(DoCheckNews());
    }

    IEnumerator DoCheckNews()
    {     
        Debug.Log("---------------- Check News -----------------");
        //check if theres an update
        YieldTask checkTask = new YieldTask(FirebaseSetup.db.Collection("Courses")
            .WhereEqualTo("classroomId", NEWS_CLASS_ID).GetSnapshotAsync());
        // YieldTask wraps the Firestore task so the coroutine can yield on it, and the cast gives
        // typed access to the result afterwards.
        var updateTimeTask = (Task<QuerySnapshot>)checkTask.Task;
        yield return checkTask;
        
        // Only a task that completed without fault or cancellation is read. Otherwise the stored
        // time is left unchanged and no load starts.
        if (updateTimeTask.IsCompleted && !updateTimeTask.IsFaulted && !updateTimeTask.IsCanceled)
        {
            // Only the first matching document is read.
            Dictionary<string, object> values = updateTimeTask.Result[0].ToDictionary();
            
            values.TryGetValue("updatedAt", out object value);
            updateTime = value.ToString();

            //different than local Update time
            if (PlayerPrefs.GetString(NEWS_PLAYERPREFS,"") != updateTime)
            {
                // The new time is stored before the download starts, so a later check that sees
                // the same time does not reload.
                PlayerPrefs.SetString(NEWS_PLAYERPREFS,updateTime);
                StartCoroutine(DoGetNews());
            }
        }
        Debug.Log("---------------- FIN DoCheckNews -----------------");

        yield return null;
    }
    
    IEnumerator DoGetNews()
    {
        Debug.Log("---------------- CHARGEMENT doGetNews -----------------");
        
        loadingActuality.SetActive(true);
        Actualitypanel.SetActive(true);
        
        // nb holds the document count, and the loop below compares the int index against it.
        float nb = 0;
        
        //get news
        YieldTask getNewsTask = new YieldTask(FirebaseSetup.db.Collection("Games")
            .WhereEqualTo("courseId", NEWS_COURSE_ID).GetSnapshotAsync());
        var newsTask = (Task<QuerySnapshot>)getNewsTask.Task;
        yield return getNewsTask;
        
        if (newsTask.IsCompleted)
        {
            QuerySnapshot quizQuerysnapshot = newsTask.Result;
            nb = quizQuerysnapshot.Count;
            
            // no news, just close
            if (nb == 0)
            {
                loadingActuality.SetActive(false);
                Actualitypanel.SetActive(false);
                doneLoadingNews = true;
                yield break;
            }

            //iterate with number of news
            for (int i = 0; i < nb; i++)
            {
                Dictionary<string, object> quizDico = quizQuerysnapshot[i].ToDictionary();
                quizDico.TryGetValue("name", out object name);
                string title = name.ToString();

                // introDescription is preferred; description is the fallback when that key is
                // missing or null.
                quizDico.TryGetValue("introDescription", out object description);
                if (description == null)
                    quizDico.TryGetValue("description", out description);
                string displayDescription = description.ToString();
                
                quizDico.TryGetValue("gameIntroMediaFiles", out object gameIntroMediaFilesObject);
                var gameIntroMediaFiles = (List<object>)gameIntroMediaFilesObject;

                var images = new List<string>();
                var videos = new List<string>();

                if(gameIntroMediaFiles != null)
                {
                    // Each media entry is a map with url and type. Types other than image and
                    // video are dropped.
                    foreach (Dictionary<string, object> imgItem in gameIntroMediaFiles)
                    {
                        imgItem.TryGetValue("url", out object url);
                        imgItem.TryGetValue("type", out object type);
                        
                        Debug.Log($"<color=red>========== type 1 : </color>{type.ToString()}");
                        switch (type.ToString())
                        {
                            case "image":
                                images.Add(url.ToString());
                                break;
                            case "video":
                                videos.Add(url.ToString());
                                break;
                            default:
                                break;
                        }
                    }
                }

                RoundData outputAnswer = new RoundData();
                
                Debug.Log("QUIZ INTRO AUDIO: START");
                quizDico.TryGetValue("introAudio", out object introAudioObject);
                if (introAudioObject != null)
                {
                    // The storage path is built from the entry's id. Each lookup is awaited before
                    // the next game is read, so loading time grows with the number of games that
                    // have audio.
                    Dictionary<string, object> sound = (Dictionary<string, object>)introAudioObject;
                    sound.TryGetValue("id", out object audioIntroid);
                    sound.TryGetValue("type", out object newSoundType);

                    YieldTask getSoundURLIntro = new YieldTask(FirebaseSetup.storage
                        .GetReferenceFromUrl("gs://kids-app-prod.example/Audio/" + Convert.ToString(audioIntroid) + "/audio")
                        .GetDownloadUrlAsync());
                    var uriSoundTask = (Task<Uri>)getSoundURLIntro.Task;
                    yield return getSoundURLIntro;

                    Debug.Log("URL AUDIO INTRO: " + (uriSoundTask.Exception == null ? uriSoundTask.Result.OriginalString : ""));

                    // The sound URL gets "$" plus the part of the entry's type after its first
                    // slash; for example, type "audio/mpeg" gives the download URL + "$mpeg". A
                    // failed lookup leaves an empty string.
                    outputAnswer.urlSound = uriSoundTask.Exception == null
                        ? uriSoundTask.Result.OriginalString + "$" + Convert.ToString(newSoundType).Split('/')[1]
                        : "";
                }

                Debug.Log("QUIZ INTRO AUDIO: END");
                
                Debug.Log("QUIZ INTRO PDF: START");
                string IntroPDFURL = "";

                quizDico.TryGetValue("introPDF", out object pdfIntroObject);
                quizDico.TryGetValue("introPDFURL", out object introPDFURL);
                
                // An introPDF storage entry wins over a plain introPDFURL; with neither, urlpdf is
                // not set.
                if (pdfIntroObject != null)
                {
                    Dictionary<string, object> pdf = (Dictionary<string, object>)pdfIntroObject;
                    pdf.TryGetValue("id", out object pdfIntroid);
                    pdf.TryGetValue("type", out object pdfIntroType);

                    YieldTask getPdfURLIntro = new YieldTask(FirebaseSetup.storage
                        .GetReferenceFromUrl("gs://kids-app-prod.example/PDF/" + Convert.ToString(pdfIntroid) + "/pdf")
                        .GetDownloadUrlAsync());
                    var uriPdfTask = (Task<Uri>)getPdfURLIntro.Task;
                    yield return getPdfURLIntro;

                    // A failed lookup gives an empty PDF URL, which is still assigned.
                    IntroPDFURL = uriPdfTask.Exception == null ? uriPdfTask.Result.OriginalString : "";
                    
                    outputAnswer.urlpdf = IntroPDFURL;
                    
                }
                else if (introPDFURL != null)
                {
                    IntroPDFURL = $"{introPDFURL.ToString()}";
                    
                    outputAnswer.urlpdf = IntroPDFURL;
                    
                    Debug.Log("URL PDF INTRO: " + introPDFURL.ToString());
                }
                

                Debug.Log("QUIZ INTRO PDF: END");
                

                outputAnswer.images = images.ToArray();
                outputAnswer.videos = videos.ToArray();
                outputAnswer.name = title;
                
                GameObject newPanel = null;
                // add to the articles

                newPanel = panelPool.GetObject();

                newPanel.GetComponent<ActualityPanel>().SetPanel(outputAnswer, displayDescription);
                
                newPanel.transform.SetParent(Actualitypanel.transform);
                // Each new panel is moved before the earlier ones, so sibling order is the reverse
                // of query order while panelsFromPool keeps query order.
                newPanel.transform.SetAsFirstSibling();
                newPanel.GetComponent<RectTransform>().offsetMin = new Vector2(20,20);
                newPanel.GetComponent<RectTransform>().offsetMax = new Vector2(-20,-20);
                newPanel.GetComponent<RectTransform>().localScale = new Vector3(1,1,0);
                
                panelsFromPool.Add(newPanel);
            }
        }
        
        // One frame is yielded before the first panel is made visible.
        yield return null;
        
        // Only panel 0 is made visible here; NextPanel and LastPanel toggle the others.
        panelsFromPool[0].GetComponent<Canvas>().enabled = true;
        
        loadingActuality.SetActive(false);

        // The arrows appear only when there is more than one panel to step through.
        if (panelsFromPool.Count == 1)
        {
            actualityLeftArrow.gameObject.SetActive(false);
            actualityRightArrow.gameObject.SetActive(false);
        }
        else
        {
            actualityLeftArrow.gameObject.SetActive(true);
            actualityRightArrow.gameObject.SetActive(true);
        }

        doneLoadingNews = true;
    }

    public void NextPanel()
    {
        // hide old
        panelsFromPool[currentPanel].GetComponent<Canvas>().enabled = false;
        
        // next
        currentPanel++;

        // Example: with 3 panels, NextPanel from index 2 wraps to 0.
        if (currentPanel >= panelsFromPool.Count)
        {
            currentPanel = 0;
        }

        //show current
        panelsFromPool[currentPanel].GetComponent<Canvas>().enabled = true;
    }
    
    public void LastPanel()
    {
        // hide old
        panelsFromPool[currentPanel].GetComponent<Canvas>().enabled = false;
        
        // last
        currentPanel--;

        // Example: with 3 panels, LastPanel from index 0 wraps to 2.
        if (currentPanel < 0)
        {
            currentPanel = panelsFromPool.Count - 1;
        }
        
        //show current
        panelsFromPool[currentPanel].GetComponent<Canvas>().enabled = true;
    }

    public void OpenActualityPanel()
    {
        // Until loading has finished, opening starts the download instead of fading the panel in.
        if (doneLoadingNews)
        {
            Actualitypanel.GetComponent<FadeEffect>().Show(true);
        }
        else
        {
            StartCoroutine(DoGetNews());
        }
    }
}
