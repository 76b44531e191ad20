// Stand-in for the LeanTween asset-store library: move and scale tweens that run frame by frame,
// linear unless an ease is chosen (Penner's ease equations).
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal bool scale;
    internal Vector3 from, to;
    internal float time, passed;
    internal Func<float, float> ease = t => t;

    public LTDescr setEaseInOutSine()
    {
        ease = t => -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
        return this;
    }

    public LTDescr setEaseOutBack()
    {
        const float s = 1.70158f;
        ease = t => (t - 1f) * (t - 1f) * ((s + 1f) * (t - 1f) + s) + 1f;
        return this;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    /// <summary>Moves the world position to `to` in `time` seconds.</summary>
    public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Add(gameObject, false, gameObject.transform.position, to, time);
    /// <summary>Scales localScale to `to` in `time` seconds.</summary>
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Add(gameObject, true, gameObject.transform.localScale, to, time);

    static LTDescr Add(GameObject target, bool scale, Vector3 from, Vector3 to, float time)
    {
        var tween = new LTDescr { target = target, scale = scale, from = from, to = to, time = time };
        tweens.Add(tween);
        return tween;
    }

    /// <summary>Advances every tween by Time.deltaTime; a finished one sits exactly at its target.</summary>
    internal static void Tick()
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (!tween.target)
            {
                tweens.Remove(tween);
                continue;
            }
            tween.passed += Time.deltaTime;
            bool done = tween.passed >= tween.time - 1e-5f;
            Vector3 value = done ? tween.to : Vector3.LerpUnclamped(tween.from, tween.to, tween.ease(tween.passed / tween.time));
            if (tween.scale) tween.target.transform.localScale = value;
            else tween.target.transform.position = value;
            if (done) tweens.Remove(tween);
        }
    }

    internal static void Clear() => tweens.Clear();
}
