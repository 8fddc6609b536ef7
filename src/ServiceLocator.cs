using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registry of the scene services: a service registers the GameObject that holds it, and its users
/// look it up by type. A destroyed holder counts as absent.
/// </summary>
public static class ServiceLocator
{
    private static readonly Dictionary<Type, GameObject> services = new Dictionary<Type, GameObject>();

    public static void AddService<T>(GameObject go)
    {
        services[typeof(T)] = go;
    }

    public static bool Exists<T>()
    {
        return services.TryGetValue(typeof(T), out GameObject go) && go;
    }

    public static T GetService<T>(bool log = true)
    {
        if (Exists<T>())
        {
            return services[typeof(T)].GetComponent<T>();
        }

        if (log)
        {
            Debug.LogWarning("Service not found: " + typeof(T).Name);
        }
        return default(T);
    }
}
