/*
 * Spins a UI image around its z axis and fades it in or out using unscaled time, so both keep
 * running while Time.timeScale is zero. Each fade scales the color that was read in Awake.
 * AnimateEnable activates the object before fading in, and AnimateDisable deactivates it only
 * after fading out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class BacklightRays : MonoBehaviour
{
	private RectTransform rectTransform;
	private Image image;
	private Color originalColor;

	[SerializeField] private float rotationRate;
	[SerializeField] private float activationRate;

	protected void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		image = GetComponent<Image>();
		originalColor = image.color;
	}

	protected void Update()
	{
		var euler = rectTransform.localEulerAngles;
		euler.z += rotationRate * Time.unscaledDeltaTime;
		rectTransform.localEulerAngles = euler;
	}

	public IEnumerator AnimateEnable()
	{
		gameObject.SetActive(true);
		var timer = 0f;
		while (timer < 1f)
		{
			// Multiplying the whole Color scales alpha as well as RGB, so a timer of 0.5 gives a
			// half-bright, half-transparent image.
			image.color = originalColor * timer;
			yield return null;
			// The timer advances after the yield, so the first frame is fully transparent. An
			// activationRate of 2 finishes in about half a second.
			timer += activationRate * Time.unscaledDeltaTime;
		}

		image.color = originalColor;
	}

	public IEnumerator AnimateDisable()
	{
		var timer = 1f;
		while (timer > 0f)
		{
			image.color = originalColor * timer;
			yield return null;
			timer -= activationRate * Time.unscaledDeltaTime;
		}

		image.color = originalColor * 0;
		gameObject.SetActive(false);
	}
}
