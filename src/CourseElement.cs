/*
 * Menu entry for a course: it shows the course's name, image and sound, and on click passes the
 * course to the game manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class CourseElement : AMenuElement
{
    private Course currentCourse;

    public void Set(Course pCourse, QuizGameManager pQuizGameManager)
    {
        currentCourse = pCourse;
		Debug.Log(pCourse);

		Setup(pCourse.name_cours, pCourse.urlImage, pCourse.urlSound);

        button.onClick.AddListener(() =>
        {
            pQuizGameManager.SelectCourse(currentCourse);
        });
    }
}
