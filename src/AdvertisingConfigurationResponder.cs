/*
 * Reports whether ads are enabled on the shared player and flips that setting on click, inside one
 * persistence save.
 */
using UnityEngine;

public class AdvertisingConfigurationResponder : ConfigurationResponder {
	public override bool CurrentState => Singleton<Player>.Shared.AdsEnabled;

	public override void OnClicked() {
		using (var save = Persistence.BeginSave()) {
			Singleton<Player>.Shared.ToggleAds(
				!Singleton<Player>.Shared.AdsEnabled,
				save
				);
		}
	}
}
