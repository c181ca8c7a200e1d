using System;
using System.Collections;
using UnityEngine;

public static class TransformExtensions {
    /// <summary>
    /// Run as a coroutine: moves the local position to target over seconds, shaped by easing, and
    /// ends exactly on it. If the transform is destroyed mid-move the callback is dropped.
    /// </summary>
    public static IEnumerator LocalMoveToThroughTime(this Transform transform, Vector3 target, float seconds, Easing easing, Action onComplete)
    {
        Vector3 start = transform.localPosition;
        float startTime = Time.time;

        while (Time.time < startTime + seconds) {
            if (transform == null) yield break;
            transform.localPosition = start + (target - start) * Ease((Time.time - startTime) / seconds, easing);
            yield return null;
        }
        if (transform == null) yield break;
        transform.localPosition = target;
        if (onComplete != null) onComplete();
    }

    /// <summary>
    /// Run as a coroutine: each swing scales to target and back to the starting scale over
    /// secondsPerSwing, shaped by easing; after the given number of swings it ends on the starting
    /// scale. If the transform is destroyed mid-way the callback is dropped.
    /// </summary>
    public static IEnumerator ScaleByTypePingPong(this Transform transform, Vector3 target, int swings, float secondsPerSwing, Easing easing, Action onComplete)
    {
        Vector3 start = transform.localScale;
        float startTime = Time.time;

        while (Time.time - startTime < swings * secondsPerSwing) {
            if (transform == null) yield break;
            // 0 to 1 on the way out, 1 to 2 on the way back.
            float pos = (Time.time - startTime) % secondsPerSwing / secondsPerSwing * 2;
            transform.localScale = start + (target - start) * Ease(pos <= 1 ? pos : 2 - pos, easing);
            yield return null;
        }
        if (transform == null) yield break;
        transform.localScale = start;
        if (onComplete != null) onComplete();
    }

    private static float Ease(float t, Easing easing) {
        // Linear is the only easing: progress passes through unchanged.
        return t;
    }
}
