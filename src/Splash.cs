/*
 * Shows the splash image, then either shows a first-run purchase and advertising disclaimer or
 * loads the main scene. During the transition, the splash object survives the scene load, hides
 * its spinner, fades and zooms the image out, and pauses. It then fades a white overlay away and
 * destroys itself. OkClicked persists that the disclaimer was seen, closes the dialog and starts
 * the same transition, so on a first run the main scene loads only after that acknowledgement.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Splash : MonoBehaviour {
	[SerializeField] Image tallVersion;
	[SerializeField] Image wideVersion;
	[SerializeField] Image androidVersion;
	[SerializeField] LoadSpinner loadSpinner;

	[SerializeField] Image whiteFade;
	[SerializeField] GameObject  messageDialog;
	[SerializeField] TextMeshProUGUI messageDialogText;
	[SerializeField] float       fadeOutDuration;
	[SerializeField] float       fadeOutZoom;
	[SerializeField] float       fadePauseDuration;
	[SerializeField] float       fadeInDuration;
	Image               image;

	const string IAPDisclaimerReceivedKey = "IAPDisclaimerReceived";

	protected IEnumerator Start() {

		// Keeps this object alive across the scene load so the transition coroutine can finish its
		// fades.
		DontDestroyOnLoad(this);

		tallVersion.gameObject.SetActive(false);
		wideVersion.gameObject.SetActive(false);
		androidVersion.gameObject.SetActive(true);

		// Only the Android image is shown; the textures of the other two are unloaded.
		image = androidVersion;

		Resources.UnloadAsset(wideVersion.sprite.texture);
		Resources.UnloadAsset(tallVersion.sprite.texture);

		Hierarchy.ChangeParent(loadSpinner, image, worldPositionStays: false);

		yield return null;

		// Disclaimer for IAP unavailability
		bool iapDisclaimerReceived = Persistence.GetBool(IAPDisclaimerReceivedKey, false);
		Debug.Log("IAP Disclaimer received: " + iapDisclaimerReceived);
		if (!iapDisclaimerReceived) {
			messageDialog.gameObject.SetActive(true);
			messageDialogText.text = "This mobile app contains in-app purchases and advertising messages, including the option to watch ads for rewards. ";
			messageDialogText.text += "In-app purchases cost real money and are charged to your account. To control in-app purchases please adjust your device settings.";
			Analytics.ReportFirstTimeIAPDisclaimerReceived();

		} else {
			yield return TransitionToMain();
		}
	}

	private IEnumerator TransitionToMain() {
		Debug.Log("About to load main scene");
		yield return SceneManager.LoadSceneAsync("Main");

		yield return null;
		yield return null;
		yield return null;
		yield return null;

		// Introduced waiting time to wait other objects to be registered in Singleton elements
		loadSpinner.gameObject.SetActive(false);

		{
			var timer = 0.0f;
			// The fade uses unscaled time; at lerp 1 the image is fully transparent and scaled by
			// fadeOutZoom.
			while (timer < fadeOutDuration) {
				var lerp = Mathf.Clamp01(timer / fadeOutDuration);
				image.color = new Color(1, 1, 1, 1 - lerp);
				image.transform.localScale = Vector3.one * Mathf.Lerp(1, fadeOutZoom, lerp);

				yield return null;

				timer += Time.unscaledDeltaTime;
			}
		}

		image.gameObject.SetActive(false);
		Resources.UnloadAsset(image.sprite.texture);

		{
			var timer = 0.0f;
			while (timer < fadePauseDuration) {
				yield return null;
				timer += Time.unscaledDeltaTime;
			}
		}

		// Stops the white overlay from blocking input before it fades, so the main scene can take
		// clicks during the fade.
		whiteFade.raycastTarget = false;

		{
			var timer = 0.0f;
			while (timer < fadeInDuration) {
				var lerp = Mathf.Clamp01(timer / fadeInDuration);
				whiteFade.color = new Color(1, 1, 1, 1 - lerp);

				yield return null;

				timer += Time.unscaledDeltaTime;
			}
		}

		// Destroying the object ends the splash, leaving nothing of it in the main scene.
		Destroy(gameObject);
	}

	public void OkClicked() {

		// The flag is written inside a save scope so that later launches skip the disclaimer.
		using (var save = Persistence.BeginSave()) {
			save.SetBool(IAPDisclaimerReceivedKey, true);
		}
		messageDialog.SetActive(false);
		StartCoroutine(TransitionToMain());
	}
}
