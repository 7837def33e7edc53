/*
 * Runs the scanner menu. It shows a web-cam preview, crops each received frame to a centred square
 * and queues it for data-matrix decoding, then records a scan when a decoded string matches a
 * character. OnWebCamTextureChanged sizes, rotates and mirrors the preview, and
 * OnWebCamFrameReceived feeds the decoder. OnDataMatrixDecoded marks the character scanned, plays
 * a bump animation and particles, and opens the profile dialog 1.5 seconds later. While the bump
 * animation runs, it blocks frames, decodes, buttons and back navigation.
 * isDisplayingSuccessfulScan drops further decodes until ScanDelay clears it on the next enable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public partial class ScanDialog : Singleton<ScanDialog>, BasicButton.IClickHandler, IMenuListener {
	public const string KeyPrefix = "Scanner.";
	public const string DidPlayTutorialKey = "Scanner.DidPlayTutorial";

	[SerializeField, Header("Tutorial")] string tutorialVideoName;
	[SerializeField] BasicButton replayTutorialButton;

	/// <summary>
	/// Persisted flag for whether the tutorial video was already seen; didStartTutorial makes the
	/// autoplay check run once per instance.
	/// </summary>
	bool didPlayTutorial;
	bool didStartTutorial;

	[SerializeField, Header("Capture")] WebCamStream nativeWebCamStream;
	[SerializeField] WebCamStream androidWebCamStream;
	WebCamStream          webCamStream;

	[SerializeField] AspectRatioFitter  previewAspectRatio;
	[SerializeField] RawImage           previewImage;

	/// <summary>
	/// Fraction of the shorter frame side used for the square crop.
	/// </summary>
	[SerializeField, Header("Decoding")] float captureSizeFactor;
	[SerializeField] DataMatrixStream   dataMatrixStream;
	bool isDisplayingSuccessfulScan;

	[SerializeField, Header("Effect")] ParticleSystem captureParticle;
	[SerializeField] ParticleSystem captureParticleScan;
	[SerializeField] RectTransform bumpTarget;
	[SerializeField] BumpAnimation.Config bumpAnimationConfig;
	BumpAnimation bumpAnimation;

	[SerializeField, Header("Fallback")] float securityMessageDuration;
	[SerializeField]  TextMeshProUGUI checkSecurityMessage;
	/// <summary>
	/// Reset on each new stream configuration and when the menu begins; Update compares it with
	/// securityMessageDuration.
	/// </summary>
	float timeSinceWebCamTextureChanged;

	[SerializeField, Header("Sound")] AudioClip scanSuccessfulSound;

	void IMenuListener.OnBegan() {
		webCamStream.enabled = true;

		timeSinceWebCamTextureChanged = 0f;
	}
	void IMenuListener.OnEnded() { }
	void IMenuListener.OnSuspended() { }
	void IMenuListener.OnResumed() { }
	void IMenuListener.OnBackClicked() {
		if (IsAnimationRunning) {
			return;
		}

		webCamStream.OnComplete();

		Singleton<MenuController>.Shared.Hide(this);
	}

	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if (IsAnimationRunning) {
			return true;
		}

		if (source == replayTutorialButton) {
			Singleton<MenuController>.Shared.Show(Singleton<ScanningHelpDialog>.Shared);

			return true;
		}

		return false;
	}
	/// <summary>
	/// True while the bump animation from a successful scan is still running.
	/// </summary>
	public bool IsAnimationRunning => CancelablePromise.IsRunning(bumpAnimation);

	protected void Awake() {
		Register();

		didPlayTutorial = Persistence.GetBool(DidPlayTutorialKey, false);

		webCamStream = androidWebCamStream;
		webCamStream.DidChangeConfiguration += OnWebCamTextureChanged;
		webCamStream.DidReceiveFrame        += OnWebCamFrameReceived;
	}
	protected void Update() {
		// We want to move to a 'can't see the camera view' mode when we don't receive
		// texture changes for a time and only have a tiny texture to display.
		timeSinceWebCamTextureChanged += Time.unscaledDeltaTime;
		// For example, a 16x16 or smaller texture with no configuration change for longer than
		// securityMessageDuration shows the message; any larger texture hides it.
		var showSecurityMessage =
			previewImage.texture != null &&
			previewImage.texture.width <= 16 &&
			previewImage.texture.height <= 16 &&
			timeSinceWebCamTextureChanged > securityMessageDuration
			;
		// SetActive is called only when the visibility actually differs.
		if (checkSecurityMessage.gameObject.activeSelf != showSecurityMessage) {
			checkSecurityMessage.gameObject.SetActive(showSecurityMessage);
		}

		// Runs once per instance, when the preview first has a texture at least 16 pixels wide;
		// the video autoplays only if the persisted flag is false.
		if (previewImage.texture != null &&
			previewImage.texture.width >= 16 &&
			!didStartTutorial
			) {
			didStartTutorial = true;

			if (!didPlayTutorial) {
				Debug.LogFormat(this, "Autoplaying tutorial video");
				PlayTutorialVideo();
			}
		}
	}

	void OnEnable() {
		// Workaround to immediately scanning after pressing NO button of Notification dialog
		StartCoroutine(ScanDelay());
	}

	/// <summary>
	/// Waits for the menu transition plus half a second before clearing isDisplayingSuccessfulScan,
	/// so any decode that arrives during that window is still discarded.
	/// </summary>
	private IEnumerator ScanDelay() {
		Menu menu = GetComponent<Menu>();

		//waiting for menu animation end
		while (menu.IsAnimating) {
			yield return null;
		}

		//wait some time to avoid click after transition
		yield return new WaitForSeconds(0.5f);

		//Reset flag
		isDisplayingSuccessfulScan = false;

	}

	public void OnWebCamTextureChanged(Texture texture, bool isBackFacing, int videoRotationAngle, bool videoVerticallyMirrored) {
		timeSinceWebCamTextureChanged = 0f;

		previewImage.texture = texture;

		if (texture != null) {
			// iOS fix, reverse the rotation that camera gives
			if (Application.platform == RuntimePlatform.IPhonePlayer && !Application.isEditor) {
				// On an iOS device, the reported rotation angle is negated before it is applied to
				// the preview.
				videoRotationAngle = -videoRotationAngle;
			}

			var width  = (float) texture.width;
			var height = (float) texture.height;
			var aspect = width / height;
		
			previewAspectRatio.aspectRatio = aspect;
			previewAspectRatio.transform.localEulerAngles = new Vector3(0f, 0f, videoRotationAngle);

			if (videoVerticallyMirrored) {
				// A negative UV width mirrors the image horizontally; the mirrored case also flips
				// it vertically by starting at 1 with a negative height.
				previewImage.uvRect = new Rect(1f, 1f, -1f, -1f);
			} else {
				previewImage.uvRect = new Rect(1f, 0f, -1f, 1f);
			}
		}
	}
	public void OnWebCamFrameReceived() {
		// Checked first so that no pixels are copied while the decoder's queue is full.
		if (dataMatrixStream.FrameQueueVacancies == 0) {
			// We don't have enough vacancy to queue anything.
			return;
		}

		if (IsAnimationRunning) {
			return;
		}

		Color32[] data;
		int width;
		int height;
		if (!webCamStream.GetPixels(out data, out width, out height)) {
			return;
		}

		// Crop out a square.
		var captureSize = Mathf.Clamp(Mathf.RoundToInt(Mathf.Min(width, height) * captureSizeFactor), 0, Mathf.Min(width, height));
		if (captureSize == 0) {

			Debug.LogErrorFormat(this, "Web cam stream is too small to capture from");
			return;
		}

		Color32[] clipped = new Color32[captureSize * captureSize];

		for (int x = 0; x < captureSize; ++x) {
			// These offsets centre the square; for 640x480 and 240, the crop starts at x 200, y
			// 120.
			var trueX = Mathf.Max(0, width / 2 - captureSize / 2) + x;
			for (int y = 0; y < captureSize; y++) {
				var trueY = Mathf.Max(0, height / 2 - captureSize / 2) + y;
				// Both buffers are row-major, indexed as x + y × rowWidth.
				clipped[x + y * captureSize] = data[trueX + trueY * width];
			}
		}

		dataMatrixStream.AddFrame(clipped, captureSize, captureSize);
	}

	public void OnDataMatrixDecoded() {
		if (IsAnimationRunning) {
			return;
		}

		var decoded = dataMatrixStream.LastDecodedData;
		// Cleared before the duplicate check so a discarded result is not processed again.
		dataMatrixStream.ClearLastDecodedData();

		if (isDisplayingSuccessfulScan) {
			// We are still displaying the animation from a successful scan. Discard.
			return;
		}

		Character character = Shopdex.Main.GetCharacterWithScanString(decoded);
		if (character != null) {
			// Successful scan
			isDisplayingSuccessfulScan = true;
			// Queued frames are discarded once a match is accepted.
			dataMatrixStream.ClearFrames();

			var wasScanned = false;
			using (var save = Persistence.BeginSave()) {
				var record = Singleton<Player>.Shared.GetRecord(character);
				// Read before MakeScanned so that a character that was already scanned opens the
				// profile in duplicate mode rather than animated mode.
				wasScanned = record.IsScanned;
				record.MakeScanned(save);
			}

			SoundPlayer.Play(scanSuccessfulSound);

			// UseSlot puts the new animation into bumpAnimation, which IsAnimationRunning checks.
			CancelablePromise.UseSlot(ref bumpAnimation, new BumpAnimation(this, bumpTarget, bumpAnimationConfig));
			captureParticle.Play();
			StartCoroutine(PlayParticleEffectThenOpenProfileDialog(character, wasScanned ? ProfileDialog.ShowModes.DuplicateScan  : ProfileDialog.ShowModes.AnimatedScan));

			// The capture particle runs until the bump animation ends, whether it finished or was
			// cancelled.
			bumpAnimation.DidEnd(wasCancelled => {
				captureParticle.Stop();
			});
		}
		else {
			Debug.LogFormat(this, "Scanned string '{0}' doesn't match any character", decoded);
			isDisplayingSuccessfulScan = false;
		}
	}
	/// <summary>
	/// WaitForSeconds uses scaled time, so the 1.5-second particle display stalls if timeScale is
	/// zero.
	/// </summary>
	public IEnumerator PlayParticleEffectThenOpenProfileDialog(Character character, ProfileDialog.ShowModes showMode) {

		captureParticleScan.gameObject.SetActive(true);
		yield return new WaitForSeconds(1.5f);
		captureParticleScan.gameObject.SetActive(false);

		Singleton<ProfileDialog>.Shared.Show(character, showMode);
	}
}

/// <summary>
/// Camera source contract: subclasses call the two Raise methods to notify listeners and return
/// frame pixels through GetPixels, and a false result makes ScanDialog skip the frame.
/// </summary>
public abstract class WebCamStream : MonoBehaviour {
	public delegate void DidChangeConfigurationDelegate(Texture texture, bool isBackFacing, int videoRotationAngle, bool videoVerticallyMirrored);
	public event DidChangeConfigurationDelegate DidChangeConfiguration;
	protected void RaiseDidChangeConfiguration(Texture texture, bool isBackFacing, int videoRotationAngle, bool videoVerticallyMirrored) {
		if (DidChangeConfiguration != null) {
			DidChangeConfiguration(texture, isBackFacing, videoRotationAngle, videoVerticallyMirrored);
		}
	}

	public delegate void DidReceiveFrameDelegate();
	public event DidReceiveFrameDelegate DidReceiveFrame;
	protected void RaiseDidReceiveFrame() {
		if (DidReceiveFrame != null) {
			DidReceiveFrame();
		}
	}

	public abstract bool GetPixels(out Color32[] data, out int width, out int height);
	/// <summary>
	/// Empty by default; ScanDialog calls it when leaving through back navigation.
	/// </summary>
	public virtual void OnComplete() {}
}
