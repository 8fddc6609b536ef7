/*
 * Turns quick horizontal mouse or touch drags into steps through the children of
 * mediaButtonParent, which are treated as media buttons. The current button is found by its Image
 * color matching selectedColor. A swipe then clicks the neighbouring button, clamped to the first
 * or last.
 */
using System;
using UnityEngine;

public class SwipeMedia : MonoBehaviour {
    public float swipeThreshold = 50f; // Distance in pixels required for a swipe to be registered
    public float timeThreshold = 0.3f; // Time in seconds allowed for the swipe to be completed
    private Vector2 fingerDown;
    private DateTime fingerDownTime;
    private Vector2 fingerUp;
    private DateTime fingerUpTime;
    [SerializeField] private GameObject mediaButtonParent;
    [SerializeField] private Color selectedColor;

    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            fingerDown = Input.mousePosition;
            fingerUp = Input.mousePosition;
            fingerDownTime = DateTime.Now;
        }

        if (Input.GetMouseButtonUp(0)) {
            // fingerDown is overwritten with the release position while fingerUp keeps the press
            // position, so CheckSwipe reads release minus press.
            fingerDown = Input.mousePosition;
            fingerUpTime = DateTime.Now;
            CheckSwipe();
        }

        foreach (Touch touch in Input.touches) {
            if (touch.phase == TouchPhase.Began) {
                fingerDown = touch.position;
                fingerUp = touch.position;
                fingerDownTime = DateTime.Now;
            }

            if (touch.phase == TouchPhase.Ended) {
                fingerDown = touch.position;
                fingerUpTime = DateTime.Now;
                CheckSwipe();
            }
        }
    }

    void CheckSwipe() {
        if (mediaButtonParent.activeInHierarchy) {
            if (mediaButtonParent.transform.childCount == 0)
                return;

            if ((float)fingerUpTime.Subtract(fingerDownTime).TotalSeconds > timeThreshold)
                return; // Too slow to be considered a swipe

            // A positive value means the pointer moved right. Pressing at x 100 and releasing at x
            // 180 gives 80, which is above the default 50 threshold, so OnSwipeRight runs.
            float horizontalSwipeAmount = fingerDown.x - fingerUp.x;

            if (Mathf.Abs(horizontalSwipeAmount) > swipeThreshold) {
                if (horizontalSwipeAmount > 0) {
                    OnSwipeRight();
                    Debug.Log("right");
                } else if (horizontalSwipeAmount < 0) {
                    OnSwipeLeft();
                    Debug.Log("left");
                }
            }
        }
        // Runs even when mediaButtonParent is inactive, leaving both points equal until the next
        // press.
        fingerUp = fingerDown;
    }

    public int GetActiveButton() {
        for (int i = 0; i < mediaButtonParent.transform.childCount; i++) {
            if (mediaButtonParent.transform.GetChild(i).gameObject.GetComponent<UnityEngine.UI.Image>().color == selectedColor)
                return i;
        }
        // Falls back to the first button when no child has the selected color.
        return 0;
    }

    public void OnSwipeRight() {
        // A right swipe selects the previous button, staying on index 0 at the start.
        int activeButtonIndex = GetActiveButton() - 1 >= 0 ? GetActiveButton() - 1 : 0;
        mediaButtonParent.transform.GetChild(activeButtonIndex).GetComponent<UnityEngine.UI.Button>().Click();
    }
    public void OnSwipeLeft() {
        // A left swipe selects the next button, staying on the last index at the end.
        int activeButtonIndex = GetActiveButton() + 1 < mediaButtonParent.transform.childCount ? GetActiveButton() + 1 : mediaButtonParent.transform.childCount-1;
        mediaButtonParent.transform.GetChild(activeButtonIndex).GetComponent<UnityEngine.UI.Button>().Click();
    }
}
