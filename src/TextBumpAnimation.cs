/*
 * Runs a three-phase pulse on a text label, all on unscaled time in the runner's coroutine started
 * at construction. Over EnterDuration it scales x and y toward Scale and tints toward
 * Colorization, holds for HangDuration, then eases back over LeaveDuration. Finishing or
 * cancelling restores the captured scale and color and ends the promise, with the cancel flag set
 * only when cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TMPro;

public class TextBumpAnimation : CancelablePromise.Invokable {
	MonoBehaviour runner;
	TextMeshProUGUI target;
	Config config;
	IEnumerator routine;
	Vector3 baseScale;
	Color baseColor;

	public TextBumpAnimation(MonoBehaviour runner, TextMeshProUGUI target, Config config) {
		this.runner = runner;
		this.target = target;
		this.config = config;

		baseScale = target.transform.localScale;
		baseColor = target.color;

		routine = Routine();
		runner.StartCoroutine(routine);
	}

	IEnumerator Routine() {
		//Scale up
		{
			float timer = 0f;
			while (timer < config.EnterDuration) {
				float lerp = Mathf.Clamp01(timer / config.EnterDuration);
				target.transform.localScale = new Vector3(
					Mathf.Lerp(baseScale.x, config.Scale, lerp),
					Mathf.Lerp(baseScale.y, config.Scale, lerp),
					baseScale.z
				);
				target.color = Color.Lerp(baseColor, config.Colorization, lerp);
				yield return null;
				timer += Time.unscaledDeltaTime;
			}
		}
		// Snaps to the peak because the loop exits before the lerp reaches 1; a zero EnterDuration
		// skips the loop entirely.
		target.transform.localScale = new Vector3(config.Scale, config.Scale, baseScale.z);
		target.color = config.Colorization;
		//Wait
		{
			float timer = 0f;
			while (timer < config.HangDuration) {
				yield return null;
				timer += Time.unscaledDeltaTime;
			}
		}
		//Scale down
		{
			float timer = 0f;
			while (timer < config.LeaveDuration) {
				float lerp = Mathf.Clamp01(timer / config.LeaveDuration);
				target.transform.localScale = new Vector3(
					Mathf.Lerp(config.Scale, baseScale.x, lerp),
					Mathf.Lerp(config.Scale, baseScale.y, lerp),
					baseScale.z
				);
				target.color = Color.Lerp(config.Colorization, baseColor, lerp);
				yield return null;
				timer += Time.unscaledDeltaTime;
			}
		}
		target.transform.localScale = baseScale;
		target.color = baseColor;
		RaiseDidEnd(false);
	}

	protected override void DidBeginCancelling() {
		base.DidBeginCancelling();
		// Stopping the stored enumerator halts whichever phase is running before the base values
		// are restored.
		runner.StopCoroutine(routine);
		target.transform.localScale = baseScale;
		target.color = baseColor;
		RaiseDidEnd(true);
	}

	[Serializable]
	public struct Config {
		public float EnterDuration, Scale, HangDuration, LeaveDuration;
		public Color Colorization;
	}
}
