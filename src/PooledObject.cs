/*
 * Tags an instance with its creating pool, which SimpleObjectPool.ReturnObject compares against
 * itself.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour
{
    public SimpleObjectPool pool;
}
