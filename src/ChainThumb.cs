/*
 * Shows a count as text that gives a short bounce each time the count changes.
 */
using TMPro;
using UnityEngine;

public class ChainThumb : MonoBehaviour
{
	[SerializeField] public SpriteRenderer spriteRenderer;
	[SerializeField] public TextMeshPro textMesh;
	private float changeTime;

	public float TimeSinceChange { get { return Time.time - changeTime; } }

	public void SetCount(int count)
	{
		if (textMesh != null) { textMesh.text = count.ToString(); }
		if (this.isActiveAndEnabled) { changeTime = Time.time; }
	}

	public void Update()
    {
		if (textMesh != null)
        {
			var localPosition = textMesh.transform.localPosition;
			// Damped bounce with amplitude 0.3 times 0.001 to the power of elapsed seconds, so it
			// is down to 0.0003 after one second.
			localPosition.y = 0.3f * Mathf.Sin(TimeSinceChange * 45) * Mathf.Pow(0.001f, TimeSinceChange);
			textMesh.transform.localPosition = localPosition;
		}
	}
}
