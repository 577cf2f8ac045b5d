// Stand-in for LeanTween: tweens values over the frames of the player loop, driven by a hidden "~LeanTween" object.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    static LeanTween s_driver;
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();

    // Calls onUpdate each frame with the eased value from 'from' to 'to' over 'time' seconds, last with 'to'.
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        LTDescr d = Add(gameObject, to, time, callOnUpdate);
        d.from = from;
        return d;
    }

    // Tweens the x of the object's local scale.
    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, to, time, v => { Vector3 s = t.localScale; s.x = v; t.localScale = s; });
        d.getStart = () => t.localScale.x;
        return d;
    }

    // Tweens the y Euler angle of the object, the short way round.
    public static LTDescr rotateY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, to, time, v => { Vector3 e = t.eulerAngles; e.y = v; t.eulerAngles = e; });
        d.getStart = () =>
        {
            float from = t.eulerAngles.y;
            d.to = ClosestRot(from, d.to);
            return from;
        };
        return d;
    }

    static float ClosestRot(float from, float to)
    {
        float minus = to - 360f;
        float plus = to + 360f;
        float best = to;
        if (Mathf.Abs(minus - from) < Mathf.Abs(best - from))
            best = minus;
        if (Mathf.Abs(plus - from) < Mathf.Abs(best - from))
            best = plus;
        return best;
    }

    static LTDescr Add(GameObject owner, float to, float time, Action<float> apply)
    {
        if (s_driver == null)
        {
            s_tweens.Clear();
            GameObject go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            s_driver = go.AddComponent<LeanTween>();
        }
        LTDescr d = new LTDescr();
        d.owner = owner;
        d.to = to;
        d.time = time;
        d.apply = apply;
        s_tweens.Add(d);
        return d;
    }

    internal static void Remove(LTDescr d)
    {
        s_tweens.Remove(d);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        foreach (LTDescr d in s_tweens.ToArray())
        {
            if (!s_tweens.Contains(d))
                continue;
            // A tween whose owner is gone stops, as its target is gone too.
            if (d.owner == null || !d.Step(dt))
                s_tweens.Remove(d);
        }
    }

    void OnDestroy()
    {
        if ((object)s_driver == this)
        {
            s_driver = null;
            s_tweens.Clear();
        }
    }
}
