/*
 * Shows an on/off switch for the ConfigurationResponder on the same object, caching its state and
 * swapping the active container and button bump target whenever that state changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConfigurationOption : MonoBehaviour, BasicButton.IClickHandler {
	ConfigurationResponder responder;

	[SerializeField] BasicButton button;
	[SerializeField] RectTransform onBump;
	[SerializeField] RectTransform offBump;
	[SerializeField] RectTransform onContainer;
	[SerializeField] RectTransform offContainer;

	[SerializeField] bool requiresConstantUpdates;

	bool state;

	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if (source == button) {
			responder.OnClicked();

			// The state is re-read rather than inverted, so the visuals change only if the
			// responder reports a new value.
			var newState = responder.CurrentState;
			if (state != newState) {
				state = newState;
				UpdateVisuals();
			}

			return true;
		}

		return false;
	}
	protected void Awake() {
		responder = GetComponent<ConfigurationResponder>();
	}
	protected void Start() {
		state = responder.CurrentState;
		UpdateVisuals();
	}
	protected void Update() {
		// Polling serves responders whose state can change outside a click.
		if (requiresConstantUpdates) {
			var newState = responder.CurrentState;
			if (state != newState) {
				state = newState;
				UpdateVisuals();
			}
		}
	}

	void UpdateVisuals() {
		button.BumpTarget = state ? onBump : offBump;
		onContainer.gameObject.SetActive(state);
		offContainer.gameObject.SetActive(!state);
	}
}
