/*
 * Fetches a list of items for a banner, lets a subclass parse and filter it, and shows one item at
 * a time in the banner. Start sends the request once, and every failure resends it from Retry, so
 * attempts repeat until one succeeds. On success the subclass parses the data and calls
 * Success_Base, which runs SortList and then SelectElement. The generic SelectElement draws items
 * at random without repeats until each item has been shown once, then refills its queue. Display
 * fills the banner text and image, and OpenDetailsPanel fills a separate details view for the item
 * on screen, reusing the sprite the banner already downloaded.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class AInfoElementHandler : MonoBehaviour
{
    [SerializeField] protected Request getRequest;

    [SerializeField]
    [Header("UI")]
    protected ImageDownloader banner;
    [SerializeField] protected TextMeshProUGUI txt;
    [SerializeField] protected Button button;
    [SerializeField]
    [Space(5f)]
    protected MovingBanner movingBanner;

    [SerializeField]
    [Header("Details UI")]
    private GameObject detailsPanel;
    [SerializeField] private Image detailsImage;
    [SerializeField] private TextMeshProUGUI detailsTitleText;
    [SerializeField] private TextMeshProUGUI detailsDateText;
    [SerializeField] private Button openUrlButton;

    private LanguageManager languageManager;

    protected abstract void Success();

    protected abstract void SortList();
    
    public abstract void SelectElement(); //select what to display in the banner
    
    public abstract void OnClick(); //opens up details for the banner
    
    private void Start()
    {
        languageManager = ServiceLocator.GetService<LanguageManager>();

        // Listeners are cleared first so that a request object wired elsewhere calls only this
        // component's Success and Retry.
        getRequest.RemoveAllListener();
        getRequest.AddSuccessListener(Success);
        getRequest.AddFailListener(Retry);
        getRequest.Prepare("");
        getRequest.Send();

        // The button is optional; Unity's object-to-bool conversion is false when none is assigned
        // or it was destroyed.
        if (button == true)
        {
            button.onClick.AddListener(OnClick);
        }
    }

    private void Retry()
    {
        Debug.Log("Failed loading elements, retry !");
        getRequest.Prepare("");
        getRequest.Send();
    }

    /// <summary>
    /// Subclasses call this from their Success after filling their list, so filtering always runs
    /// before the first pick.
    /// </summary>
    protected void Success_Base()
    {
        SortList();
        SelectElement();
    }

    /// <summary>
    /// Select an element from a list of element.
    /// <para>Removes this elements from queue</para>
    /// <para>then refill queue when queue is empty. </para>
    /// </summary>
    /// <param name="pBaseList">The complete list of element to select from.</param>
    /// <param name="pQueueList">The queueList that will filled and emptied.</param>
    /// <returns></returns>
    protected T SelectElement<T>(List<T> pBaseList, ref List<T> pQueueList)
    {
        // The queue refills from a copy of the base list when it is missing or empty. Example:
        // with 3 items, the first call copies all 3 and removes one, two more calls empty the
        // queue, and the fourth call refills it. Because the queue is passed by ref, the caller's
        // field receives the new list. The shown callers check that the base list is non-empty
        // first.
        if (pQueueList == null || pQueueList.Count == 0)
        {
            pQueueList = new List<T>(pBaseList);
        }

        // The int overload of Random.Range excludes its upper bound, so index stays in 0..Count-1.
        int index = UnityEngine.Random.Range(0, pQueueList.Count);

        var element = pQueueList[index];

        pQueueList.RemoveAt(index);

        return element;
    }

    protected void Display(string pText, string pImageUrl)
    {
        if (txt == true)
        {
            if (!string.IsNullOrEmpty(pText))
            {
                txt.gameObject.SetActive(true);
                txt.text = pText;
                RTLChecker.CheckIfRTL(txt);
            }
            else
            {
                txt.text = "";
                txt.gameObject.SetActive(false);
            }
        }

        if (banner == true)
        {
            if (!string.IsNullOrEmpty(pImageUrl))
            {
                banner.gameObject.SetActive(true);
                banner.SetImage(pImageUrl);
            }
            else
            {
                banner.gameObject.SetActive(false);
            }
        }

        if (movingBanner == true)
        {
            movingBanner.Move();
        }
    }

    protected void OpenDetailsPanel(string pName, string pStartDate, string pEndDate, string pUrl)
    {
        // The details image shows whatever sprite the banner currently holds, so the image matches
        // the last Display call.
        detailsImage.sprite = banner.CurrentSprite;
        detailsImage.preserveAspect = true;

        if (!string.IsNullOrEmpty(pName))
        {
            detailsTitleText.gameObject.SetActive(true);
            detailsTitleText.text = pName;
        }
        else
        {
            detailsTitleText.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(pUrl))
        {
            openUrlButton.gameObject.SetActive(true);
            // Earlier listeners are removed so a click opens only the URL of the item being shown,
            // not those of items opened before.
            openUrlButton.onClick.RemoveAllListeners();
            openUrlButton.onClick.AddListener(()=> { Application.OpenURL(pUrl); });
        }
        else
        {
            openUrlButton.gameObject.SetActive(false);
        }

        // Both dates are parsed with the current culture, and a string that does not parse throws
        // here before the panel is shown.
        DateTime startDate = DateTime.Parse(pStartDate);
        DateTime endDate = DateTime.Parse(pEndDate);

        string dateString = "";
        // Example: equal start and end dates show one short date, while different dates are both
        // passed into the "date_from_to" text.
        if (DateTime.Compare(startDate, endDate) != 0)
        {
            dateString = languageManager.GetText("date_from_to", startDate.ToShortDateString(),
                                                                    endDate.ToShortDateString());
        }
        else
        {
            dateString = startDate.ToShortDateString();
        }

        detailsDateText.text = dateString;

        detailsPanel.SetActive(true);
    }
}
