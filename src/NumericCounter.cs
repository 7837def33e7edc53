/*
 * Displays an integer that can snap to a value, roll to a new one with a colored flash, or pulse a
 * warning color. The Start coroutine plays queued animations one at a time for the component's
 * lifetime. Value changes as soon as an animation is requested, not when it plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class NumericCounter : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI numberText;
	[SerializeField]
	private float changeFlashDuration;
	[SerializeField]
	private Color gainFlashColor;
	[SerializeField]
	private Color lossFlashColor;
	[SerializeField]
	private int warnPulses;
	[SerializeField]
	private float warnFlashDuration;
	[SerializeField]
	private Color warnFlashColor;

	private int value;

	public int Value { get { return value; } }

	private bool isStarted;

	private Queue<Func<IEnumerator>> queue = new Queue<Func<IEnumerator>>();

	private Color baseColor;

	private int warnIndex;

	protected abstract int LiveValue { get; }

	protected IEnumerator Start()
	{
		baseColor = numberText.color;
		SnapTo(LiveValue);

		while (true)
		{
			if (queue.Count > 0)
			{
				// Waits for the whole animation, so queued requests never overlap.
				yield return StartCoroutine(queue.Dequeue()());
			}
			else
			{
				yield return null;
			}
		}
	}

	public void MakeLive()
	{
		SnapTo(LiveValue);
	}

	public void SnapTo(int value)
	{
		this.value = value;
		numberText.text = string.Format(Formatting.LargeNumberFormat, value);
	}

	public BeginAndEndPromise AnimateTo(int targetValue, float duration = 0.5f)
	{
		var promise = new BeginAndEndPromise.Invokable();

		var startValue = value;
		// Value is set before the queued animation plays, so a second call rolls from this target,
		// e.g. 100 to 200, then 200 to 150.
		value = targetValue;
		queue.Enqueue(() => AnimateTo(promise, startValue, targetValue, duration));

		return promise;
	}

	public IEnumerator AnimateTo(BeginAndEndPromise.Invokable promise, int startValue, int targetValue, float duration)
	{
		promise.RaiseDidBegin();

		var rollYield = StartCoroutine(RollNumberTo(startValue, targetValue, duration));
		// Runs alongside the roll; gains flash gainFlashColor, while equal values and losses flash
		// lossFlashColor.
		var flashYield = StartCoroutine(Flash(targetValue > startValue ? gainFlashColor : lossFlashColor, changeFlashDuration));

		yield return rollYield;
		yield return flashYield;

		promise.RaiseDidEnd();
	}

	public EndPromise Warn()
	{
		var promise = new EndPromise.Invokable();

		var index = ++warnIndex;
		queue.Enqueue(() => Warn(promise, index));

		return promise;
	}

	private IEnumerator Warn(EndPromise.Invokable promise, int index)
	{
		// Only the latest requested warning pulses; older queued ones end at once, so a burst of
		// Warn calls collapses into one.
		if (warnIndex != index)
		{
			promise.RaiseDidEnd();
			yield break;
		}

		for (int i = 0; i < warnPulses; i++)
		{
			yield return StartCoroutine(Flash(warnFlashColor, warnFlashDuration));
		}
		promise.RaiseDidEnd();
	}

	private IEnumerator RollNumberTo(int startValue, int targetValue, float duration)
	{
		var timer = 0f;
		while (timer < duration)
		{
			var lerp = Mathf.Clamp01(timer / duration);
			// Rounded and clamped to the range between the two values, e.g. 100 to 200 over 0.5 s
			// shows 150 after 0.25 s.
			numberText.text = string.Format(Formatting.LargeNumberFormat, Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(startValue, targetValue, lerp)), Mathf.Min(startValue, targetValue), Mathf.Max(startValue, targetValue)));
			yield return null;
			timer += Time.unscaledDeltaTime;
		}
		numberText.text = string.Format(Formatting.LargeNumberFormat, targetValue);
	}

	private IEnumerator Flash(Color color, float duration)
	{
		var timer = 0f;
		while (timer < duration)
		{
			var lerp = Mathf.Clamp01(timer / duration);
			// Fades from the flash color back to the text's starting color.
			numberText.color = Color.Lerp(color, baseColor, lerp);
			yield return null;
			timer += Time.unscaledDeltaTime;
		}
		numberText.color = baseColor;
	}
}
