/*
 * Puts a profile picture on the attached Image, built from a string. It falls back to a sprite
 * from Resources when the string is null or empty or when the conversion throws. With auto set,
 * each enable shows the session player's picture.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfilePictureDisplay : MonoBehaviour
{
    private Image img;
    private Sprite noProfilePictureSprite;
    [SerializeField] private bool auto = true;

    private bool init;


    void OnEnable()
    {
        if (auto)
        {
            this.SetProfilePicture(Session.player.infoPlayer.profile_picture);
        }
    }


    /// <summary>
    /// Lazy and one-time, so SetProfilePicture also works when called from outside before OnEnable.
    /// </summary>
    void Init()
    {
        if (init == false)
        {
            this.img = this.GetComponent<Image>();
            this.noProfilePictureSprite = Resources.Load<Sprite>("img/noProfilePicture");
            this.init = true;
        }
    }

    public void SetProfilePicture(string pProfilePic)
    {
        Init();

        Sprite lSprite = null;


        if (pProfilePic != null && pProfilePic != "")
        {
            try
            {
                lSprite = ImageUtility.BytesStringToSprite(pProfilePic);
            }
            catch (System.Exception lError)
            {
                Debug.LogError(lError);
                lSprite = this.noProfilePictureSprite;
            }
        }
        else
        {
            lSprite = this.noProfilePictureSprite;
        }

        // Assigns the sprite only when it differs from the current one.
        if (this.img.sprite != lSprite)
        {
            this.img.sprite = lSprite;
        }

    }
}
