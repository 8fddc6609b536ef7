/*
 * Toggles between two UnityEvents on each SwitchButtons call. The state is read before flipping,
 * so with defaultSwitchState false the first call fires onSwitchOff, the second onSwitchOn, and so
 * on.
 */
using UnityEngine;
using UnityEngine.Events;



namespace CalleRo.UI
{
    public class SwitchButton : MonoBehaviour
    {
        [SerializeField]
        private bool defaultSwitchState;
        [SerializeField]
        private UnityEvent onSwitchOn;
        [SerializeField]
        private UnityEvent onSwitchOff;


        public void SwitchButtons()
        {
            if (defaultSwitchState)
            {
                onSwitchOn.Invoke();
                defaultSwitchState = false;
            }
            else
            {
                onSwitchOff.Invoke();
                defaultSwitchState = true;
            }
        }
    }
}
