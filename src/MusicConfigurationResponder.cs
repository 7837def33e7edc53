/*
 * Treats music as on when it is not muted; a click sets the user music volume to full or zero
 * inside one save.
 */
using UnityEngine;

public class MusicConfigurationResponder : ConfigurationResponder {
	public override bool CurrentState => !SoundPlayer.IsMusicMuted;

	public override void OnClicked() {
		using (var save = Persistence.BeginSave()) {
			bool wasMuted = SoundPlayer.IsMusicMuted;
			if (wasMuted) {
				SoundPlayer.ChangeMusicUserVolume(1, save);
			} else {
				SoundPlayer.ChangeMusicUserVolume(0, save);
			}
		}
	}
}
