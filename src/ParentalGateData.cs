using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Firestore;
using CalleRo.Firebase;

/// <summary>
/// Serializable holder of each child's play-time data. pgChildDatas is the stored form; all runtime
/// edits go through pgChildList and reach the array only when Save copies it back.
/// </summary>
[System.Serializable]
public class ParentalGateData
{
    public PGChildData[] pgChildDatas; // array of children in one parent

    private List<PGChildData> pgChildList;
    private float defaultTimerValue;

    /// <summary>
    /// -1 means the last lookup found no child. SetCurrentPGChildData then appends instead of
    /// replacing.
    /// </summary>
    private int lastPGChildDataSelected = -1;

    public ParentalGateData()
    {
        pgChildList = new List<PGChildData>();
    }

    public void Init()
    {
        if (pgChildDatas != null && pgChildDatas.Length > 0)
        {
            // A list copy, so adding children does not touch the stored array until Save.
            pgChildList = new List<PGChildData>(pgChildDatas);

        }
        else
        {
            pgChildList = new List<PGChildData>();
        }

        // New children therefore start with a zero-second limit and zero remaining time.
        defaultTimerValue = 0;

        // Must run after pgChildList is built, since it matches against that list.
        VerifyData();
    }

    // if a new kid is added, this verify the data so that the parent gate pg retrieve the new kid
    void VerifyData()
    {
        if (Session.parent.childs != null && Session.parent.childs.Length > 0)
        {
            for (int i = 0; i < Session.parent.childs.Length; i++)
            {
                // Children are matched by id, so children already stored keep their timers and
                // only unknown ids are added.
                int index = pgChildList.FindIndex(x => x.id == Session.parent.childs[i].Id_joueur);

                if (index < 0)
                {
                    PGChildData pgChildData = new PGChildData(Session.parent.childs[i].Id_joueur, DateTime.Now, defaultTimerValue);
                    pgChildList.Add(pgChildData);
                }
                else
                {
                    // A negative limit is treated as unset and replaced by the default of zero.
                    if (pgChildList[index].timerMaxValue < 0)
                    {
                        pgChildList[index].timerMaxValue = defaultTimerValue;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Both values are set so a new limit applies at once rather than at the next day's reset.
    /// pIndex must be a valid list index.
    /// </summary>
    public void ReplaceTimerMaxValueAtIndex(int pIndex, float pNewTimer)
    {
        pgChildList[pIndex].timerMaxValue = pNewTimer;
        pgChildList[pIndex].remainingTime = pNewTimer;
    }

    public void Save()
    {
        pgChildDatas = pgChildList.ToArray();
    }

    /// <summary>
    /// retrieve the pgChildData of the current active child profile, we get it from our player instance
    /// </summary>
    public PGChildData GetCurrentPGChildData()
    {
        int index = -1;
        return GetPGChildDataByID(Session.player.Id_joueur, out index);
    }

    /// <summary>
    /// retreive the PGChildData with a given ID
    /// </summary>
    public PGChildData GetPGChildDataByID(string pID, out int index)
    {
        if (pgChildList != null)
        {
            for (int i = 0; i < pgChildList.Count; i++)
            {
                if (pID == pgChildList[i].id)
                {
                    // Remembered so a later SetCurrentPGChildData overwrites this slot.
                    lastPGChildDataSelected = i;
                    index = i;
                    return pgChildList[i];
                }
            }
        }
        else
        {
            Debug.LogWarning("something went wrong with the PGChildData list");
        }

        // A miss clears the selection, so a following SetCurrentPGChildData adds a new entry.
        lastPGChildDataSelected = -1;
        index = -1;
        return null;
    }


    /// <summary>
    /// replace the data of the last PGChildData selected
    /// </summary>
    public void SetCurrentPGChildData(PGChildData pPGChildData)
    {
        if (lastPGChildDataSelected > -1)
        {
            pgChildList[lastPGChildDataSelected] = pPGChildData;
        }
        else
        {
            pgChildList.Add(pPGChildData);
        }
    }
}

[System.Serializable]
public class PGChildData
{
    public string id;
    public DateTime lastLoginDate; // last day login the child played
    public float timerMaxValue; // max time in seconds allowed to a child before telling him to shut down by the PG
    public float remainingTime; // remaining time in seconds allowed to a child before telling him to shut down by the PG

    /// <summary>
    /// The limit and the remaining time start equal.
    /// </summary>
    public PGChildData(string id, DateTime lastLoginDate, float remainingTime)
    {
        this.id = id;
        this.lastLoginDate = lastLoginDate;
        this.remainingTime = remainingTime;
        this.timerMaxValue = remainingTime;
    }

    /// <summary>
    /// when this child data is selected
    /// </summary>
    public void Select()
    {
        // Only the calendar dates are compared. The first selection on a later day refills
        // remainingTime; selections on the same day keep what is left.
        if (DateTime.Compare(lastLoginDate.Date, DateTime.Now.Date) < 0)
        {
            lastLoginDate = DateTime.Now.Date;
            // reset
            remainingTime = timerMaxValue;
        }
    }

    public System.Collections.IEnumerator SaveData()
    {
        Dictionary<string, object> doc = new Dictionary<string, object>
    {
        { "lastLoginDate", lastLoginDate },
        { "timerMaxValue", timerMaxValue },
        { "remainingTime", remainingTime }
    };

        // MergeAll overwrites only these three fields and leaves the document's other fields as
        // they are.
        var task = FirebaseSetup.db.Collection("Users").Document(id).SetAsync(doc, SetOptions.MergeAll);
        yield return new YieldTask(task);
        
        if (task.IsFaulted || task.IsCanceled)
            Debug.LogError(string.Format("Updating child pg data with ID {0} failed: {1}", id, task.Exception));
        else
            Debug.Log(string.Format("Updated child pg data with ID: {0}.", id));
    }
}
