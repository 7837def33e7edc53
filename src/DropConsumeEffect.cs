/*
 * Base class for effects that pop a group of drops over time. Initialise records the start time
 * and marks each drop as popping. Every LateUpdate then freezes drops and disables their colliders
 * as impassableTrigger fires, and releases drops back to play after a delay. Once all are released
 * it turns gravity on and destroys itself. passableDrops and releasedDrops are cursors into drops
 * that only move forward, so each drop is frozen and released at most once, and OnDestroy finishes
 * whatever is left.
 */
using System.Linq;
using UnityEngine;

public class DropConsumeEffect : MonoBehaviour
{
	/// <summary>
	/// Total pop time, without delayBase.
	/// </summary>
	public float Duration { get { return delayRange + duration; } }
	[SerializeField] protected float duration = 0.5f;
	[SerializeField] protected ModulatedValue delayRangeCurve;
	[SerializeField] protected float delayBase;
	protected float delayRange;
	protected float delay;
	[SerializeField] protected PopEvents impassableTrigger = PopEvents.PopComplete;
	[SerializeField] protected PopEvents releaseTrigger = PopEvents.ZoomComplete;
	[System.Serializable]
	public struct ModulatedValue
	{
		public float Base;
		public float Power;
		public float Factor;

		public static readonly ModulatedValue Default = new ModulatedValue()
		{
			Base = 0.2f,
			Power = 0.5f,
			Factor = 0.2f
		};

		/// <summary>
		/// Base plus Factor times length to the Power; Default gives 0.2 + 0.2 * sqrt(4) = 0.6 for
		/// four drops.
		/// </summary>
		public float Evaluate(int length)
		{
			return Base + Factor * Mathf.Pow(length, Power);
		}
	}
	[SerializeField] protected bool reversePopOrder;

	public float consumeDelay = 0.12f;
	public Drop[] drops { get; set; }
	public float TimeSinceInitialise { get { return Time.time - initialiseTime; } }
	protected bool isChefHat;

	public int Length => drops.Length;
	protected int passableDrops;
	protected int releasedDrops;
	protected float initialiseTime;

	protected void Initialise(Drop[] _drops)
	{
		initialiseTime = Time.time;
		this.drops = _drops;
		if (reversePopOrder)
		{
			this.drops = Enumerable.Reverse(this.drops).ToArray();
		}
		this.delayRange = delayRangeCurve.Evaluate(drops.Length);
		this.passableDrops = 0;
		this.releasedDrops = 0;
		for (int i = 0; i < drops.Length; i++)
		{
			drops[i].ChangeChainState(Doll.ChainStates.PopStarted);
			drops[i].Doll.AppendSortModifier(Doll.SortModifier.ChainPop);
		}
	}

	protected void Initialise(Drop _drop)
	{
		initialiseTime = Time.time;
		if (_drop is ChefHatDrop)
		{
			isChefHat = true;
		}
		if (drops == null)
		{
			drops = new Drop[] { _drop };
		}
		if (reversePopOrder)
		{
			this.drops = Enumerable.Reverse(this.drops).ToArray();
		}
		this.delayRange = delayRangeCurve.Evaluate(drops.Length);
		this.passableDrops = 0;
		this.releasedDrops = 0;
		_drop.ChangeChainState(Doll.ChainStates.PopStarted);
		_drop.Doll.AppendSortModifier(Doll.SortModifier.ChainPop);
	}

	public void LateUpdate()
	{
		float time = TimeSinceInitialise;

		int count = GetTriggeredCount(impassableTrigger);
		RequireImpassable(count);
		// All remaining drops are released together once drops.Length times consumeDelay has
		// passed: 0.6 s for five drops at 0.12.
		if (time > drops.Length * consumeDelay)
        {
			RequireReleased(drops.Length);
		}

		if (releasedDrops >= drops.Length)
		{
			Play.Shared.GravityOn();
			Destroy(gameObject);
		}
	}
	/// <summary>
	/// Times are measured from delayBase after Initialise. PopDuring spreads drops across
	/// delayRange: with five drops and delayRange 0.4, at 0.2 s it gives floor(1 + 0.5 * 4) = 3.
	/// The first drop counts from time 0.
	/// </summary>
	protected int GetTriggeredCount(PopEvents trigger)
	{
		float time = this.TimeSinceInitialise - this.delayBase;
		switch (trigger)
		{
			case PopEvents.Start: return drops.Length;
			case PopEvents.PopDuring: return Mathf.Clamp(
				Mathf.FloorToInt(1 + (time / this.delayRange) * Mathf.Max(1, drops.Length - 1)),
				0, drops.Length);
			case PopEvents.PopComplete: return time >= this.delayRange ? drops.Length : 0;
			case PopEvents.ZoomDuring: return Mathf.Clamp(
				Mathf.FloorToInt(1 + ((time - duration) / this.delayRange) * Mathf.Max(1, drops.Length - 1)),
				0, drops.Length);
			case PopEvents.ZoomComplete: return time >= this.delayRange + duration ? drops.Length : 0;
			default: throw new System.ArgumentOutOfRangeException(nameof(trigger));
		}
	}

	public enum PopEvents
    {
        Start,
		PopDuring,
        PopComplete,
        ZoomDuring,
        ZoomComplete,
    }

	public void Discard()
	{
		// OnDestroy runs now and again when Unity destroys the object; the second run finds
		// passableDrops at 0 and releasedDrops at drops.Length, so it does nothing.
		this.OnDestroy();
		Destroy(gameObject);
	}

	public void OnDisable()
	{
		// Destroying here lets OnDestroy return unreleased drops; after a normal finish
		// releasedDrops already equals drops.Length, so no warning is logged.
		if (releasedDrops < drops.Length)
		{
			Debug.LogWarning("ChainPop disabled before complete, assuming intention is to destroy and cleanup.");
			Destroy(gameObject);
		}
	}

	public void OnDestroy()
	{
		while (passableDrops > 0)
		{
			Drop drop = drops[passableDrops - 1];
			passableDrops--;
			if (drop == null)
			{
				continue;
			}
			UnmakeImpassable(drop);
		}

		while (releasedDrops < drops.Length)
		{
			Drop drop = drops[releasedDrops];
			releasedDrops++;
			if (drop == null)
			{
				continue;
			}
			ReleaseDrop(drop);
		}
	}

	public void RequireImpassable(int count = int.MaxValue)
	{
		count = System.Math.Min(count, drops.Length);
		while (passableDrops < count)
		{
			Drop drop = drops[passableDrops];
			passableDrops++;
			if (drop == null)
			{
				continue;
			}

			MakeImpassable(drop);
		}
	}

	private void RequireReleased(int count = int.MaxValue)
	{
		count = System.Math.Min(count, drops.Length);
		while (this.releasedDrops < count)
		{
			Drop drop = drops[releasedDrops];
			this.releasedDrops++;
			if (drop == null)
			{
				continue;
			}

			UnmakeImpassable(drop);
			ReleaseDrop(drop);
			// The slot is cleared so OnDestroy and later passes skip this drop.
			drops[releasedDrops - 1] = null;
		}
	}

	protected void MakeImpassable(Drop drop)
	{
		// SetFrozen runs inside the collider loop, so a drop with no circle colliders stays
		// unfrozen.
		for (int i = 0; i < drop.CircleColliders.Length; i++)
		{
			drop.SetFrozen(true);
			drop.CircleColliders[i].enabled = false;
		}
	}

	protected void UnmakeImpassable(Drop drop)
	{
		for (int i = 0; i < drop.CircleColliders.Length; i++)
		{
			drop.SetFrozen(false);
			drop.CircleColliders[i].enabled = true;
		}
	}

	/// <summary>
	/// Undoes the pop's visual offset and scale before handing the drop back through
	/// Play.Shared.ReleaseDrop.
	/// </summary>
	protected virtual void ReleaseDrop(Drop drop)
	{
		drop.GetVisualsTransform().localPosition = Vector3.zero;
		drop.GetVisualsTransform().localScale = Vector3.one;
		drop.Doll.RemoveSortModifier(Doll.SortModifier.ChainPop);
		drop.ChangeChainState(Doll.ChainStates.NoChain);
		Play.Shared.ReleaseDrop(drop); 
	}
	public float GetPopDelay(int dropId)
    {
        
        // Spreads start times evenly across delayRange: five drops with delayBase 0.1 and
        // delayRange 0.4 give drop 2 a delay of 0.3. A single drop gets 0, without delayBase.
        return drops.Length <= 1
				? 0
				: delayBase + delayRange * dropId / (drops.Length - 1);
    }

	public float GetTimeUntilAnimate(int dropId)
    {
		return drops.Length <= 1
				? 0
				: delayRange * dropId / (drops.Length - 1) - (this.TimeSinceInitialise - this.delayBase);
	}

	public float GetTimeUntilConsume(int dropId)
    {
		return GetTimeUntilAnimate(dropId) + this.duration;
    }

	/// <summary>
	/// Fraction of the remaining eased distance covered between time0 and time1, for lerping each
	/// frame. Duration 1, power 2 and times 0.5 and 0.6 give (0.36 - 0.25) / 0.75 ≈ 0.147; once
	/// value0 reaches 1 it returns 1.
	/// </summary>
	protected float GetLerp_PowerIn(float time0, float time1, float delay, float duration, float power)
	{
		float value0 = Mathf.Pow(Mathf.InverseLerp(0, duration, time0 - delay), power);
		float value1 = Mathf.Pow(Mathf.InverseLerp(0, duration, time1 - delay), power);
		return value0 >= 1 ? 1 : (value1 - value0) / (1 - value0);
	}
	protected float GetLerp_PowerInOut(float time0, float time1, float delay, float duration, float power)
	{
		float value0 = PowerInOut(Mathf.InverseLerp(0, duration, time0 - delay), power);
		float value1 = PowerInOut(Mathf.InverseLerp(0, duration, time1 - delay), power);
		return value0 >= 1 ? 1 : (value1 - value0) / (1 - value0);
	}
	protected float PowerInOut(float value, float power)
	{
		// Symmetric ease: with power 2, 0.25 maps to 0.125 and 0.75 to 0.875.
		return value < 0.5f ? Mathf.Pow(value / 0.5f, power) * 0.5f : 1 - Mathf.Pow((1 - value) / 0.5f, power) * 0.5f;
	}
}
