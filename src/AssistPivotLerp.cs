using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AssistPivotLerp : MonoBehaviour
{
	public Transform Target;
	public float Interpolation;

	public void LateUpdate()
	{
		// Moves by a share of the gap between target and self every frame; Interpolation 0.5 with
		// a gap of 2 moves 1, then 0.5.
		transform.position += ( Target.transform.position - transform.position ) * Interpolation;

		Vector3 position = transform.position;
		// Fixed depth keeps the pivot at z -0.1 whatever the lerp gives.
		position.z = -0.1f;
		transform.position = position;
	}
}
