/*
 * Keeps this object's Button registered with the InputManager as a back button while the object is
 * enabled, and unregisters it on disable. Each reference is fetched only while it is unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButtonHelper : MonoBehaviour
{
    Button ingameBackButton;
    InputManager inputManager;

    private void OnEnable()
    {
        if (!inputManager)
            inputManager = ServiceLocator.GetService<InputManager>();

        if (!ingameBackButton)
            ingameBackButton = GetComponent<Button>();

        inputManager.RegisterBackButton(ingameBackButton);
    }

    private void OnDisable()
    {
        inputManager.UnregisterBackButton(ingameBackButton);
    }
}
