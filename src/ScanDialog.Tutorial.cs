using UnityEngine;

public partial class ScanDialog {
	/// <summary>
	/// Plays the scanning tutorial video full screen and records that it was played, so the video
	/// does not play by itself again.
	/// </summary>
	public void PlayTutorialVideo() {
		Handheld.PlayFullScreenMovie(tutorialVideoName);

		didPlayTutorial = true;
		using (var save = Persistence.BeginSave()) {
			save.SetBool(DidPlayTutorialKey, didPlayTutorial);
		}
	}
}
