using System;
using UnityEngine;

/// <summary>
/// Base of the objects an ObjectPool hands out and takes back (packs, packets, phasics, one-shot
/// effects). The pool that made the object sets <see cref="pool"/>.
/// </summary>
public class Poolable : MonoBehaviour
{
    [NonSerialized]
    public ObjectPool pool;

    /// <summary>
    /// Gives this object back to the pool that made it.
    /// </summary>
    public void ReturnToPool()
    {
        if (pool != null)
        {
            pool.PoolObject(this);
        }
    }
}
