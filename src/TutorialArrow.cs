/*
 * Bobs a UI arrow sideways in a sine wave on unscaled time, moving bobAmount/2 either side of its
 * anchor once every bobPeriod seconds.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{
	[SerializeField]
	private RectTransform arrowTransform;

	[SerializeField]
	private float bobPeriod;

	[SerializeField]
	private float bobAmount;

	private float timer;

	protected void Update()
	{
		timer = (timer + Time.unscaledDeltaTime) % bobPeriod;
		float offset = Mathf.Sin(timer / bobPeriod * Mathf.PI * 2f) * bobAmount * 0.5f;
		arrowTransform.anchoredPosition = new Vector2(offset, 0f);
	}
}
