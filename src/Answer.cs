/*
 * Serializable answer records. The puzzle variant adds a flag for showing the reference image and
 * a piece count.
 */
using System;

[Serializable]
public class AnswerData
{
    public string id;
    public string answerText;
    public string answerImg;
    public string answerVideo;
    public string answerAudio;

    public bool isCorrect;
    public bool autoCorrect;
}

[Serializable]
public class AnswerPuzzleData : AnswerData
{
    public bool isDisplayReference;
    public int pieces;
}
