/*
 * Data for a fill-in-the-blank question: pieces that belong in the blanks and decoy pieces. Each
 * piece has its text and, if it is a good answer, the name of the cell it must be dropped into.
 */
using System;

[Serializable]
public class AnswerTWHData
{
    public AnswerTWHElement[] responses;
    public AnswerTWHElement[] intrus;
}

[Serializable]
public class AnswerTWHElement
{
	public string id;
	public string text;

	public bool goodAnswer;
	public string caseAnswer;
}
