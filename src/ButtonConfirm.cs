/*
 * Two-step confirm button: a first click asks IButtonConfirmHandler implementers whether to
 * advance, and ProgressToConfirm then swaps the text label for the confirm label while fading the
 * decorations out over transitionDurationIn. A second click while activated raises OnConfirmed and
 * resets the button. If no second click comes, Update resets it after autoCancelDelay seconds. The
 * base click event is not raised from here, because the release is passed to the base as
 * cancelled.
 */
using UnityEngine;

using TMPro;

public class ButtonConfirm : BasicButton {
	[SerializeField]
	TextMeshProUGUI textLabel, confirmLabel;
	[SerializeField]
	CanvasGroup decorations;
	RectTransformInfo textLabelInfo, confirmLabelInfo, decorLabelInfo;
	[SerializeField]
	float transitionDurationIn = 0.5f, autoCancelDelay = 3f;

	/// <summary>
	/// -1 marks the inactive state; Activated compares against it, so activationTime holds
	/// Time.time only while the button waits for confirmation.
	/// </summary>
	float activationTime = -1f;
	public float TimeSinceActivation => Time.time - activationTime;
	public bool Activated => activationTime != -1f;

	protected override void Awake() {
		base.Awake();

		textLabelInfo = new RectTransformInfo(textLabel.rectTransform);
		confirmLabelInfo = new RectTransformInfo(confirmLabel.rectTransform);

		if (decorations != null) {
			decorLabelInfo = new RectTransformInfo(decorations.transform as RectTransform);
		}

		confirmLabel.gameObject.SetActive(false);
	}

	public void Update() {
		if (Activated) {
			float timeSince = TimeSinceActivation;
			float interpolation = Easing.StatefulPowerInOut(timeSince, Time.deltaTime, transitionDurationIn, 2f);
			confirmLabelInfo.Apply(textLabel.rectTransform, interpolation);
			confirmLabelInfo.Apply(confirmLabel.rectTransform, interpolation);
			textLabel.alpha = Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(0f, transitionDurationIn, timeSince));
			confirmLabel.alpha = Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(0f, transitionDurationIn, timeSince));
			if (decorations != null) {
				decorations.alpha = Easing.PowerOut(1f, 0f, 2f, Mathf.InverseLerp(0f, transitionDurationIn, timeSince));
			}

			// With the default values, the fade ends at 0.5 s and the button reverts at 3 s.
			if (timeSince > autoCancelDelay) {
				SetButtonState(false);
			}
		}
	}

	void SetButtonState(bool activated) {
		if (activated) {
			activationTime = Time.time;
			SetState(textLabel, true, textLabelInfo);
			// The confirm label starts from the text label's layout; Update then applies the
			// confirm layout to both labels by the eased amount.
			SetState(confirmLabel, true, textLabelInfo);
			SetState(decorations, true, decorLabelInfo);
		} else {
			activationTime = -1f;
			SetState(textLabel, true, textLabelInfo);
			SetState(confirmLabel, false, confirmLabelInfo);
			SetState(decorations, true, decorLabelInfo);
		}
	}

	protected override void OnReleased(bool isCancel) {
		// Passing true suppresses the base click and the release sound; the real outcome goes to
		// the confirm handlers below.
		base.OnReleased(true);
		if (! isCancel) {
			if (! Activated) {
				Hierarchy.HandleEvent<IButtonConfirmHandler>(this, x => x.OnPotentiallyProgressToConfirm(this));
			} else {
				Hierarchy.HandleEvent<IButtonConfirmHandler>(this, x => x.OnConfirmed(this));
				SetButtonState(false);
			}
		}
	}

	public void ProgressToConfirm() {
		SetButtonState(true);
	}

	void SetState(Component component, bool enabled, RectTransformInfo info) {
		if (component == null) {
			return;
		}

		var graphic = component as TextMeshProUGUI;
		if (graphic != null) {
			graphic.alpha = enabled? 1: 0;
		}
		var group = component as CanvasGroup;
		if (group != null) {
			group.alpha = enabled? 1: 0;
		}

		component.gameObject.SetActive(enabled);
		info.Apply(component.transform as RectTransform, 1f);
	}

	public interface IButtonConfirmHandler {
		bool OnPotentiallyProgressToConfirm(ButtonConfirm source);
		bool OnConfirmed(ButtonConfirm source);
	}
}
