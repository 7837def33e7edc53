/*
 * Plays a one-shot slam-in: the graphic fades in while its scale shrinks from zoomScale and its
 * rotation unwinds from zoomRotation to rest, then impact particles are emitted. Play starts a
 * coroutine and returns a cancelable promise. Calling Play again replaces the stored promise,
 * which stops the older loop without resetting the pose. Disabling the object cancels the current
 * promise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BadgeSlam : MonoBehaviour {
	Graphic graphic;
	float zoomBase;
	[SerializeField]
	float zoomScale, zoomRotation, zoomDuration;
	[SerializeField]
	ParticleSystem impactParticles;
	[SerializeField]
	int impactParticlesCount;
	PlayPromise playPromise;

	protected void Awake() {
		graphic = GetComponent<Graphic>();
		// Keeps the authored x scale so every zoom step multiplies it instead of assuming a scale
		// of 1.
		zoomBase = transform.localScale.x;
	}

	protected void OnDisable() {
		if (playPromise != null) {
			playPromise.Cancel();
			playPromise = null;
		}
	}

	public CancelablePromise Play() {
		playPromise = new PlayPromise();
		StartCoroutine(PlayRoutine(playPromise));
		return playPromise;
	}

	class PlayPromise : CancelablePromise.Invokable {
		protected override void DidBeginCancelling() {
			base.DidBeginCancelling();
		}
	}

	protected IEnumerator PlayRoutine(CancelablePromise.Invokable promise) {
		float timer = 0f;
		// Time advances once a frame, after the yield, so the animation lasts zoomDuration.
		while (timer < zoomDuration && playPromise == promise && ! promise.IsCancelling) {
			if (graphic != null) {
				graphic.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, timer / zoomDuration));
			}
			// Example: with zoomScale 3, halfway through the duration the scale is Lerp(3, 1, 0.5)
			// = 2 times zoomBase.
			transform.localScale = Vector3.one * Mathf.Lerp(zoomScale, 1f, timer / zoomDuration) * zoomBase;
			transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(zoomRotation, 0f, timer / zoomDuration));
			yield return null;
			timer += Time.unscaledDeltaTime;
		}
		if (playPromise == promise) {
			if (graphic != null) {
				graphic.color = Color.white;
			}
			transform.localScale = Vector3.one * zoomBase;
			transform.localEulerAngles = Vector3.zero;
			if (! promise.IsCancelling) {
				impactParticles.Emit(impactParticlesCount);
			}
		}
		// Reports the end with the cancel flag, even for a run whose promise was replaced by a
		// newer Play.
		promise.RaiseDidEnd(promise.IsCancelling);
	}

	public void ResetPos() {
		transform.localScale = Vector3.one * zoomBase;
		transform.localEulerAngles = Vector3.zero;
		graphic.color = new Color(1f, 1f, 1f, 1f);
	}
}
