/*
 * Extension helpers: an in-place shuffle driven by Unity's random range, and alpha get, set and
 * tween on a GameObject. The alpha helpers go through a FadableObject component, which is added
 * when missing and initialised before every use.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TypeExtensions
{
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            T tmp = list[i];
            // The integer Range excludes its maximum, so each slot swaps with itself or a later
            // one, giving a Fisher–Yates shuffle.
            int rnd = UnityEngine.Random.Range(i, list.Count);
            list[i] = list[rnd];
            list[rnd] = tmp;
        }
    }

    public static void TweenAlpha(this GameObject go, float alpha, float fadeTime = -1, float delay = 0, System.Action<GameObject> onComplete = null)
    {
        // An inactive object gets the alpha at once, and onComplete is not called.
        if (!go.activeInHierarchy)
        {
            go.SetAlpha(alpha);
            return;
        }

        var el = go.GetComponent<FadableObject>();
        if (!el)
        {
            el = go.AddComponent<FadableObject>();
        }
        el.Init();
        el.TweenAlpha(alpha, fadeTime, delay, onComplete);
    }

    public static void SetAlpha(this GameObject go, float alpha)
    {
        var el = go.GetComponent<FadableObject>();
        if (!el)
        {
            el = go.AddComponent<FadableObject>();
        }
        el.Init();
        el.AlphaSelf = alpha;
    }

    public static float GetAlpha(this GameObject go)
    {
        var el = go.GetComponent<FadableObject>();
        if (!el)
        {
            el = go.AddComponent<FadableObject>();
        }
        el.Init();
        return el.AlphaSelf;
    }

}
