// Stand-in for VoxelBusters CoreLibrary (the base of Essential Kit, a device-services plug-in): callback delegates,
// Error, TextureData (image bytes handed back by the gallery or camera), URLString and TransformUtility.
using System;
using UnityEngine;

namespace VoxelBusters.CoreLibrary
{
    public delegate void Callback();

    public delegate void Callback<TResult>(TResult result);

    public delegate void EventCallback<TResult>(TResult result, Error error);

    public class Error
    {
        private readonly string description;

        internal Error(string description) { this.description = description; }

        public override string ToString() => description;
    }

    /// <summary>Image file bytes; GetTexture decodes them (once) into a texture named after the file.</summary>
    public class TextureData
    {
        private readonly byte[] data;
        private readonly string name;
        private Texture2D texture;

        internal TextureData(byte[] data, string name)
        {
            this.data = data;
            this.name = name;
        }

        public Texture2D GetTexture()
        {
            if (texture == null)
            {
                texture = new Texture2D(2, 2) { name = name };
                if (!texture.LoadImage(data)) Debug.LogWarning("TextureData: the image '" + name + "' could not be decoded.");
            }
            return texture;
        }
    }

    public struct URLString
    {
        private string value;

        public static URLString URLWithPath(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            return new URLString { value = path };
        }

        public override string ToString() => value;
    }

    public static class TransformUtility
    {
        /// <summary>Destroys every child object of the transform (at the end of the frame, as Object.Destroy does).</summary>
        public static void RemoveAllChilds(this Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
    }
}
