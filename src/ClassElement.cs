/*
 * Menu entry for a class: it shows the class's name, image and sound, and on click passes the
 * class to the game manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClassElement : AMenuElement
{

    private Class currentClass;

    public void Set(Class pClass, QuizGameManager pQuizGameManager)
    {
        currentClass = pClass;
		Debug.Log(currentClass.name_class);

		Setup(pClass.name_class, pClass.urlImage, pClass.urlSound);

        button.onClick.AddListener(() =>
        {
            pQuizGameManager.SelectClass(currentClass);
        });
    }
}
