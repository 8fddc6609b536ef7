/*
 * Steps through a row of media buttons: the active one is the first child whose Image colour
 * equals selectedColor, and an arrow clicks its neighbour, so the position only advances if
 * clicking a button gives it that colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MediaArrow : MonoBehaviour
{
	[SerializeField]
	private GameObject mediaButtonParent;
	[SerializeField]
	private Color selectedColor;

	public int GetActiveButton()
	{
		for (int i = 0; i < mediaButtonParent.transform.childCount; i++)
		{
			if (mediaButtonParent.transform.GetChild(i).gameObject.GetComponent<Image>().color == selectedColor)
			{
				return i;
			}
		}
		// With no matching child, the first button counts as active.
		return 0;
	}

	public void OnArrowRight()
	{
		// Right moves to the lower index, clamped at 0; with child 0 active it clicks child 0
		// again.
		int index = ((GetActiveButton() - 1) >= 0) ? GetActiveButton() - 1 : 0;
		mediaButtonParent.transform.GetChild(index).GetComponent<Button>().Click();
	}

	public void OnArrowLeft()
	{
		// Left moves to the higher index, clamped to the last child.
		int index = ((GetActiveButton() + 1) < mediaButtonParent.transform.childCount) ? GetActiveButton() + 1 : mediaButtonParent.transform.childCount - 1;
		mediaButtonParent.transform.GetChild(index).GetComponent<Button>().Click();
	}
}
