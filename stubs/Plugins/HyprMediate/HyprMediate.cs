// Stand-in for the HyprMediate ad SDK: inventory is always available; an ad "plays" for a few seconds of game frames, then the listener hears started, finished and reward in that order.
using System.Collections;
using UnityEngine;

public static class HyprMediate
{
    private const float AdDuration = 3f;

    private static HyprMediateListener listener;

    public static void Initialize(string appId, string userId, HyprMediateListener listener)
    {
        HyprMediate.listener = listener;
    }

    public static void CheckInventory()
    {
        if (listener != null)
            listener.HyprMediateCanShowAd(true);
    }

    public static void ShowAd()
    {
        if (listener != null)
            HyprMediateAdRunner.Play(listener, AdDuration);
    }
}

/// <summary>
/// Runs the ads; made on first use and kept across scenes.
/// </summary>
public class HyprMediateAdRunner : MonoBehaviour
{
    private static HyprMediateAdRunner runner;

    public static void Play(HyprMediateListener listener, float duration)
    {
        if (runner == null)
        {
            var go = new GameObject("HyprMediateAdRunner");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<HyprMediateAdRunner>();
        }
        runner.StartCoroutine(runner.PlayAd(listener, duration));
    }

    /// <summary>
    /// The ad covers the game, so it runs on unscaled time.
    /// </summary>
    private IEnumerator PlayAd(HyprMediateListener listener, float duration)
    {
        Debug.Log("HyprMediate: ad playing");
        listener.HyprMediateAdStarted();
        for (float played = 0f; played < duration; played += Time.unscaledDeltaTime)
            yield return null;
        listener.HyprMediateAdFinished();
        listener.HyprMediateRewardDelivered(new HyprMediateReward { virtualCurrencyAmount = 1, virtualCurrencyName = "Reward" });
    }
}
