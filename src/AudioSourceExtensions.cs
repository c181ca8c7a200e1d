/*
 * Extension helpers for AudioSource: assign-and-play a clip, pick a random clip, and a coroutine
 * that fades the volume to zero, stops playback, restores the volume and then runs a callback.
 */
using System;
using System.Collections;
using UnityEngine;

public static class AudioSourceExtensions {
    public static void PlayClip(this AudioSource audioSource, AudioClip audioClip) {
        audioSource.clip = audioClip;
        audioSource.Play();
    }

    public static void PlayRandomClip(this AudioSource audioSource, AudioClip[] clips) {
        // The integer Range excludes its upper bound, so index falls in 0..Length-1; an empty
        // array makes clips[0] throw.
        var index = UnityEngine.Random.Range(0, clips.Length);
        audioSource.PlayClip(clips[index]);
    }

    /// <summary>
    /// Run it with StartCoroutine; with duration 2 and starting volume 1, the volume is 0.5 after
    /// one second.
    /// </summary>
    public static IEnumerator StopFadeOut(this AudioSource audioSource, float duration, Action onComplete)
    {
        float startTime = Time.time;
        float endTime = startTime + duration;

        float startingVolume = audioSource.volume;
       
        while (Time.time <= endTime) {
            if (audioSource == null) {
                // If the source is destroyed during the fade, the callback is dropped.
                onComplete = null;
                break;
            }
            float pos = Mathf.Clamp01((Time.time - startTime) / duration);
            audioSource.volume = Mathf.Lerp(startingVolume, 0f, pos);
            yield return null;
        }
        if (audioSource != null) {
            audioSource.Stop();
            // Volume is reset after stopping so the next play starts at the old level.
            audioSource.volume = startingVolume;
        }
        if (onComplete != null) onComplete();
    }
}
