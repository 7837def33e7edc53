using UnityEngine;
using System;

public static class Easing
{
	/// <summary>
	/// Length of the first bounce arc in Bounce, as a fraction of t in 0..1.
	/// </summary>
	public const float FirstBounceDuration = 1/2.75f;

	/// <summary>
	/// Moves from toward to by shrinking the distance's power-th root by amount, so steps slow as
	/// the value nears the target. choke adds to the distance before the root and is subtracted
	/// after, which keeps the final steps from becoming vanishingly small. Example: from 9, to 0,
	/// power 2, amount 1, choke 0 gives root 3, then 2, so the result is 4.
	/// </summary>
	public static float PowerEase(float from, float to, float power, float amount, float choke = 0)
	{
		float x = Mathf.Pow(Math.Abs(from - to) + choke ,1/power);
		x = Math.Max(x - amount, 0);
		float val = to + (from < to ? -1 : 1) * Mathf.Max( Mathf.Pow(x, power) - choke,0);
		if (val == from) // this is needed to counter floating point errors that don't reach the final value
		{
			val = to;
		}
		return val;
	}
	
	public static Vector2 PowerEase(Vector2 from, Vector2 to, float power, float amount)
	{
		// Eases the distance as a scalar, then scales the original offset by the remaining
		// fraction, so the path stays a straight line toward to.
		Vector2 v = to - from;
		float orig = v.magnitude;
		// Zero-length offsets return to directly to avoid dividing by zero.
		if(orig <= float.Epsilon)
		{
			return to;
		}
		
		float val = PowerEase(orig, 0, power, amount);
		return to - v * val/orig;
	}
	
	public static Vector3 PowerEase(Vector3 from, Vector3 to, float power, float amount)
	{
		Vector3 v = to - from;
		float orig = v.magnitude;
		if(orig <= float.Epsilon)
		{
			return to;
		}
		
		float val = PowerEase(orig, 0, power, amount);
		return to - v * val/orig;
	}
	
	// Please remember, "time" should ALWAYS refer to INCREASING time! (0 > time > duration)
	// Note: this formula calculates lerp amount; it cannot be used for anything else
	public static float Stateful (float time, float dt, float duration, Func<float, float, float, float, float> fn, float power = 2)
	{
		if (dt == 0)
			return 0;
		// Returns the fraction of the remaining distance to cover this frame, so that lerping the
		// current value by it each frame follows fn over duration. Example for PowerIn with power
		// 2, duration 1, time 0.5, dt 0.25: previous 0.5625, current 0.25, result about 0.556.
		var currentPosition = fn(1, 0, power, Mathf.Clamp01(time / duration));
		var prevPosition = fn(1, 0, power, Mathf.Clamp01((time - dt) / duration));
		// Once the previous position has reached 0 the motion is finished, so 1 snaps to the
		// target.
		return prevPosition > 0 ? (prevPosition - currentPosition) / prevPosition : 1;
	}
	
	// Useful for cheap easeOut movements
	// lerpAmount = Easing.StatefulPowerIn(timeElapsed, Time.deltaTime, duration, power);
	public static float StatefulPowerIn (float time, float dt, float duration, float power = 2)
	{
		if (dt == 0)
			return 0;
		var currentPosition = PowerIn(1, 0, power, Mathf.Clamp01(time / duration));
		var prevPosition = PowerIn(1, 0, power, Mathf.Clamp01((time - dt) / duration));
		return prevPosition > 0 ? (prevPosition - currentPosition) / prevPosition : 1;
	}
	
	// Useful for cheap easeOut movements
	// lerpAmount = Easing.StatefulPowerOut(timeElapsed, Time.deltaTime, duration, power);
	public static float StatefulPowerOut (float time, float dt, float duration, float power = 2)
	{
		if (dt == 0)
			return 0;
		float currentPosition = PowerOut(1, 0, power, Mathf.Clamp01(time / duration));
		float prevPosition = PowerOut(1, 0, power, Mathf.Clamp01((time - dt) / duration));
		return prevPosition > 0 ? (prevPosition - currentPosition) / prevPosition : 1;
	}

	// Useful for cheap easeOut movements
	// lerpAmount = Easing.StatefulPowerInOut(timeElapsed, Time.deltaTime, duration, power);
	public static float StatefulPowerInOut (float time, float dt, float duration, float power = 2)
	{
		if (dt == 0)
			return 0;
		float currentPosition = PowerInOut(1, 0, power, Mathf.Clamp01(time / duration));
		float prevPosition = PowerInOut(1, 0, power, Mathf.Clamp01((time - dt) / duration));
		return prevPosition > 0 ? (prevPosition - currentPosition) / prevPosition : 1;
	}

	// Given lerp, interpolates from/to a point on a sinusoidal arc that constantly aproaches the destination
	// reaching it right at the end of time. Useful when we want movement to "never stop", yet we want it to
	// react quickly.
	// The arrival point is set as a fraction of the lerp function.
	public static float SlerpOut (float from, float to, float lerp)
	{
		lerp = 1 - lerp;
		return from + (to - from) * (1 - lerp * lerp);
	}
	
	// Given lerp, interpolates from/to a point on a sinusoidal arc that constantly aproaches the destination
	// reaching it right at the end of time. Useful when we want movement to "never stop", yet we want it to
    // react quickly.
    // The starting point is set as a fraction of the lerp function.
	public static float SlerpIn (float from, float to, float lerp)
	{
		return from + (to - from) * (lerp * lerp);
	}

	// interpolates from/to a point on a curve that constantly aproaches the destination
	// reaching it right at the end of time. 
	public static float PowerIn(float from, float to, float power, float lerp)
	{
		return from + (to - from) * (float)Math.Pow(lerp, power);
	}
	
	public static float PowerOut (float from, float to, float power, float lerp)
	{
		return from + (to - from) * (1 - (float)Math.Pow(1 - lerp, power));
	}
	
	// Approaches value at a constant rate.
	public static float ConstantRate(float from, float to, float amount)
	{
		// When within one step, snaps to to so the value cannot overshoot or oscillate.
		if(Math.Abs(from - to) < amount)
		{
			return to;
		}
		else
		{
			return from + Math.Sign(to - from) * amount;
		}
	}
	
	// Overshoots the destination a little
	public static float BackEase (float from, float to, float amplitude, float lerp)
	{
		var env = 1 - lerp;
		return to + (from - to) * (env * env * env - env * amplitude * Mathf.Sin(env * Mathf.PI));
	}
	
	// Useful for tense, oscillatory idle motions, as well as triumphant victory dances
	// lerp = ((Time.time - vibrationStart) % vibrationDuration) / vibrationDuration
	// Pulses is how many pulses are expected through the duration.
	public static float BubbleEase (float from, float to, float amplitude, float pulses, float lerp)
	{
		var radian = lerp * pulses * 2 * Mathf.PI;
		// amplitude / 2 raised to 10 * lerp is the decay envelope; with amplitude below 2 the
		// pulses die out as lerp approaches 1.
		return to + (from - to) * Mathf.Pow(amplitude / 2, 10 * lerp) * Mathf.Cos(radian);
	}

	public static float PowerInOut(float from, float to, float power, float lerp)
	{
		return Mathf.Lerp(
			from,
			to,
			lerp < 0.5f ? Mathf.Pow(lerp * 2, power) / 2 : 1 - Mathf.Pow((1 - lerp) * 2, power) / 2);
	}

	/// <summary>
	/// Piecewise parabolas meeting at 1, 2, 2.5 and 2.75 over 2.75; each branch shifts t to its
	/// arc's peak, and the constants are the heights those peaks reach (0.75, 0.9375, 0.984375).
	/// </summary>
	public static float Bounce(float from, float to, float t)
	{
		var delta = (to - from);
		if (t < FirstBounceDuration)
			return delta * (7.5625f * t * t) + from;
		else if (t < 2 / 2.75f)
			return delta * (7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f) + from;
		else if (t < 2.5f / 2.75f)
			return delta * (7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f) + from;
		else
			return delta * (7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f) + from;
	}

	private static float InversePowerIn(float value, float power)
	{
		return Mathf.Pow(value, 1f / power);
	}
	
	private static float InversePowerOut(float value, float power)
	{
		return 1f - Mathf.Pow(1f - value, 1f / power);
	}
	
	/// <summary>
	/// Inverse of the PowerInOut curve for 0..1: given an eased value, returns the lerp that
	/// produces it. Example with power 2 and value 0.125 gives 0.25.
	/// </summary>
	public static float InversePowerInOut(float value, float power)
	{
		if (value < 0.5f)
		{
			return InversePowerIn(value / 0.5f, power) * 0.5f;
		}
		else
		{
			return InversePowerOut((value - 0.5f) / 0.5f, power) * 0.5f + 0.5f;
		}
	}
}
