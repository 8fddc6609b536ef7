using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reuses deactivated prefab instances. The most recently returned one is handed out first, and the
/// pool never shrinks.
/// </summary>
public class SimpleObjectPool : MonoBehaviour
{
    // the prefab that this object pool returns instances of
    public GameObject prefab;

    // the collection of currently inactive instances of the prefab
    Stack<GameObject> inactiveInstances = new Stack<GameObject>();

    public GameObject GetObject()
    {
        GameObject spawnedGameObject;

        // if there is an inactive instance of the prefab ready to return, return that
        if (inactiveInstances.Count > 0)
        {
            // remove the instance from the collection of inactive instances
            spawnedGameObject = inactiveInstances.Pop();
        }
        // otherwise, create a new instance
        else
        {
            // Instantiated without a parent; the caller places it.
            spawnedGameObject = (GameObject) Instantiate(prefab);
            // The scale is reset only on creation. Reused instances keep whatever scale they had.
            spawnedGameObject.transform.localScale = Vector3.one;

            // add the PooledObject component to the prefab so we know it came from this pool
            PooledObject pooledObject = spawnedGameObject.AddComponent<PooledObject>();
            // Tags the instance so ReturnObject can tell it came from this pool.
            pooledObject.pool = this;
        }

        // enable the instance
        spawnedGameObject.SetActive(true);
        return spawnedGameObject;
       
    }

    // return an instance of the prefab to the pool
    public void ReturnObject(GameObject toReturn)
    {
        PooledObject pooledObject = toReturn.GetComponent<PooledObject>();

        // if the instance came from this pool, return it to the pool
        if (pooledObject != null && pooledObject.pool == this)
        {
            // disable the instance
            toReturn.SetActive(false);

            // add the instance to the collection of inactive instances
            inactiveInstances.Push(toReturn);
        }
        // otherwise, just destroy it
        else
        {
            Debug.LogWarning(toReturn.name + " was returned to a pool it wasn't spawned from! Destroying.");
            // Objects from another pool or from no pool are destroyed, not kept.
            Destroy(toReturn);
        }
    }
}
