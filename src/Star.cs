/*
 * Shows a given number of pooled star objects under this transform: the current children go back
 * to the pool, then amount new ones are taken and parented here.
 */
using UnityEngine;

public class Star : MonoBehaviour
{
    #region Class Variables
    [SerializeField] private SimpleObjectPool starPool;
    #endregion

    public void DisplayStart(int amount)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            starPool.ReturnObject(transform.GetChild(i).gameObject);
        }
        for (int j = 0; j < amount; j++)
        {
            starPool.GetObject().transform.SetParent(transform);
        }
    }
}
