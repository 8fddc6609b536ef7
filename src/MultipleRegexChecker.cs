/*
 * Runs Check on every RegexChecker and, only if all pass, invokes onAllRegexValid and then
 * RegexMatch; otherwise it invokes onRegexInvalid. RegexMatch subscribers stay until
 * RemoveAllListener clears them.
 */
using UnityEngine;
using UnityEngine.Events;

public class MultipleRegexChecker : MonoBehaviour
{
	public delegate void RegexEvent();
	public event RegexEvent RegexMatch;

	[SerializeField]
	private RegexChecker[] regexCheckers;
	[SerializeField]
	private UnityEvent onAllRegexValid;
	[SerializeField]
	public UnityEvent onRegexInvalid;

	public void RemoveAllListener()
	{
		RegexMatch = null;
	}

	public void Check()
	{
		int RegexValidCount = 0;
		// There is no early exit, so every checker's Check runs even after one fails; an empty
		// array counts as all valid.
		for (int i = 0; i < regexCheckers.Length; i++)
		{
			if (regexCheckers[i].Check())
				RegexValidCount++;
		}
		if (RegexValidCount == regexCheckers.Length)
		{
			onAllRegexValid.Invoke();
			RegexMatch?.Invoke();
		}
		else
			onRegexInvalid.Invoke();
	}
}
