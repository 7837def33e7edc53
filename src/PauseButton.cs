using UnityEngine;

/// <summary>
/// Pause the game, then show the pause dialog
/// </summary>
public class PauseButton : BasicButton
{
	/// <summary>
	/// When released
	/// </summary>
	/// <param name="isCancel">If set to <c>true</c> is cancel.</param>
	protected override void OnReleased(bool isCancel)
	{
		// Pausing is only allowed on a release over the button, during a running round with time left.
		if (!isCancel && Play.Shared.State == Play.States.Running && !Play.Shared.IsPlayTimeOver) {
			Play.Shared.scoreCounter.ManualDestroyTMP();
			PauseDialog.Shared.Show();
		}
		// Always passes true, so the base class handles every release as cancelled whatever
		// isCancel was.
		base.OnReleased(true);
	}
}
