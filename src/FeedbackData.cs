/*
 * Feedback content for a question: text, image, video and audio strings.
 */
using System;

[Serializable]
public class FeedbackData
{

    public string feedbackText;
    public string feedbackImage;
    public string feedbackVideo;
    public string feedbackAudio;

    /// <summary>
    /// True only when none of the four fields equals the empty string.
    /// </summary>
    public bool isFilled
    {
        get => feedbackText != "" && feedbackImage != "" && feedbackVideo != "" && feedbackAudio != "";
    }

    public FeedbackData() { }
    public FeedbackData(string text)
    {
        feedbackText = text;
    }
}
