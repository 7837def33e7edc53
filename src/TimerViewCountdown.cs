/*
 * Runs a pre-start countdown. After a delay in seconds it shows each number from seconds down to 1
 * with a scale-in, a tick sound and a scale-out. It then shows a localized GO with its own sound
 * and disables the text. The coroutine runs on MenuController.Shared, not on this component, and
 * StopCountdown stops it there, stops the tick clip and clears the text.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class TimerViewCountdown : TimerView
{
	[SerializeField] private TextMeshProUGUI countdownText;

	[SerializeField] private AudioClip countDownTickSound;
	[SerializeField] private AudioClip countDownGoSound;

	private IEnumerator coroutine;

	void Awake()
	{
	}

	public void RunCountDown(int seconds, int delay)
	{
		// The iterator is stored so StopCountdown can stop this exact coroutine. If
		// MenuController.Shared is null, the iterator is created but never started.
		coroutine = RunCountDownIE(seconds, delay);
		if (MenuController.Shared != null)
			MenuController.Shared.StartCoroutine(coroutine);
	}

	public void StopCountdown()
	{
		if (coroutine != null && MenuController.Shared != null)
			MenuController.Shared.StopCoroutine(coroutine);

		SoundPlayer.StopClip(countDownTickSound);

		if (countdownText.enabled)
			countdownText.text = string.Empty;
	}

	IEnumerator RunCountDownIE(int seconds, int delay)
	{
		//This beeps every second
		yield return new WaitForSeconds(delay);
		countdownText.enabled = true;
		// Starting at zero scale lets the first ScaleTo grow each number in.
		countdownText.gameObject.transform.localScale = Vector3.zero;
		int i;
		for (i = seconds; i > 0; i--)
		{
			//Update timer
			countdownText.text = i.ToString();
			//Play beep
			iTween.ScaleTo(countdownText.gameObject, Vector3.one, 0.1f);
			SoundPlayer.Play(countDownTickSound);
			// Each number lasts one second, 0.9 s visible plus 0.1 s for the scale-out, so seconds
			// = 3 shows numbers for 3 s before GO.
			yield return new WaitForSeconds(0.9f);
			iTween.ScaleTo(countdownText.gameObject, Vector3.zero, 0.1f);
			yield return new WaitForSeconds(0.1f);
		}

		iTween.ScaleTo(countdownText.gameObject, Vector3.one, 0.1f);
		countdownText.text = I2.Loc.ScriptLocalization.Get("GO");
		SoundPlayer.Play(countDownGoSound);
		yield return new WaitForSeconds(0.9f);
		iTween.ScaleTo(countdownText.gameObject, Vector3.zero, 0.1f);
		yield return new WaitForSeconds(0.1f);

		countdownText.enabled = false;
	}
}
