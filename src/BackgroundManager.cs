/*
 * Applies the location-specific background sprites, picked from the "quiz_location" player
 * preference, to the class, course and quiz screens when the scene starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundManager : MonoBehaviour
{
    [SerializeField] private Image[] classeBackgrounds;
    [SerializeField] private Image[] courseBackgrounds;
    [SerializeField] private Image[] quizBackgrounds;

    private void Start()
    {
        var bg_name = PlayerPrefs.GetString("quiz_location");
        // Each sprite path is the stored location plus a screen suffix. Resources.Load returns
        // null when no such sprite exists, and that null is then assigned to every image in the
        // group.
        var sprite1 = Resources.Load<Sprite>(@"img/quiz/background/"+bg_name + "_classe");
        var sprite2 = Resources.Load<Sprite>(@"img/quiz/background/"+bg_name + "_course");
        var sprite3 = Resources.Load<Sprite>(@"img/quiz/background/"+bg_name + "_quiz");
        for (int i = 0; i < classeBackgrounds.Length; i++)
        {
            classeBackgrounds[i].sprite = sprite1;
        }
        for (int i = 0; i < courseBackgrounds.Length; i++)
        {
            courseBackgrounds[i].sprite = sprite2;
        }
        for (int i = 0; i < quizBackgrounds.Length; i++)
        {
            quizBackgrounds[i].sprite = sprite3;
        }
    }
}
