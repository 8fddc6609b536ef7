using System;

/// <summary>
/// One round of a quiz: its intro media and its questions.
/// </summary>
[Serializable]
public class RoundData
{
    public string name;
    public bool randomQuestions;
    public string urlSound;
    public string urlpdf;
    public string[] images;
    public string[] videos;
    public QuestionData[] questions;
}

/// <summary>
/// What the child answered in the current round.
/// </summary>
[Serializable]
public class UserRoundData
{
}
