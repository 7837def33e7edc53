/*
 * Plays a currency particle storm from a given source toward the menu counter for that currency.
 * It picks the prefab and the target from the amount's currency and returns the storm's cancelable
 * promise.
 */
using System;
using UnityEngine;


[CreateAssetMenu(fileName = "EconomyStorm", menuName = "DraleTia/Economy Storm", order = 1040)]
public class EconomyStorm : ScriptableObject
{
    [SerializeField]
    private ParticleStorm coinStormPrefab;
    [SerializeField]
    private ParticleStorm gemStormPrefab;
    [SerializeField]
    private ParticleStorm lifeStormPrefab;


    /// <summary>
    /// Returns null when the amount is zero or negative, when the currency has no case, or when the
    /// prefab or counter target is missing, so callers must handle a null promise. Lives aim at the
    /// counter's own transform rather than a center pivot.
    /// </summary>
    public CancelablePromise CreateAndPlay(EconomyAmount amount, Transform source, float duration = 0.5f)
    {
        if (amount.Count <= 0)
            return null;
        Transform destination;
        ParticleStorm prefab;
        switch (amount.Currency)
        {
            case Currencies.Coins:
                prefab = coinStormPrefab;
                destination = MenuController.Shared.CoinCounter.CenterPivot;
                break;
            case Currencies.Gems:
                prefab = gemStormPrefab;
                destination = MenuController.Shared.GemCounter.CenterPivot;
                break;
            case Currencies.Lives:
                prefab = lifeStormPrefab;
                destination = MenuController.Shared.LifeCounter.transform;
                break;
            default:
                prefab = null;
                destination = null;
                break;
        }
        if (prefab == null || destination == null)
            return null;
        return prefab.CreateAndPlay(source, destination, duration, amount.Count);
    }
}
