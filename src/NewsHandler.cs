/*
 * Banner handler for news. It parses the request's JSON array into News entries and keeps those
 * whose start and end dates enclose the current UTC time. It then rotates through them with the
 * base class's no-repeat random pick. CheckBirthday adds one birthday entry to both the list and
 * the queue on the player's birthday and removes it on other days.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class NewsHandler : AInfoElementHandler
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

    [Header("Birthday")]
    [SerializeField]
    private GameObject birthdayObject;

    private List<News> news;

    private List<News> newsQueue;

    private News selected;

    private News birthdayNews;

    protected override void Success()
    {
        // The raw array is wrapped in an object under an "Items" key before parsing.
        News[] newsArray = JsonHelper.FromJson<News>("{\"Items\":" + getRequest.ReceivedData + "}");

        news = new List<News>(newsArray);
        Success_Base();
    }

    protected override void SortList()
    {
        DateTime now = DateTime.UtcNow;

        // After a removal, i steps back so the next entry is not skipped. Example: removing entry
        // 1 of 3 moves the old entry 2 to index 1, which the loop checks next.
        for (int i = 0; i < news.Count; i++)
        {
            DateTime startDate = DateTime.Parse(news[i].date_debut_actu);
            DateTime endDate = DateTime.Parse(news[i].date_fin_actu);

            if (!DateTimeUtility.IsBewteenTwoDates(now, startDate, endDate))
            {
                news.RemoveAt(i);
                i--;
            }
        }
    }

    public override void SelectElement()
    {
        if (news != null && news.Count > 0)
        {
            selected = this.SelectElement(news, ref newsQueue);
            // The pick is kept in selected so that OnClick opens the details for what is on
            // screen.
            Display(selected.name_actu, selected.banniere_actu);
        }
    }

    public override void OnClick()
    {
        if (selected != null)
        {
            OpenDetailsPanel(selected.name_actu, selected.date_debut_actu, selected.date_fin_actu, selected.url_actu);
        }
    }

    public void CheckBirthday()
    {
        // Compares UTC today's day and month with the birthday's.
        DateTime today = DateTime.UtcNow.Date;
        DateTime birthday = Session.player.GetBirthdayDate();

        if (today.Month == birthday.Month && today.Day == birthday.Day)
        {
            birthdayObject.SetActive(true);
            Debug.Log("Happy Birthday !");

            if(birthdayNews == null)
            {
                // The birthday entry is created once and reused, so Contains and Remove find the
                // same instance on later checks.
                birthdayNews = new News
                    (
                        "Happy Birthday !",
                        "",
                        "http://kefisrael.com/2011/03/10/comment-fete-t-on-les-anniversaires-en-israel/"
                    ) { date_debut_actu = today.ToString("yyyy-MM-dd"), date_fin_actu = today.ToString("yyyy-MM-dd") };
            }

            // Already in the rotation from an earlier check, so it is not added twice.
            if (news.Contains(birthdayNews))
                return;
            news.Add(birthdayNews);

            if(newsQueue == null)
            {
                newsQueue = new List<News>();
            }
            // It goes into the queue too, so it can be drawn before the queue next refills.
            newsQueue.Add(birthdayNews);

            //Display if first
            if (news.Count == 1)
            {
                SelectElement();
            }
        }
        else
        {
            birthdayObject.SetActive(false);

            if(news != null)
            {
                // Remove does nothing when the entry is absent, including before birthdayNews has
                // been created.
                news.Remove(birthdayNews);
            }

            if(newsQueue != null)
            {
                newsQueue.Remove(birthdayNews);
            }
        }
    }
}
