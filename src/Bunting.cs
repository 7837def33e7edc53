/*
 * Sways the y scale with two summed sines, the second at 1.6 times the frequency and half the
 * strength.
 */
using UnityEngine;

public class Bunting : MonoBehaviour {
	public float SwaySpeed = 1f;
	public float SwayAmount = 0.01f;

	public void Update() {
		float phase = Time.time * SwaySpeed * Mathf.PI;
		transform.localScale = new Vector3(1f, 1f + (Mathf.Sin(phase) + Mathf.Sin(phase * 1.6f) * 0.5f) * SwayAmount, 1f);
	}
}
