/*
 * Banner handler for ads. It parses the request's JSON array into Pub entries and drops those
 * outside their start-to-end window at the current UTC time. It rotates the rest with the base
 * class's no-repeat random pick and opens the details panel for the ad on screen.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PubHandler : AInfoElementHandler
{
    [Serializable]
    private class Pub
    {
        public int id_pub;
        public string name_pub;
        public string banniere_pub;
        public string date_debut_pub;
        public string date_fin_pub;
        public string url_pub;
    }

    private List<Pub> pubs;

    private List<Pub> pubsQueue;

    private Pub selected;

    protected override void Success()
    {
        // The raw array is wrapped under an "Items" key before parsing.
        Pub[] pubArray = JsonHelper.FromJson<Pub>("{\"Items\":" + getRequest.ReceivedData + "}");

        pubs = new List<Pub>(pubArray);
        Success_Base();
    }

    protected override void SortList()
    {
        DateTime now = DateTime.UtcNow;

        for (int i = 0; i < pubs.Count; i++)
        {
            DateTime startDate = DateTime.Parse(pubs[i].date_debut_pub);
            DateTime endDate = DateTime.Parse(pubs[i].date_fin_pub);

            if (!DateTimeUtility.IsBewteenTwoDates(now, startDate, endDate))
            {
                pubs.RemoveAt(i);
                i--;
            }
        }
    }

    public override void SelectElement()
    {
        // With no ads left after filtering, nothing is displayed and selected stays null, so
        // OnClick does nothing.
        if (pubs != null && pubs.Count > 0)
        {
            selected = this.SelectElement(pubs, ref pubsQueue);
            Display(selected.name_pub, selected.banniere_pub);
        }
    }

    public override void OnClick()
    {
        if(selected != null)
        {
            OpenDetailsPanel(selected.name_pub, selected.date_debut_pub, selected.date_fin_pub, selected.url_pub);
        }
    }
}
