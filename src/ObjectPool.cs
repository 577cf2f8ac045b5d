using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of instances of one prefab. GetObject places and activates a free instance, making a
/// new one when none is free; PoolObject deactivates an instance and keeps it for the next
/// GetObject.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    // The prefab's root must carry a Poolable (or a subclass).
    public GameObject prefab;

    // Instances made in Awake, so the first requests do not instantiate.
    public int initialSize = 0;

    private Stack<Poolable> freeObjects = new Stack<Poolable>();

    void Awake()
    {
        for (int i = 0; i < initialSize; i++)
        {
            Poolable p = CreateObject();
            if (p == null)
            {
                break;
            }
            p.gameObject.SetActive(false);
            freeObjects.Push(p);
        }
    }

    private Poolable CreateObject()
    {
        if (prefab == null || prefab.GetComponent<Poolable>() == null)
        {
            return null;
        }
        GameObject go = Instantiate(prefab) as GameObject;
        Poolable p = go.GetComponent<Poolable>();
        p.pool = this;
        return p;
    }

    /// <summary>
    /// Returns an active instance placed at position, or null when the prefab holds no Poolable.
    /// With randomRotation the instance gets a random turn about z (effects look less alike).
    /// </summary>
    public Poolable GetObject(Vector3 position, bool randomRotation = true)
    {
        Poolable p = freeObjects.Count > 0 ? freeObjects.Pop() : CreateObject();
        if (p == null)
        {
            return null;
        }
        p.transform.position = position;
        if (randomRotation)
        {
            p.transform.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f));
        }
        p.gameObject.SetActive(true);
        return p;
    }

    /// <summary>
    /// Takes an instance back: it is deactivated and reused by a later GetObject.
    /// </summary>
    public void PoolObject(Poolable obj)
    {
        obj.gameObject.SetActive(false);
        obj.pool = this;
        freeObjects.Push(obj);
    }
}
