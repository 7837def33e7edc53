/*
 * After a random delay between delayMin and delayMax, wobbles the rotation with a decaying sine
 * and pulses the scale for duration seconds, then schedules the next jostle. Disabling resets the
 * pose.
 */
using UnityEngine;

public class Jostle : MonoBehaviour {
	[SerializeField]
	float delayMin = 2f;
	[SerializeField]
	float delayMax = 2f;
	[SerializeField]
	float rotationMagnitude = 10f;
	[SerializeField]
	float scaleMagnitude = 2f;
	[SerializeField]
	float speed = 10f;
	[SerializeField]
	float duration = 1f;
	float jostleTime;

	public void Update() {
		if(Time.time > jostleTime) {
			float age = Time.time - jostleTime;
			transform.localRotation = Quaternion.AngleAxis(Mathf.Sin(age * speed * Mathf.PI) * rotationMagnitude * Mathf.InverseLerp(duration, 0f, age), Vector3.forward);
			float modAge = Mathf.InverseLerp(0.2f, duration, age);
			// modAge * (1 - modAge)^2 peaks at 4/27 ≈ 0.148 when modAge is 1/3, so the exponent
			// tops out near 1 and the scale peaks at scaleMagnitude.
			transform.localScale = Vector3.one * Mathf.Pow(scaleMagnitude, modAge * (1f - modAge) * (1f - modAge) / 0.148f);
			if (age > duration) {
				jostleTime = Time.time + Random.Range(delayMin, delayMax);
			}
		}
	}

	protected void OnDisable() {
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	public void ChangeJostleDelay(float delay) {
		this.delayMin = delay;
		this.delayMax = delay;
	}
}
