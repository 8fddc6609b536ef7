/*
 * Switches a grid between a normal layout with constraint count 2 and an enlarged one with count
 * 1. The choice is stored in PlayerPrefs under the panel name followed by the quiz location.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClassDisplaySwitcher : MonoBehaviour
{
    [SerializeField] Button button;
    [SerializeField] GridLayoutGroup layout;
    [SerializeField] GameObject panel; 

    string location;

    private void Start()
    {
        location = PlayerPrefs.GetString("quiz_location");
        LoadDisplay();
        button.onClick.AddListener(ChangeDisplay);
    }

    private void ChangeDisplay()
    {
        // The current count selects the other layout: 1 goes back to normal and 2 goes to
        // enlarged. Any other count leaves the grid unchanged.
        switch (layout.constraintCount)
        {
            case 1: // Normal
                DoDisplay(1, 1, 1, 50, 2);
                break;
            case 2: // big
                DoDisplay(1.4f, 1.4f, 1.4f, -50, 1);
                break;
            default:
                break;
        }
    }

    public void LoadDisplay()
    {
       // A missing key reads as 0, which matches neither case, so the grid keeps the layout it has
       // in the scene.
       if(Getint(panel.name + location) == 1)
        {
            DoDisplay(1.4f, 1.4f, 1.4f, -50, 1);
        }
       else if (Getint(panel.name + location) == 2)
        {
            DoDisplay(1, 1, 1, 50, 2);
        }
    }

    private void DoDisplay(float scaleX, float scaleY, float scaleZ, int paddingTop, int row)
    {
        layout.constraintCount = row;
        layout.transform.localScale = new Vector3(scaleX, scaleY, scaleZ);
        layout.padding.top = paddingTop;
        // Every change is saved, so the layout persists for each panel and location pair.
        SetInt(panel.name + location, row);
    }

    /// <summary>
    /// Sets the normal layout without writing PlayerPrefs, so the stored choice still applies on
    /// the next LoadDisplay.
    /// </summary>
    public void SetDisplayToDefaultWithoutSaving()
    {
        layout.constraintCount = 2;
        layout.transform.localScale = new Vector3(1, 1, 1);
        layout.padding.top = 50;
    }

    void SetInt(string KeyName, int Value)
    {
        PlayerPrefs.SetInt(KeyName, Value);
    }

    int Getint(string KeyName)
    {
        return PlayerPrefs.GetInt(KeyName);
    }
}
