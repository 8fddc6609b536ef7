/*
 * Cycles a button through a list of sprite and color states: each click runs the current element's
 * event, moves to the next element with wraparound, and repaints the button's image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SwapButton : MonoBehaviour
{
    [SerializeField]
    Button button;

    [SerializeField, Space(10)]
    SwapElement[] elements;

    Image img;

    int current = 0;

    // Start is called before the first frame update
    void Start()
    {
        if(!button)     button = GetComponent<Button>();

        img = (Image)button.targetGraphic;
        button.onClick.AddListener(delegate { Swap(); });
        SetButton();
    }

    private void OnDisable()
    {
        // Disabling resets to the first element, so the button reappears in its starting state.
        current = 0;
        SetButton();
    }

    void Swap()
    {
        // The event fires for the element being left; with three elements, clicks run 0, 1, 2,
        // then 0.
        elements[current].OnClick?.Invoke();
        current++;
        if (current >= elements.Length) current = 0;
        SetButton();
    }

    void SetButton()
    {
        img.sprite = elements[current].sprite;
        img.color = elements[current].color;
    }

    [System.Serializable]
    public class SwapElement
    {
        public Sprite sprite;
        public Color color;

        public UnityEvent OnClick;
    }

}
