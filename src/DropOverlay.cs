/*
 * Shows a glow and spinning radial lines over a drop according to its chain state, easing each
 * toward full or zero size. It destroys itself for any state not listed.
 */
using UnityEngine;

public class DropOverlay : MonoBehaviour
{
	private Drop drop;

	[SerializeField]
	private Transform glowRenderer;
	[SerializeField]
	private Transform radialLinesRenderer;

	public void Initialise(Drop _drop)
	{
		drop = _drop;
	}

	public void LateUpdate()
	{
		float glowScale = 0f;
		float radialScale = 0f;
		switch (drop.ChainState)
		{
			case Doll.ChainStates.Insuffient:
				glowScale = 1f;
				break;
			case Doll.ChainStates.PopWaiting:
			case Doll.ChainStates.Minimum:
			case Doll.ChainStates.Substantial:
				glowScale = 1f;
				radialScale = 1f;
				break;
			case Doll.ChainStates.PopStarted:
				radialScale = 1f;
				break;
			default:
				Destroy(gameObject);
				break;
		}

		EaseScale(glowRenderer, glowScale);
		EaseScale(radialLinesRenderer, radialScale);

		radialLinesRenderer.Rotate(Vector3.forward, Time.deltaTime * 150f, Space.Self);
	}

	private void EaseScale(Transform transform, float scale)
	{
		// Moves at 5 units per second, so a full grow or shrink takes 0.2 seconds.
		transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * scale, Time.deltaTime * 5f);
	}
}
