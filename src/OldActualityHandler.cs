/*
 * Shows a list of News entries one at a time, with previous and next buttons, a title, an image or
 * video viewer, and a button that opens the current entry's URL. Start fills the list with one
 * built-in entry and shows it. Success replaces the list with parsed JSON and filters it by date.
 * Retry fills two built-in entries when Session.offline is set and resends the request otherwise,
 * then shows entry 0. index is the cursor shared by Display, the buttons and visitUrl.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OldActualityHandler : MonoBehaviour
{
    [System.Serializable]
    private class News
    {
        public int id_actu;
        public string name_actu;
        public string banniere_actu;
        public string date_debut_actu;
        public string date_fin_actu;
        public string url_actu;

        public News(string name_actu, string banniere_actu, string url_actu)
        {
            this.name_actu = name_actu;
            this.banniere_actu = banniere_actu;
            this.url_actu = url_actu;
        }
    }

    [SerializeField]
    private Request getRequest;

    [SerializeField]
    [Header("UI")]
    private Button LeftButton;
    [SerializeField]
    private Button RightButton;
    [SerializeField]
    private Button goToUrl;
    [SerializeField]
    private TextMeshProUGUI Title;

    [SerializeField]
    private VideoHandler videoHandler;
    [SerializeField]
    private ImageDownloader imageDownloader;

    private List<News> news;
    private int index;

    private void Start()
    {
        news = new List<News>(){ new News("Découvre Safety Action", "Bannière video test", "https://www.youtube.com/watch?v=srzBcUt79sA") { id_actu = 2, date_debut_actu = "01/01/2021", date_fin_actu = "31/12/2021" } };

        Display(news[0]);

        LeftButton.onClick.AddListener(PreviousNews);
        RightButton.onClick.AddListener(NextNews);
        goToUrl.onClick.AddListener(visitUrl);
    }

    private void Display(News n)
    {
        // A button is enabled only when a neighbour exists. Example: with 3 entries, index 0
        // disables left and enables right, and index 2 disables right.
        LeftButton.interactable = index > 0;
        RightButton.interactable = news.Count > index + 1;

        Title.text = n.name_actu;

        // The URL's ending picks the viewer: .png, .jpg or .jpeg load as an image, and any other
        // non-empty URL plays as video. An empty URL leaves both viewers as they were.
        if(n.url_actu.EndsWith(".png") || n.url_actu.EndsWith(".jpg") || n.url_actu.EndsWith(".jpeg"))
        {
            imageDownloader.gameObject.SetActive(true);
            videoHandler.gameObject.SetActive(false);

            imageDownloader.SetImage(n.url_actu);
        }
        else if(!n.url_actu.Equals(""))
        {
            videoHandler.gameObject.SetActive(true);
            imageDownloader.gameObject.SetActive(false);

            videoHandler.SetURL(n.url_actu);
            videoHandler.PlayVideo();
        }
    }

    private void NextNews()
    {
        // The bounds check mirrors the button state, and the pre-increment moves the cursor before
        // the entry is read.
        if(news.Count <= index + 1)
            return;
        else
            Display(news[++index]);
    }

    private void PreviousNews()
    {
        // The cursor is moved back before the entry is read.
        if(index <= 0)
            return;
        else
            Display(news[--index]);
    }

    private void visitUrl()
    {
        Application.OpenURL(news[index].url_actu);
    }

    private void Success()
    {
        News[] newsArray = JsonHelper.FromJson<News>("{\"Items\":" + getRequest.ReceivedData + "}");

        news = new List<News>(newsArray);
        SortList();
    }

    private void Retry()
    {
        Debug.Log("RETRY");

        if (Session.offline)
        {
            Debug.Log("OFFLINE");

            news = new List<News>();
            news.Add(new News("Image test", "Bannière image test", "url") { id_actu = 1, date_debut_actu = "01/01/2021", date_fin_actu = "31/12/2021"});
            news.Add(new News("Video test", "Bannière video test", "url") { id_actu = 2, date_debut_actu = "01/01/2021", date_fin_actu = "31/12/2021"});
        }
        else
        {
            Debug.Log("Failed loading elements, retry !");
            getRequest.Prepare("");
            getRequest.Send();
        }

        // Both branches end by showing entry 0. In the online branch that is the list held before
        // the resend.
        Display(news[0]);
    }

    private void SortList()
    {
        System.DateTime now = System.DateTime.UtcNow;

        // Out-of-date entries are removed in place, with i stepping back after each removal so the
        // following entry is still checked.
        for (int i = 0; i < news.Count; i++)
        {
            System.DateTime startDate = System.DateTime.Parse(news[i].date_debut_actu);
            System.DateTime endDate = System.DateTime.Parse(news[i].date_fin_actu);
            if (!DateTimeUtility.IsBewteenTwoDates(now, startDate, endDate))
            {
                news.RemoveAt(i);
                i--;
            }
        }
    }
}
