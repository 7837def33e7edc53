/*
 * Shared format strings and helpers for turning numbers into display text. The timer path splits a
 * second count into days, hours, minutes and seconds with DecomposeTimer, then
 * FormatDecomposedTimer prints up to a given number of units, starting from the largest nonzero
 * one. Past and very distant times print as fixed words instead.
 */
using UnityEngine;
using System.Text;

public static class Formatting
{
	public const string ScoreFormat = "{0:#,###0}";
	public const string LargeNumberFormat = "{0:#,###0}";
	public const string BonusFormat = "+{0}";
	public const string PercentageBonusFormat = "{0}% Bonus";
	public const int DistantFutureDays = 100;
	
	
	public static int? GetPercentageBonus(float value)
	{
		// Example: 1.25 gives 25; 1.0 or less gives 0 or below, so the result is null.
		int percentBonus = Mathf.RoundToInt(value * 100) - 100;
		return percentBonus <= 0 ? (int?)null : percentBonus;
	}
	public enum DecomposedTimerStates
	{
		Past,
		NearFuture,
		DistantFuture,
	}

	public struct TimerDecomposition
	{
		public DecomposedTimerStates State;
		public int Seconds;
		public int Minutes;
		public int Hours;
		public int Days;
	}

	/// <summary>
	/// Example: 90061 s carries to 1501 min 1 s, then 25 h 1 min, then 1 d 1 h. Each carry runs
	/// only while the lower unit reaches its period, and the &amp;&amp; chain stops at the first
	/// that does not. DistantFuture therefore needs every carry plus at least 100 days.
	/// </summary>
	public static TimerDecomposition DecomposeTimer(int s)
	{
		if (s < 0)
		{
			return new TimerDecomposition()
			{
				State = DecomposedTimerStates.Past
			};
		}

		TimerDecomposition timer = new TimerDecomposition();
		timer.Seconds = s;
		if (ChainTimerDecompose(60, ref timer.Seconds, ref timer.Minutes) &&
		    ChainTimerDecompose(60, ref timer.Minutes, ref timer.Hours) &&
		    ChainTimerDecompose(24, ref timer.Hours, ref timer.Days) &&
		    timer.Days >= DistantFutureDays)
		{
			timer.State = DecomposedTimerStates.DistantFuture;
		}
		else
		{
			timer.State = DecomposedTimerStates.NearFuture;
		}
		
		return timer;
	}
	
	private static bool ChainTimerDecompose(int period, ref int lower, ref int higher)
	{
		if (lower < period)
		{
			return false;
		}

		// Moves whole periods up one unit and keeps the remainder, e.g. 125 s becomes 2 min 5 s.
		int overflow = lower / period;
		higher += overflow;
		lower -= overflow * period;
		return true;
	}
	
	/// <summary>
	/// Static buffer that is cleared and reused on every call.
	/// </summary>
	private static StringBuilder formatDecomposedTimerBuffer;
	public static string FormatDecomposedTimer(TimerDecomposition timer, int elementCount)
	{
		if (formatDecomposedTimerBuffer == null)
		{
			formatDecomposedTimerBuffer = new StringBuilder(32);
		}
		else
		{
			formatDecomposedTimerBuffer.Length = 0;
		}
		
		StringBuilder b = formatDecomposedTimerBuffer;

		if (timer.State == DecomposedTimerStates.Past)
		{
			return "Earlier";
		}
		else if (timer.State == DecomposedTimerStates.DistantFuture)
		{
			return "A Long Time";
		}

		// whether or not to include lesser precision elements in the stack
		bool skipUntilNonZero = false;

		// composite string start string builder
		if (skipUntilNonZero || timer.Days > 0)
		{
			if (elementCount > 0)
			{
				elementCount--;
				if (b.Length > 0)
				{
					b.Append(" ");
				}
				b.Append(timer.Days.ToString(skipUntilNonZero ? "00" : "0") + "d");
				skipUntilNonZero = true;
			}
		}
		
		if (skipUntilNonZero || timer.Hours > 0)
		{
			if (elementCount > 0)
			{
				elementCount--;
				if (b.Length > 0)
				{
					b.Append(" ");
				}
				b.Append(timer.Hours.ToString(skipUntilNonZero ? "00" : "0") + "h");
				skipUntilNonZero = true;
			}
		}
		
		if (skipUntilNonZero || timer.Minutes > 0)
		{
			if (elementCount > 0)
			{
				elementCount--;
				if (b.Length > 0)
				{
					b.Append(" ");
				}
				b.Append(timer.Minutes.ToString(skipUntilNonZero ? "00" : "0") + "m");
				skipUntilNonZero = true;
			}
		}
		
		// Seconds are printed even when zero if a slot is left, so 0 seconds gives "0s".
		if (elementCount > 0)
		{
			elementCount--;
			if (b.Length > 0)
			{
				b.Append(" ");
			}
			b.Append(timer.Seconds.ToString(skipUntilNonZero ? "00" : "0") + "s");
			skipUntilNonZero = true;
		}

		return b.ToString();
	}
	
	public const int ShortElementCount = 2;
	public const int LongElementCount = 3;
	
	public static string FormatLongTimer(int s, int elementCount)
	{
		return FormatDecomposedTimer(DecomposeTimer(s), elementCount);
	}
		
	
	/// <summary>
	/// Represents the score/100 as a short round number.
	/// E.g. if scorePer100 = 43,
	///     43/100 = 0 floored
	///     (43%100)/10 = 4 != 0
	///     0 + 1 = 1
	/// Result: 1
	/// </summary>
	/// <param name="scorePer100">Score (in the display format)</param>
	public static string ScorePer100Format(int scorePer100)
	{
		// Only the tens digit of the remainder is checked: 250 gives "3", but 207 gives "2".
		int floored = scorePer100 / 100;
		int remaining = (scorePer100 % 100) / 10;
		if (remaining == 0)
		{
			return floored.ToString();
		}
		return (floored + 1).ToString();
	}
}
