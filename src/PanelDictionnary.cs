using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class controls menu panel switch,
/// init allow them to retrieve themselve, which becomes the first require step
/// then return only known object upon request
/// it acts as a callback system
/// </summary>
public class PanelDictionnary : MonoBehaviour
{
    [SerializeField]
    private List<FadeEffect> panels;

    [SerializeField]
    private List<AutoStart> autoStarts;

    /// <summary>
    /// Stack of indices into panels, with the most recently opened on top; index 0 is pushed at
    /// start as already open.
    /// </summary>
    private Stack<int> openedIndex;

    private void Awake()
    {
        openedIndex = new Stack<int>();
        openedIndex.Push(0);

        ServiceLocator.AddService<PanelDictionnary>(gameObject);
    }
    
    public void Open(FadeEffect fadeEffect)
    {
        int index = panels.IndexOf(fadeEffect);

        // Unknown panels and panels already on the stack are ignored, which also stops auto-start
        // cycles from recursing forever.
        if (index == -1 || IsOpen(index))
            return;

        panels[index].Show(true);

        openedIndex.Push(index);
        Debug.Log("open: " + panels[index].name);
        debug();

        //check autostart
        List<AutoStart> autostartList = autoStarts.FindAll(autoStarts => autoStarts.Started.Equals(fadeEffect));

        // Auto-start panels open right after their trigger and are pushed above it, so a single
        // Close removes the auto-started one first.
        foreach (AutoStart autostart in autostartList)
            Open(autostart.ToAutoStart);

    }


    public void Close()
    {
        if (openedIndex.Count==0)
            return;

        // Closes only the top panel, which is the most recently opened one, not necessarily a
        // given panel.
        int index = openedIndex.Pop();

        panels[index].Show(false);
        Debug.Log("close: " + panels[index].name);
        debug();


    }

    public void CloseAll()
    {
        // The count is captured first because each Close shrinks the stack; this also pops the
        // initial index 0.
        int i = openedIndex.Count;

        for (int count=0; count < i; count++)
        {
            Close();
            Debug.Log("index: " + count);
        }
    }


    private void debug()
    {
        string str = "";

        foreach (int index in openedIndex)
        {
            str += " "+index.ToString();
        }

        Debug.Log ("List:"+ str);
    }

    public void Switch(FadeEffect fadeEffect)
    {
        Debug.Log("Switch");
        Close();
        Open(fadeEffect);
    }

    public void SwitchAll(FadeEffect fadeEffect)
    {
        Debug.Log("Switch All");
        CloseAll();
        Open(fadeEffect);
    }

    private bool IsOpen(int index)
    {
        return openedIndex.Contains(index);
    }

    /// <summary>
    /// class to handle multiple menu opening at once
    /// example: when main menu load and monster toggle opens
    /// </summary>

    [System.Serializable]
    private class AutoStart
    {
        public FadeEffect Started;

        public FadeEffect ToAutoStart;
    }

}
