// Stand-in for FilePathName (the file helper shipped with ScreenshotHelper): saves a texture as a PNG or JPG file
// under an application folder and returns the file's path.
using System;
using System.IO;
using UnityEngine;

public class FilePathName
{
    public enum AppPath { PersistentDataPath }

    /// <summary>Writes the texture to folder/subFolderAndFileName (".png" or ".jpg" added when the name has no
    /// extension; a time-stamped name when it is empty) and returns the full path.</summary>
    public string SaveTextureAs(Texture2D texture2D, FilePathName.AppPath appPath = AppPath.PersistentDataPath, string subFolderAndFileName = "", bool isJPG = false)
    {
        if (texture2D == null) throw new ArgumentNullException(nameof(texture2D));
        string name = string.IsNullOrEmpty(subFolderAndFileName) ? "Image_" + DateTime.Now.ToString("yyMMdd_HHmmss_fff") : subFolderAndFileName;
        if (!Path.HasExtension(name)) name += isJPG ? ".jpg" : ".png";
        string path = Path.Combine(Application.persistentDataPath, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, isJPG ? texture2D.EncodeToJPG() : texture2D.EncodeToPNG());
        return path;
    }
}
