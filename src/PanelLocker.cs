/*
 * Covers the screen with lockPanel. Lock also disables the menu camera controller and makes the
 * panel half transparent, while LockOnlyClickOrTouch leaves the controller alone and makes the
 * panel fully transparent. UnLock re-enables the controller and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelLocker : MonoBehaviour
{
	#region variables
	[SerializeField]
	private MenuCameraController menuCameraController;
	[SerializeField]
	private GameObject lockPanel;
	private Color color;
	#endregion

	#region functions
	public void Lock()
	{
		menuCameraController.enabled = false;
		ChangePanelAlpha(.5f);
		lockPanel.SetActive(true);
	}

	public void LockOnlyClickOrTouch()
	{
		ChangePanelAlpha(0f);
		lockPanel.SetActive(true);
	}

	public void UnLock()
	{
		menuCameraController.enabled = true;
		lockPanel.SetActive(false);
	}

	/// <summary>
	/// Only the alpha changes; the Image keeps its own RGB.
	/// </summary>
	private void ChangePanelAlpha(float alpha)
	{
		color = lockPanel.GetComponent<Image>().color;
		lockPanel.GetComponent<Image>().color = new Color(color.r, color.g, color.b, alpha);
	}
	#endregion
}
