// Stand-in for NativeGallery (saving to the device's photo gallery): a plain stand-in. The gallery is the folder
// Gallery/<album>/ under Application.persistentDataPath; the image is written there as PNG (JPG when the file name
// ends in .jpg/.jpeg; ".png" is added to a name without extension, "image" used for an empty one, and "{0}" in
// the name is replaced by a number so the file is new). The call back comes on the game loop in the next frame.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public delegate void MediaSaveCallback(bool success, string path);

    public enum Permission { Granted = 1 }

    public static Permission SaveImageToGallery(Texture2D image, string album, string filename, MediaSaveCallback callback = null)
    {
        if (image == null) throw new ArgumentException("Parameter 'image' is null!");
        if (string.IsNullOrEmpty(album)) throw new ArgumentException("Parameter 'album' is null or empty!");
        string folder = Path.Combine(Application.persistentDataPath, "Gallery", album);
        Directory.CreateDirectory(folder);
        string name = string.IsNullOrEmpty(filename) ? "image" : filename;
        if (!Path.HasExtension(name)) name += ".png";
        string path = Path.Combine(folder, name.Replace("{0}", "1"));
        for (int i = 2; name.Contains("{0}") && File.Exists(path); i++) path = Path.Combine(folder, name.Replace("{0}", i.ToString()));
        string ext = Path.GetExtension(path).ToLowerInvariant();
        File.WriteAllBytes(path, ext == ".jpg" || ext == ".jpeg" ? image.EncodeToJPG() : image.EncodeToPNG());
        EngineHost.Post(() => callback?.Invoke(true, path));
        return Permission.Granted;
    }
}
