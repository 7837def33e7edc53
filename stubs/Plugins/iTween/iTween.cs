// Stand-in for the iTween plug-in: MoveTo, ScaleTo and AudioTo as the scripts call them. Each tween is an iTween component on the target that changes the value evenly over the given time, frame by frame, and removes itself at the end.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private enum Kind
    {
        Move,
        Scale,
        Audio,
    }

    private bool launched;
    private Kind kind;
    private float time;
    private float elapsed;
    private bool ignoreTimeScale;
    private Vector3 from;
    private Vector3 to;
    private AudioSource audioSource;
    private float fromVolume;
    private float toVolume;
    private float fromPitch;
    private float toPitch;

    /// <summary>
    /// Moves the object's world position to position.
    /// </summary>
    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        iTween tween = Launch(target, Kind.Move, time, false);
        tween.from = target.transform.position;
        tween.to = position;
    }

    /// <summary>
    /// Scales the object's local scale to scale.
    /// </summary>
    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        iTween tween = Launch(target, Kind.Scale, time, false);
        tween.from = target.transform.localScale;
        tween.to = scale;
    }

    /// <summary>
    /// Fades the volume and pitch of the object's AudioSource. Keys: volume, pitch, time,
    /// ignoretimescale; a missing volume or pitch stays as it is.
    /// </summary>
    public static void AudioTo(GameObject target, Hashtable args)
    {
        AudioSource source = target.GetComponent<AudioSource>();
        if (source == null)
        {
            Debug.LogError("iTween.AudioTo: no AudioSource on " + target.name);
            return;
        }
        iTween tween = Launch(target, Kind.Audio, GetFloat(args, "time", 0f), args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"]);
        tween.audioSource = source;
        tween.fromVolume = source.volume;
        tween.toVolume = GetFloat(args, "volume", source.volume);
        tween.fromPitch = source.pitch;
        tween.toPitch = GetFloat(args, "pitch", source.pitch);
    }

    /// <summary>
    /// Pairs of key and value.
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
            throw new ArgumentException("iTween.Hash needs pairs of key and value");
        var hash = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    private static float GetFloat(Hashtable args, string key, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    /// <summary>
    /// A new tween of a kind replaces the one of that kind already running on the object.
    /// </summary>
    private static iTween Launch(GameObject target, Kind kind, float time, bool ignoreTimeScale)
    {
        foreach (iTween running in target.GetComponents<iTween>())
        {
            if (running.launched && running.kind == kind)
            {
                running.launched = false;
                running.enabled = false;
                Destroy(running);
            }
        }
        iTween tween = target.AddComponent<iTween>();
        tween.launched = true;
        tween.kind = kind;
        tween.time = time;
        tween.ignoreTimeScale = ignoreTimeScale;
        return tween;
    }

    private void Update()
    {
        // A copy made by Instantiate carries no tween.
        if (!launched)
        {
            Destroy(this);
            return;
        }

        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        switch (kind)
        {
            case Kind.Move:
                transform.position = Vector3.Lerp(from, to, t);
                break;
            case Kind.Scale:
                transform.localScale = Vector3.Lerp(from, to, t);
                break;
            case Kind.Audio:
                if (audioSource != null)
                {
                    audioSource.volume = Mathf.Lerp(fromVolume, toVolume, t);
                    audioSource.pitch = Mathf.Lerp(fromPitch, toPitch, t);
                }
                break;
        }

        if (t >= 1f)
        {
            launched = false;
            Destroy(this);
        }
    }
}
