/*
 * Shows advertising information in a scroll view, opens the privacy policy page when its button is
 * clicked, and hides itself through the shared menu controller when back is pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AdvertisingInformationDialog : Singleton<AdvertisingInformationDialog>, BasicButton.IClickHandler, IMenuListener {

	const string PRIVACY_POLICY_URL = "http://www.studio.example/privacy-policy/";

	[SerializeField]
	private BasicButton privacyPolicyButton;

	[SerializeField]
	private ScrollRect scrollRect;

	#region IMenu

	void IMenuListener.OnBegan() {
	}

	void IMenuListener.OnEnded() {
	}

	void IMenuListener.OnSuspended() {
	}

	void IMenuListener.OnResumed() {
	}

	void IMenuListener.OnBackClicked() {
		MenuController.Shared.Hide(this);
	}

	#endregion

	#region IClickHandler

	/// <summary>
	/// Returns true only when the privacy policy button is the source, marking the click as
	/// handled; clicks from any other button return false.
	/// </summary>
	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if (source == privacyPolicyButton) {
			Application.OpenURL(PRIVACY_POLICY_URL);
			return true;
		}
		return false;
	}

	#endregion

	#region Unity Methods

	protected void Awake() {
		Register();
	}

	protected void Start() { }

	/// <summary>
	/// Inertia is turned off on enable and back on 0.1 seconds later, when the view is also snapped
	/// to the top (vertical normalized position 1).
	/// </summary>
	void OnEnable () {
		scrollRect.inertia = false;
		StartCoroutine(EnableInteria());
	}

	IEnumerator EnableInteria(){
		yield return new WaitForSeconds(0.1f);
		scrollRect.verticalNormalizedPosition = 1; 
		scrollRect.inertia = true;
	}

	#endregion
}
