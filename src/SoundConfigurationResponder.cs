/*
 * Treats effects as on when their user volume exceeds Mathf.Epsilon; a click sets the volume to
 * zero or full inside one save.
 */
using UnityEngine;

public class SoundConfigurationResponder : ConfigurationResponder {
	public override bool CurrentState => SoundPlayer.EffectsUserVolume > Mathf.Epsilon;

	public override void OnClicked() {
		using (var save = Persistence.BeginSave()) {
			if (SoundPlayer.EffectsUserVolume > Mathf.Epsilon) {
				SoundPlayer.ChangeEffectsUserVolume(0, save);
			}
			else {
				SoundPlayer.ChangeEffectsUserVolume(1, save);
			}
		}
	}
}
