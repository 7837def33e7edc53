/*
 * Draws a countdown clock. ShowTime takes the remaining time and the total duration, shows the
 * whole seconds rounded up, fills a radial overlay with the remaining fraction and passes the time
 * to an optional Animator. Below criticalTime it pulses the clock and its number once per second
 * with decaying sine and cosine waves. It records when the whole second changes so TimeSinceTick
 * can be measured, and it can spawn a short-lived particle burst.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class TimerView : MonoBehaviour
{
	[SerializeField] protected RectTransform clockRect;
	[SerializeField] private TextMeshProUGUI numberText;
	[SerializeField] protected Image radialOverlay;
	[SerializeField] private Animator animator;
	public static int TimeId { get; private set; }
	[SerializeField] private ParticleSystem bonusTimeParticles;
    

	private float time;
	private float duration;
	private float tickTime;

	[SerializeField] private int criticalTime = 10;
    
	public float TimeSinceTick
	{
		get { return Time.unscaledTime - tickTime; }
	}

	public float TimeUntilCritical
	{
		get { return time - criticalTime; }
	}

	[SerializeField, Header("Animation")] private float tBGDelay = 0.11f;
	[SerializeField] private float bgFalloff = 0.001f;
	[SerializeField] private float bgPulses = 8f;
	[SerializeField] private float txtFalloff = 0.0005f;
	[SerializeField] private float txtPulses = 8f;

	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		TimeId = Animator.StringToHash("Time");
	}

	public void ShowTime(float _time, float _duration, bool showParticles = false)
	{
		// A tick is a change of floor: 9.9 to 9.2 is not a tick, but 10.0 to 9.9 is.
		if (Mathf.FloorToInt(_time) != Mathf.FloorToInt(time))
			tickTime = Time.unscaledTime;

		time = _time;
		duration = _duration;
		numberText.text = Mathf.CeilToInt(time).ToString();
		radialOverlay.fillAmount = Mathf.Clamp01(time / duration);

		if (animator != null)
			animator.SetFloat(TimeId, time);

		if (time < criticalTime)
		{
			// f is how far into the current second the countdown has gone. At time 7.3, ceil gives
			// 8 and f is 0.7, and f rises from 0 to 1 as each second elapses.
			var f = (Mathf.Ceil(time) - time);
			// The background pulse ramps in over tBGDelay, then oscillates by cosine with
			// amplitude 0.3 and decays by falloff to the power of elapsed time.
			var bg = 1f + 0.3f * Easing.PowerInOut(0, 1, 2f, Mathf.InverseLerp(0, tBGDelay, f)) *
				BubbleC(Mathf.Max(f - tBGDelay, 0), bgPulses, bgFalloff);
			var num = 1f + BubbleS(f, txtPulses, txtFalloff);
			clockRect.localScale = Vector3.one * bg;
			// Dividing by bg cancels the parent's scale, so the number's visible size follows only
			// num.
			numberText.transform.localScale = Vector3.one * (num / bg);
		}
		else
		{
			clockRect.localScale = Vector3.one;
			numberText.transform.localScale = Vector3.one;
		}

		if (showParticles)
			ShowParticleEffect(_time);
	}

	private static float BubbleS(float time, float pulses, float falloff)
	{
		return Mathf.Sin(time * Mathf.PI * pulses) * Mathf.Pow(falloff, time);
	}

	private static float BubbleC(float time, float pulses, float falloff)
	{
		return Mathf.Cos(time * Mathf.PI * pulses) * Mathf.Pow(falloff, time);
	}

	private void ShowParticleEffect(float time)
	{
		if (bonusTimeParticles == null)
			return;

		var particles = Instantiate(bonusTimeParticles);
		particles.transform.localPosition =
			time > 10 ? new Vector3(-3.1f, 7.5f, 0) : clockRect.transform.position;
		particles.transform.localScale = Vector3.one * 5;
		particles.Play();

		// Destroys the spawned copy once the system's duration has passed.
		Destroy(particles.gameObject, particles.duration);
	}
}
