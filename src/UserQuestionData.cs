/*
 * Serializable record pairing a question id with a list of answer strings.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class UserQuestionData
{
    public string id;
    public List<string> answers;
}
