/*
 * On each left mouse press, plays a short punch-scale animation on the selected object when it
 * holds a Button or a Toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ClickDetector : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            GameObject selectedObject = ExtendedStandaloneInputModule.GetPointerEventData(-1).selectedObject;
            if (selectedObject)
            {
                if (selectedObject.TryGetComponent(out Button t) || selectedObject.TryGetComponent(out Toggle t1))
                {
                    ScaleAnimation(selectedObject);
                }
            }
        }
    }

    void ScaleAnimation(GameObject go)
    {
        // The punch amount is 1.2 times the current x and y scale, so a scale of 1 punches by 1.2
        // over 0.05 seconds.
        Vector3 scale = new Vector3(go.transform.localScale.x, go.transform.localScale.y);
        iTween.PunchScale(go, iTween.Hash("x", scale.x * 1.2, "y", scale.y * 1.2, "time", 0.05, "easetype", iTween.EaseType.easeInExpo));
    }
}
