/*
 * Slides a UI element horizontally from just past the canvas's right edge to just past its left
 * edge, then waits and repeats. Start works out both ends from the canvas width and the element's
 * width, places the element at the start and, when auto is set, begins the coroutine. After that
 * first setup, OnEnable resets and restarts the slide, and OnDisable stops it. Each pass lerps
 * over timeOfTravel seconds, waits interval seconds, fires OnJourneyEnd and, if auto is still set,
 * starts another pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MovingBanner : MonoBehaviour
{
	#region variables
	[SerializeField]
	private RectTransform canvas;
	[SerializeField]
	private float interval;
	[SerializeField]
	private float startDelay;
	[SerializeField]
	private float padding;
	[SerializeField]
	private bool auto = true;
	[SerializeField, Space(5)]
	private float timeOfTravel = 5f;
	[SerializeField, Space(5)]
	private UnityEvent OnJourneyEnd;

	private float currentTime;
	private RectTransform rectTransform;
	private float distance;
	private float normalizedValue;
	private bool first = true;

	private float startX, endX, posY;

	private Vector3 startPos, endPos;
	private bool init;
	#endregion

	#region functions
	private void Start()
	{
		rectTransform = GetComponent<RectTransform>();
		distance = canvas.rect.width;

		// Example: a canvas 1000 wide and an element 200 wide with localScale.z 1 give startX 700
		// and, with padding 20, endX -720.
		startX = distance / 2 + rectTransform.rect.width * rectTransform.localScale.z;
		endX = -(distance / 2) - rectTransform.rect.width * rectTransform.localScale.z - padding;

		posY = rectTransform.anchoredPosition.y;

		startPos = new Vector3(startX, posY, 0);
		endPos = new Vector3(endX, posY, 0);

		rectTransform.anchoredPosition = startPos;
		if (auto)
			Move();
		// OnEnable also runs before the first Start, when rectTransform and the positions are not
		// yet set; this flag keeps it from using them then.
		init = true;
	}

	private void OnEnable()
	{
		if (init)
		{
			rectTransform.anchoredPosition = startPos;
			if (auto)
				Move();
		}
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void Move()
	{
		StartCoroutine(Moving());
	}

	private IEnumerator Moving()
	{
		// startDelay is waited only once per component, so passes after re-enabling start without
		// it.
		if (first)
		{
			yield return new WaitForSeconds(startDelay);
			first = false;
		}

		currentTime = 0;
		while (currentTime <= timeOfTravel)
		{
			currentTime += Time.deltaTime;
			// On the last frame normalizedValue can exceed 1, but Vector3.Lerp clamps it, so the
			// element stops exactly at endPos.
			normalizedValue = currentTime / timeOfTravel;
			rectTransform.anchoredPosition = Vector3.Lerp(startPos, endPos, normalizedValue);
			yield return null;
		}

		yield return new WaitForSeconds(interval);

		if (OnJourneyEnd != null)
			OnJourneyEnd?.Invoke();
		if (auto)
			Move();
	}
	#endregion
}
