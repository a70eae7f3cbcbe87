// Stand-in for the Unity engine's LeanTween tween library: tweens run over frames with their ease.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only four of LeanTween's ease types exist here.
/// </summary>
public enum LeanTweenType { linear, easeOutQuad, easeInOutQuad, easeInSine }

/// <summary>
/// Only setEase and setOnComplete of LeanTween's chained setters are offered here.
/// </summary>
public class LTDescr
{
    internal GameObject target;
    internal float time, passed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> apply;
    internal Action onComplete;
    internal bool done;

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    internal float Eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
            default: return t;
        }
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();

    static LTDescr Add(GameObject go, float time, Action<float> apply)
    {
        var d = new LTDescr { target = go, time = time, apply = apply };
        s_tweens.Add(d);
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
        Add(gameObject, time, t => callOnUpdate(from + (to - from) * t));

    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time) =>
        Add(gameObject, time, t => callOnUpdate(from + (to - from) * t));

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        float from = 0;
        bool started = false;
        return Add(gameObject, time, t =>
        {
            var tr = gameObject.transform;
            if (!started)
            {
                from = tr.position.x;
                started = true;
            }
            var p = tr.position;
            tr.position = new Vector3(from + (to - from) * t, p.y, p.z);
        });
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = Vector3.zero;
        bool started = false;
        return Add(gameObject, time, t =>
        {
            var tr = gameObject.transform;
            if (!started)
            {
                from = tr.localPosition;
                started = true;
            }
            tr.localPosition = from + (to - from) * t;
        });
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (var d in s_tweens)
            if (d.target == gameObject)
                d.done = true;
        s_tweens.RemoveAll(d => d.done);
    }

    // Called by the engine each frame: moves every tween by the frame's time and completes the
    // finished ones; a tween whose object is destroyed stops.
    internal static void UpdateTweens()
    {
        foreach (var d in s_tweens.ToArray())
        {
            if (d.done)
                continue;
            if (d.target == null)
            {
                d.done = true;
                continue;
            }
            d.passed += Time.deltaTime;
            float t = d.time <= 0 ? 1f : Mathf.Clamp01(d.passed / d.time);
            // Unlike LeanTween, an exception from a tween's update or completion callback is
            // caught here, ends that tween and goes to Engine.Fail.
            try
            {
                d.apply(d.Eased(t));
                if (t >= 1f)
                {
                    d.done = true;
                    d.onComplete?.Invoke();
                }
            }
            catch (Exception e)
            {
                d.done = true;
                Engine.Fail(e);
            }
        }
        s_tweens.RemoveAll(d => d.done);
    }

    internal static void Clear() => s_tweens.Clear();
}
