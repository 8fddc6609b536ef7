/*
 * Polls network reachability every frame and shows the connection panel only while the device
 * reports no reachable network.
 */
using UnityEngine;

public class VerifConnection : MonoBehaviour
{
    [SerializeField] private GameObject panelConnection;

    private void Update()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            panelConnection.SetActive(true);
        }
        else
        {
            panelConnection.SetActive(false);
        }
    }
}
