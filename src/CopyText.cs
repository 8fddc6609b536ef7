/*
 * After each frame's updates, copies textToCopy's text into this object's TextMeshProUGUI, writing
 * only when the two differ.
 */
using TMPro;
using UnityEngine;

public class CopyText : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textToCopy;
    private TextMeshProUGUI currentText;

    private void LateUpdate() {
        // The component is fetched on the first LateUpdate and then reused.
        if (currentText == null) {
            currentText = GetComponent<TextMeshProUGUI>();
        }

        if (currentText.text != textToCopy.text) {
            currentText.text = textToCopy.text;
        }
    }
}
