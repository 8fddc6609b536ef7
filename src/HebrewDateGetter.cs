using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A class to create a hebrew date object and treat the WWW request to obtain the correct date.
/// </summary>
public class HebrewDateGetter
{
    /// <summary>
    /// define the expected date;
    /// </summary>
    public DateTime date;

    /// <summary>
    /// Created with the Gregorian fields when the request is prepared; the response JSON later
    /// overwrites its fields in place.
    /// </summary>
    private DateObject currentDateObject;

    #region WWW request vars

    /// <summary>
    /// the base api url
    /// </summary>
    private string baseUrl = "https://www.hebcal.com/converter/?cfg=json&";

    private UnityWebRequest uwr;

    #endregion WWW request vars

    /// <summary>
    /// returns the current DateObject
    /// </summary>
    public DateObject HebrewDate { get => currentDateObject; }

    /// <summary>
    /// create an instance of this class by passing it a Gregorian date
    /// </summary>
    /// <param name="date"></param>
    public HebrewDateGetter(DateTime date)
    {
        this.date = date;

        PrepareRequest();
    }


    /// <summary>
    /// Prepare the WWW request with the Gregorian date the DateObject was constructed with
    /// </summary>
    /// <returns></returns>
    private UnityWebRequest PrepareRequest()
    {
        currentDateObject = new DateObject(date);

        // Example for 24 August 2021: "gy=2021&gm=8&gd=24&g2h=1" appended to the base url; month
        // and day are not zero-padded.
        string url = baseUrl + "gy=" + currentDateObject.gy + "&gm=" + currentDateObject.gm + "&gd=" + currentDateObject.gd + "&g2h=1";

        uwr = UnityWebRequest.Get(url);
        // Timeout in seconds; on expiry the request completes with an error result instead of
        // hanging the coroutine.
        uwr.timeout = 25;

        return uwr;
    }


    /// <summary>
    /// launches the web request
    /// </summary>
    /// <returns></returns>
    public IEnumerator SendRequest()
    {
        // The request is built once in the constructor, so each instance supports a single send.
        yield return uwr.SendWebRequest();
        TreatResponse();
    }


    /// <summary>
    /// used after the request is completed
    /// handles response state and saves correct values in handle
    /// </summary>
    private void TreatResponse()
    {
        // in case of connectivity problems or an HTTP error answer
        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(uwr.error);
        }
        else
        {
            // Only a successful answer with a body is parsed. Fields missing from the JSON keep
            // their previous values, so on failure hy, hm and hd stay at their defaults.
            if (uwr.downloadHandler.data != null)
            {
                JsonUtility.FromJsonOverwrite(uwr.downloadHandler.text,currentDateObject);
            }
            else
            {
                Debug.Log("No data");
            }
        }
    }
}


[Serializable]
public class DateObject
{
    //gy: 2021---gm: 8---gd: 24---hy: 5781---hm: "Av"---hd: 2
    public int gy;
    public int gm;
    public int gd;
    public int hy;
    public string hm;
    public int hd;

    private string day;

    public DateObject() { }
    public DateObject(DateTime dateTime)
    {
        gy = dateTime.Year;
        gm = dateTime.Month;
        gd = dateTime.Day;
        // Day name is formatted with the culture current at construction time.
        day = dateTime.ToString("dddd");
    }
    public string FormatDate()
    {
        // Example: hd 2, hm "Av", hy 5781 gives "2 Av 5781".
        return hd+" "+ hm + " " + hy;
    }

}
