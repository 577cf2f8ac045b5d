/*
 * Builds a pool for a prefab carrying Poolable and runs one frame. It then takes an instance,
 * returns it, and checks that the next request hands back that same object at the new position,
 * while a further request gets a different one.
 */
using UnityEngine;
using Xunit;

// The pool hands out placed, active instances of its prefab and takes them back for reuse.
public class ObjectPoolTests
{
    [Fact]
    public void HandsOutPlacedInstanceAndReusesItAfterPoolObject()
    {
        PlayerLoop.Reset();
        GameObject prefab = new GameObject("Spark");
        prefab.AddComponent<Poolable>();
        ObjectPool pool = new GameObject("SparkPool").AddComponent<ObjectPool>();
        pool.prefab = prefab;
        PlayerLoop.RunFrames(1);

        Poolable p = pool.GetObject(new Vector3(3, 4, 0), false);
        Assert.NotSame(prefab, p.gameObject);
        Assert.StartsWith("Spark", p.name);
        Assert.True(p.gameObject.activeInHierarchy);
        Assert.Equal(new Vector3(3, 4, 0), p.transform.position);
        Assert.Same(pool, p.pool);

        p.ReturnToPool();
        // A returned instance is deactivated, not destroyed, which lets the next GetObject reuse
        // it.
        Assert.False(p.gameObject.activeSelf);

        Poolable again = pool.GetObject(new Vector3(-1, 2, 0), false);
        Assert.Same(p, again);
        Assert.True(again.gameObject.activeInHierarchy);
        Assert.Equal(new Vector3(-1, 2, 0), again.transform.position);
        // The only returned instance is already out again, so this request yields a new instance.
        Assert.NotSame(p, pool.GetObject(Vector3.zero, false));
    }
}
