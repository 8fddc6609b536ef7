using UnityEngine;
using System;

public static class JsonHelper
{
    /// <summary>
    /// Converts a Json String into adequate Object
    /// </summary>
    /// <param name="json"> The Json String</param>
    /// <returns> The object corresponding</returns>
    public static T[] FromJson<T>(string json)
    {
        // JsonUtility cannot read a top-level array, so the JSON must be an object like
        // {"Items":[...]}.
        return JsonUtility.FromJson<Wrapper<T>>(json).Items;
    }

    [Serializable]
    private class Wrapper<T>
    {
        //The method is FromJson<ObjectToConvert>(JsonString)
        //Ex: JsonHelper.FromJson<Player>(JsonString)
        public T[] Items;
    }
}
