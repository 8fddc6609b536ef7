/*
 * Serializable tree of the quiz catalogue: a QuizGame holds classes, each Class holds courses, and
 * each Course holds quizzes. A Quiz can carry its loaded GameData. The current fields point at the
 * class, course and quiz being browsed, taken from that tree.
 */
using System;

/// <summary>
/// The classes of a location and the class, course and quiz the child is browsing.
/// </summary>
[Serializable]
public class QuizGame
{
    public Class[] classes;
    public Class currentClass;
    public Course currentCourse;
    public Quiz currentQuiz;
}

[Serializable]
public class Class
{
    public string id_class;
    public string name_class;
    public string urlImage;
    public string urlSound;
    public bool hasOrder;
    public string[] coursesOrder;
    public Course[] courses;
}

[Serializable]
public class Course
{
    public string id_cours;
    public string name_cours;
    public string urlImage;
    public string urlSound;
    public bool hasOrder;
    public string[] quizOrder;
    public Quiz[] quizs;
}

[Serializable]
public class Quiz
{
    public string id_quiz;
    public string name_quiz;
    public string id_admin;
    public string description;
    public string id_Order;
    public string pricing;
    public string urlImage;
    public string urlSound;
    public GameData loadedData;
}
