/*
 * In debug builds, creates a persistent helper object before the first scene loads; it draws a
 * frame-rate counter and handles debug keys. UpdateFrameCounter runs each Update, colouring the
 * last frame and publishing how many frames fell in each wall-clock second. OnGUI then draws that
 * count with a drop shadow.
 */
using UnityEngine;
using System;

public class DevelopmentHelper : MonoBehaviour {
	private DateTime lastSample;
	private int lastSampleFrameCount;
	private int frameCount;
	private Color frameColor;

	private static GUIStyle fpsStyle;
	private static GUIContent fpsContent;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	protected static void Init() {
		if(Debug.isDebugBuild) {
			GameObject helperGameObject = new GameObject("DevelopmentHelper");
			helperGameObject.AddComponent<DevelopmentHelper>();
			GameObject.DontDestroyOnLoad(helperGameObject);
		}
	}

	protected void Start() {
		lastSample = DateTime.Now;
		lastSampleFrameCount = -1;
		frameCount = 0;
		frameColor = Color.white;
	}

	protected void Update() {
		this.UpdateFrameCounter();

		if(Input.GetKeyDown(KeyCode.F)) {
			// Holding F runs the game at ten times speed, or at a tenth with left Shift held;
			// releasing F restores normal speed.
			Time.timeScale = Input.GetKey(KeyCode.LeftShift) ? 0.1f : 10.0f;
		}
		if(Input.GetKeyUp(KeyCode.F)) {
			Time.timeScale = 1.0f;
		}

		if(Input.GetKeyDown(KeyCode.G) && Singleton<Play>.Shared.State == Play.States.Running) {
			Singleton<Play>.Shared.Finish();
		}
		if(Input.GetKeyDown(KeyCode.A) && Singleton<Play>.Shared.State == Play.States.Running) {
			Singleton<Play>.Shared.GainAssistCharge(100.0f,0.0f);
		}

		if(Input.GetKeyDown(KeyCode.U) && Singleton<Play>.Shared.State == Play.States.Running) {
			Singleton<Play>.Shared.GainAssistCharge(-1.0f,0.0f);
		}

	}

	private void UpdateFrameCounter() {
		float deltaSeconds = Time.unscaledDeltaTime;
		// With no target frame rate set, 60 is assumed, so goodDelta is about 0.0167 s. Frames
		// under about 0.018 s are then green, under 0.035 s yellow, and anything slower red.
		float goodDelta = 1.0f / (Application.targetFrameRate > 0 ? Application.targetFrameRate: 60);
		if(deltaSeconds < goodDelta * 1.1f) {
			this.frameColor = Color.green;
		}
		else if(deltaSeconds < goodDelta * 2.1f) {
			this.frameColor = Color.yellow;
		}
		else {
			this.frameColor = Color.red;
		}

		DateTime now = DateTime.Now;
		TimeSpan delta = now - lastSample;
		if(delta.TotalSeconds >= 1) {
			// A window of two seconds or more, such as after a stall, would give a misleading
			// count, so it is shown as N/A.
			if(delta.TotalSeconds < 2) {
				lastSampleFrameCount = frameCount;
			}
			else {
				lastSampleFrameCount = -1;
			}
			frameCount = 0;
			lastSample = now;
		}

		frameCount++;
	}

	protected void OnGUI() {
		// The style is built lazily here because GUI.skin is only available inside OnGUI; it is
		// static, so all instances share it.
		if(fpsStyle == null) {
			fpsStyle = new GUIStyle(GUI.skin.label);
			fpsStyle.fontSize = 32;
			fpsStyle.alignment = TextAnchor.LowerRight;
			fpsStyle.fontStyle = FontStyle.Bold;
		}
		if(fpsContent == null) {
			fpsContent = new GUIContent();
		}

		Color originalColor = GUI.color;
		try {
			Vector2 position = new Vector2(Screen.width - 80, Screen.height - 70);
			Vector2 size = new Vector2(70, 60);

			string fpsString = lastSampleFrameCount > -1 ? lastSampleFrameCount.ToString() : "N/A";

			GUI.color = Color.black;
			GUI.Label(new Rect(position + new Vector2(2, 2), size), fpsString, fpsStyle);
			GUI.color = frameColor;
			GUI.Label(new Rect(position, size), fpsString, fpsStyle);
		}
		finally {
			GUI.color = originalColor;
		}
	}
}
