/*
 * Animates a falling, swaying leaf drop that turns into a chef hat on contact. While falling, it
 * moves down by the change in GetYOffset each frame and rocks two pivots with sine and cosine.
 * Each frame it also checks overlaps. On the first solid collider that is not a hat, it spawns a
 * hat, records the hit time and releases the other drop if there was one. After the hit, it
 * shrinks toward zero and slides toward the hat, then releases itself.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ParsleyLeaf : Drop {
	public float FallRateMin;
	public float FallRateMax = 1.0f;
	public float ImageRotation = 10.0f;
	public float SwayRotation = 30.0f;
	public float SwayFrequency = 0.8f;

	public Transform SwayPivot;
	public Transform ImagePivot;
	public Collider2D Collider;

	private float startTime;
	private float hitTime;
	private Drop spawnedHat;

	public void Start() {
		base.Start();
		startTime = Time.time;

		if (Body != null) {
			Body.isKinematic = true;
		}
	}

	public void Update() {
		// A zero hitTime means no collision has happened yet; NotifyCollision sets it to
		// Time.time.
		if (hitTime != 0.0f) {

			float t = Easing.StatefulPowerIn(Time.time - hitTime, Time.deltaTime, 0.2f, 3.0f);

			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, t);

			if (spawnedHat != null) {
				transform.position = Vector3.Lerp(transform.position, spawnedHat.transform.position, t);
			}

			if (t >= 1.0f) {
				Play.Shared.ReleaseDrop(this);
			}
		} else {
			// Taking the offset at the previous and current elapsed times gives this frame's
			// downward step.
			float previousTime = Time.time - Time.deltaTime - startTime;
			float currentTime = Time.time - startTime;

			transform.position += Vector3.down * (GetYOffset(currentTime) - GetYOffset(previousTime));

			SwayPivot.localRotation = Quaternion.AngleAxis(SwayRotation * Mathf.Sin(currentTime * SwayFrequency * Mathf.PI), Vector3.forward);
			ImagePivot.localRotation = Quaternion.AngleAxis(ImageRotation * Mathf.Cos(currentTime * SwayFrequency * Mathf.PI), Vector3.forward);

			Collider2D[] colliders = PlayUtility.Overlap(Collider);

			if (colliders != null) {
				for (int i = 0; i < colliders.Length; ++i) {
					if (colliders[i] == Collider) {
						continue;
					}

					if (colliders[i].isTrigger) {
						continue;
					}

					// Ignore other chef hats -- would get a little weird...
					Drop drop = colliders[i].GetComponent<Drop>();
					if (drop is ChefHatDrop) {
						continue;
					}

					NotifyCollision(colliders[i]);
					break;
				}
			}
		}


	}
	private void NotifyCollision(Collider2D collider) {
		Drop hit = collider.GetComponent<Drop>();

		hitTime = Time.time;

		var chefHat = Play.Shared.CreateChefHat();
		if (hit != null) {
			Play.Shared.LaunchDrop(chefHat, hit.transform.position);
			Play.Shared.ReleaseDrop(hit);
		} else {
			Play.Shared.LaunchDrop(chefHat, Collider.transform.position);
		}

		this.spawnedHat = chefHat;
	}

	/// <summary>
	/// The derivative is FallRateMax·(1 + k·cos(f·t)) with k = (Max − Min)/Max, so speed swings
	/// between FallRateMin and 2·FallRateMax − FallRateMin; with the defaults 0 and 1, that range
	/// is 0 to 2.
	/// </summary>
	private float GetYOffset(float time) {
		float frequency = SwayFrequency * Mathf.PI * 2.0f;
		return FallRateMax * (time + ((FallRateMax - FallRateMin) / FallRateMax) * Mathf.Sin(time * frequency) / frequency);
	}
}
