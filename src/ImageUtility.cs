using UnityEngine;
using System;
using System.IO;

public static class ImageUtility
{
    /// <summary>
    /// Converts a Texture2D into a string of bytes
    /// </summary>
    /// <param name="pTexture"> The texture you want to convert</param>
    /// <returns> The conversion</returns>
    public static string Texture2DToBytesString(Texture2D pTexture)
    {
        // JPG encoding drops alpha, and the texture must be readable. The bytes are compressed,
        // then Base64 encoded for text storage. BytesStringToTexture2D reverses these steps in the
        // opposite order.
        return Convert.ToBase64String(CLZF2.Compress(pTexture.EncodeToJPG()));
    }

    /// <summary>
    /// Converts a File of bytes into a Texture2D
    /// </summary>
    /// <param name="pBytesString"> The file you want to convert</param>
    /// <returns> The conversion</returns>
    public static Texture2D BytesStringToTexture2D(string pBytesString)
    {
        byte[] bytes = CLZF2.Decompress(Convert.FromBase64String(pBytesString));
        // LoadImage replaces the size with that of the decoded image, so 350x350 is only the
        // starting size.
        Texture2D texture = new Texture2D(350, 350);
        texture.LoadImage(bytes);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Converts a Texture2D into a Sprite
    /// </summary>
    /// <param name="pTexture"> The texture you want to convert</param>
    /// <returns> The conversion</returns>
    public static Sprite Texture2DToSprite(Texture2D pTexture)
    {
        // The pivot is centered and 1 pixel is one world unit, so a 350-pixel image is 350 units
        // wide.
        return Sprite.Create(pTexture, new Rect(0.0f, 0.0f, pTexture.width, pTexture.height), new Vector2(0.5f, 0.5f), 1.0f);
    }

    /// <summary>
    /// Converts a File of bytes into a Sprite
    /// </summary>
    /// <param name="pBytesString"> The file you want to convert</param>
    /// <returns> The conversion</returns>
    public static Sprite BytesStringToSprite(string pBytesString)
    {
        return Texture2DToSprite(BytesStringToTexture2D(pBytesString));
    }

    /// <summary>
    /// Check if the url is an image URL
    /// </summary>
    /// <param name="pUrl"> the url you want to check</param>
    /// <returns> is an image or not</returns>
    public static bool IsImageFileURL(string pUrl)
    {
        if (pUrl == null) return false;

        // Case-sensitive, so ".PNG" returns false. A URL with a query string after the extension
        // also returns false.
        return pUrl.EndsWith(".png") || pUrl.EndsWith(".jpg") || pUrl.EndsWith(".jpeg");
    }
}
