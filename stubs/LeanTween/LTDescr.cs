// Stand-in for LeanTween's LTDescr: one running tween from a start to an end value over a time, with its easing.
using System;
using UnityEngine;

public class LTDescr
{
    internal GameObject owner;
    internal float from;
    internal float to;
    internal float time;
    internal float passed;
    internal bool started;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Func<float> getStart;      // reads the start value on the first frame, when the tween has no fixed start
    internal Action<float> apply;

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    // Stops this tween if gameObject is its owner.
    public LTDescr cancel(GameObject gameObject)
    {
        if ((object)gameObject == (object)owner)
            LeanTween.Remove(this);
        return this;
    }

    // Advances by dt; false once the tween has ended (the end value is then applied exactly).
    internal bool Step(float dt)
    {
        if (!started)
        {
            started = true;
            if (getStart != null)
                from = getStart();
        }
        passed += dt;
        if (time <= 0f || passed >= time)
        {
            apply(to);
            return false;
        }
        apply(Ease(ease, from, to, passed / time));
        return true;
    }

    internal static float Ease(LeanTweenType type, float start, float end, float t)
    {
        float change = end - start;
        switch (type)
        {
            case LeanTweenType.easeOutQuad:
                return -change * t * (t - 2f) + start;
            case LeanTweenType.easeOutExpo:
                return change * (-Mathf.Pow(2f, -10f * t) + 1f) + start;
            case LeanTweenType.easeOutElastic:
                {
                    if (t <= 0f)
                        return start;
                    if (t >= 1f)
                        return end;
                    float p = 0.3f;
                    float s = p / 4f;
                    return change * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * (2f * Mathf.PI) / p) + change + start;
                }
            default:
                return start + change * t;
        }
    }
}
