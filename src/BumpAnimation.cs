/*
 * Scales a rect transform's x and y by a curve over unscaled time on the runner's coroutine,
 * starting at construction. The starting scale is restored when it finishes or is cancelled.
 */
using System;
using System.Collections;
using UnityEngine;

public class BumpAnimation : CancelablePromise.Invokable {
	MonoBehaviour runner;
	RectTransform target;
	Config config;
	IEnumerator routine;
	Vector3 baseScale;

	public BumpAnimation(MonoBehaviour runner, RectTransform target, Config config) {
		this.runner = runner;
		this.target = target;
		this.config = config;

		baseScale = target.transform.localScale;

		routine = Routine();
		runner.StartCoroutine(routine);
	}

	IEnumerator Routine() {
		// The last key's time is the length, so a curve whose last key sits at 0.3 runs for 0.3
		// seconds.
		float duration = config.ScaleCurve.keys[config.ScaleCurve.length - 1].time;
		float timer = 0f;
		while (timer < duration) {
			float scale = config.ScaleCurve.Evaluate(timer);
			target.transform.localScale = new Vector3(baseScale.x * scale, baseScale.y * scale, baseScale.z);
			yield return null;
			timer += Time.unscaledDeltaTime;
		}
		target.transform.localScale = baseScale;
		RaiseDidEnd(false);
	}

	protected override void DidBeginCancelling() {
		base.DidBeginCancelling();
		runner.StopCoroutine(routine);
		target.transform.localScale = baseScale;
		RaiseDidEnd(true);
	}

	[Serializable]
	public struct Config {
		public AnimationCurve ScaleCurve;
	}
}
