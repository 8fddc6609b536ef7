using UnityEngine;
using System.IO;
using Newtonsoft.Json;

public static class SaveSystem
{
    
    /// <summary>
    /// Save Any file in .json format
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="data"></param>
    /// <param name="filename"></param>
    public static void Save<T>(T data, string filename)
    {
        string path = Path.Combine(Application.persistentDataPath, filename);
        File.WriteAllText(path, JsonConvert.SerializeObject(data));
    }

    /// <summary>
    /// Load a .json file
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static T Load<T>(string filename)
    {
        string path = Path.Combine(Application.persistentDataPath, filename);
        if (File.Exists(path))
        {
            try
            {
                T data = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));

                return data;
            }
            catch (JsonException)
            {
                // Corrupt JSON gives the default value, null for reference types, just like a
                // missing file.
                return default(T);
            }
        }

        return default(T);
    }

    /// <summary>
    /// Delete save file
    /// </summary>
    /// <param name="filename"></param>
    public static void Delete(string filename)
    {
        string path = Path.Combine(Application.persistentDataPath, filename);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }


    
}
