/*
 * Quiz data model read with Newtonsoft.Json. The "type" field of each question selects the
 * QuestionData subclass through the JsonKnownTypes converter, and each subclass carries its own
 * answer shape.
 */
using JsonKnownTypes;
using Newtonsoft.Json;
using System;

[Serializable]
public class GameData
{
    public RoundData[] allRoundData;
}

/// <summary>
/// The discriminator values map the "type" strings to the classic, draw, open-answer and
/// fill-in-the-blank subclasses.
/// </summary>
[JsonConverter(typeof(JsonKnownTypesConverter<QuestionData>))]
[JsonDiscriminator(Name ="type")]
[JsonKnownType(typeof(QuestionClassicData), "Classique")]
[JsonKnownType(typeof(QuestionDrawData), "Dessin")]
[JsonKnownType(typeof(QuestionOpenData), "Réponse ouverte")]
[JsonKnownType(typeof(QuestionTWHData), "Texte à trou")]
[Serializable]
public class QuestionData
{
    public string id_question;
    public string type;

    public DateTime time;

    public int pointsAddedForCorrectAnswer;
    public string questionText;
    /// <summary>
    /// Images and videos are arrays, while audio is a single string.
    /// </summary>
    public string[] questionImgs;
    public string questionAudio;
    public string[] questionVideos;
    public FeedbackData[] feedbacks;
}
[Serializable]
public class QuestionClassicData : QuestionData
{
    public AnswerData[] answers;

    /// <summary>
    /// Counts the answers flagged isCorrect. Example: flags true, false, true give 2.
    /// </summary>
    public int GetNbGoodAnswers()
    {
        int res = 0;
        for (int i = 0; i < answers.Length; i++)
        {
            if(answers[i].isCorrect) res++;
        }
        return res;
    }
}

[Serializable]
public class QuestionTWHData : QuestionData
{
    /// <summary>
    /// Each element holds its own list of correct pieces and decoy pieces.
    /// </summary>
    public AnswerTWHData[] answers;

    public QuestionTWHData()
    {
    }
}

[Serializable]
public class QuestionOpenData : QuestionData
{
    public AnswerData answer;

    public QuestionOpenData()
    {
    }
}

[Serializable]
public class QuestionDrawData : QuestionData
{
    public AnswerData answer;

    public QuestionDrawData()
    {
    }
}

[Serializable]
public class QuestionPuzzleData : QuestionData
{
    public AnswerPuzzleData answer;

    public QuestionPuzzleData()
    {
    }
}
