/*
 * Registers itself in the ServiceLocator on Start and, on Save, stamps a version on the session
 * player's info and sends it as JSON through the Request.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInfosController : MonoBehaviour
{
    [SerializeField] private Request updatePlayerRequest;
    void Start()
    {
        ServiceLocator.AddService<PlayerInfosController>(this.gameObject);
    }

    public void Save(Request.RequestEvent pOnSuccess = null)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();

        Session.player.infoPlayer.SetVersion();

        PlayerInfo info = Session.player.infoPlayer;

        dict.Add("infos_joueur", JsonUtility.ToJson(info));

        // Clears earlier listeners, so only this call's callback runs on success.
        this.updatePlayerRequest.RemoveAllListener();

        if (pOnSuccess != null)
        {
            this.updatePlayerRequest.AddSuccessListener(pOnSuccess);
        }

        this.updatePlayerRequest.Prepare(dict);
        this.updatePlayerRequest.Send();
    }
}
