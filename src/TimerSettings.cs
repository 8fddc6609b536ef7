/*
 * Shows a settings panel with one pooled PGChildObject row per child of Session.parent that has
 * ParentalGate data, filled with the child's first name, profile picture and that data. The set
 * button only shows a warning panel. Its confirm button hides the warning, saves every row, saves
 * ParentalGate, calls its SelectPlayer and rebuilds the list. Each rebuild returns the previous
 * rows to the pool before new ones are taken.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimerSettings : MonoBehaviour
{
	[SerializeField]
	private Button timeButton;
	[SerializeField]
	private GameObject timerSettingsPanel;
	[SerializeField]
	private Button setTimeButton;
	[SerializeField]
	private GameObject warningPanel;
	[SerializeField]
	private Button confirmTimeButton;
	[SerializeField, Space(5)]
	private SimpleObjectPool pgChildObjectPool;
	[SerializeField]
	private Transform pgChildObjectContainer;

	private List<PGChildObject> pgChildObjects;
	private ParentalGate parentalGate;

	private void Start()
	{
		parentalGate = ServiceLocator.GetService<ParentalGate>(false);

		setTimeButton.onClick.AddListener(TrySetTime);
		confirmTimeButton.onClick.AddListener(SetTime);
		timeButton.onClick.AddListener(OpenTimeSettings);
	}

	private void OpenTimeSettings()
	{
		timerSettingsPanel.SetActive(true);
		ClearPGChildObjectList();
		// A child with no matching data gets no row, so there can be fewer rows than children.
		for (int i = 0; i < Session.parent.childs.Length; i++)
		{
			CreatePGChildObject(Session.parent.childs[i]);
		}
	}

	private void CloseTimeSettings()
	{
		timerSettingsPanel.SetActive(false);
	}

	private void CreatePGChildObject(Child pChild)
	{
		int pgChildDataIndex = -1;

		// The index returned through out is handed to the row's Init with the data.
		var pgChildData = parentalGate.GetPGChildDataByID(pChild.Id_joueur, out pgChildDataIndex);

		if (pgChildData != null)
		{
			var pgChildParentalGateObject = pgChildObjectPool.GetObject();
			pgChildParentalGateObject.transform.SetParent(pgChildObjectContainer);
			// SetParent keeps the world scale by default, so the local scale is set again here;
			// SetAsLastSibling places the new row after the rows already added.
			pgChildParentalGateObject.transform.localScale = new Vector3(1.2f, 1.2f);
			pgChildParentalGateObject.transform.SetAsLastSibling();

			// The row prefab needs a child called Name whose first child holds the text.
			pgChildParentalGateObject.transform.Find("Name").GetChild(0).GetComponent<TextMeshProUGUI>().text = pChild.Firstname;

			pgChildParentalGateObject.GetComponentInChildren<ProfilePictureDisplay>().SetProfilePicture(pChild.infoPlayer.profile_picture);

			var pgChildObject = pgChildParentalGateObject.GetComponent<PGChildObject>();

			pgChildObject.Init(pChild, pgChildData, pgChildDataIndex, parentalGate);

			pgChildObjects.Add(pgChildObject);
		}
		else
			Debug.LogWarning("something went wrong with pgChildData");
	}

	private void ClearPGChildObjectList()
	{
		// When the list is null or empty, a new list is made; otherwise each row goes back to the
		// pool as it is removed.
		if (pgChildObjects != null && pgChildObjects.Count > 0)
		{
			while (pgChildObjects.Count > 0)
			{
				pgChildObjectPool.ReturnObject(pgChildObjects[0].gameObject);
				pgChildObjects.RemoveAt(0);
			}
		}
		else
			pgChildObjects = new List<PGChildObject>();
	}

	private void TrySetTime()
	{
		warningPanel.SetActive(true);
	}

	private void SetTime()
	{
		warningPanel.SetActive(false);
		for (int i = 0; i < pgChildObjects.Count; i++)
		{
			pgChildObjects[i].Save();
		}
		parentalGate.Save();
		parentalGate.SelectPlayer();
		// Rebuilding fetches each child's data from ParentalGate again, so the rows show what was
		// just saved.
		OpenTimeSettings();
	}
}
