/*
 * Turns validation into tutorial steps. Both methods run the regex checker, then treat any
 * errorPanels entry that is active in the hierarchy as invalid input. When input is invalid,
 * checkErrorPanels advances a step and checkErrorPanelsRepeat repeats it. When it is valid, the
 * first ends the tutorial and the second advances.
 */
using System.Collections.Generic;
using UnityEngine;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;

public class RegexTutorial : MonoBehaviour
{
	[SerializeField] private Tutorial currentTutorial;
	[SerializeField] MultipleRegexChecker regex;
	[SerializeField] List<GameObject> errorPanels = new List<GameObject>();

	public void checkErrorPanels() {

        regex.Check();

		bool isInvalid = false;

		foreach (var panel in errorPanels) {
			if (panel.activeInHierarchy) isInvalid = true;
		}

		if (isInvalid) {
			Debug.Log("Panels invalid");
			currentTutorial.NextStep ();
		} else {
			Debug.Log ("Panels valid");
			currentTutorial.EndTutorial ();
		}
	}

	public void checkErrorPanelsRepeat() {

        regex.Check();

		bool isInvalid = false;

		foreach (var panel in errorPanels) {
			if (panel.activeInHierarchy) isInvalid = true;
		}

		if (isInvalid) {
			Debug.Log ("Panels invalid repeat");
			currentTutorial.RepeatStep ();
		} else {
			Debug.Log ("Panels valid next");
			currentTutorial.NextStep ();
		}
	}
}
