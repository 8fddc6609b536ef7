/*
 * Validates a TMP input field against a serialized regex pattern, or only requires non-empty text
 * when the pattern is empty. Check raises both the Inspector UnityEvent and the code event for its
 * outcome and returns that outcome.
 */
using UnityEngine;
using TMPro;
using System.Text.RegularExpressions;

public class RegexChecker : MonoBehaviour
{
    [SerializeField] TMP_InputField inputfield;
    [SerializeField] string regex;

    [SerializeField] UnityEngine.Events.UnityEvent onRegexMatch;
	[SerializeField] UnityEngine.Events.UnityEvent onRegexUnmatch;
	public event RegexEvent RegexMatch;
	public event RegexEvent RegexUnmatch;

	/// <summary>
	/// Clears only the code events. The Inspector UnityEvents keep their listeners.
	/// </summary>
	public void RemoveAllListener(){
		RegexMatch = null;
		RegexUnmatch = null;
	}

	public bool Check() {
		bool regexResult = false;

		if (!regex.Equals ("")) {
			regexResult = Regex.IsMatch (inputfield.text, regex);
		} else if (!inputfield.text.Equals ("")) {
			regexResult = true;
		}

		if (regexResult) { 
			onRegexMatch?.Invoke ();
			RegexMatch?.Invoke ();
			return true;
		}else {
			onRegexUnmatch.Invoke ();
			RegexUnmatch?.Invoke ();
			return false;
		}
	}

	public delegate void RegexEvent();
}
