using UnityEngine;
using TMPro;

/// <summary>
/// Shows the tutorial's current dialog (Tutorial.State.Dialog) one phase after another. A phase
/// with a click confirm waits for the confirm button, one with a timeout moves on after that many
/// seconds, and one with neither stays until the tutorial changes its dialog. After the last phase
/// the dialog stays closed until another dialog comes up.
/// </summary>
public class TutorialOverlay : Singleton<TutorialOverlay>, BasicButton.IClickHandler
{
	// A child of the overlay, so hiding it leaves the overlay updating.
	[SerializeField]
	private RectTransform panel;

	[SerializeField]
	private TextMeshProUGUI bodyText;

	[SerializeField]
	private BasicButton confirmButton;

	private Tutorial.DialogState dialog;
	private int phaseIndex;
	private float phaseTime;

	public bool IsDialogOpen
	{
		get { return dialog != null && phaseIndex < dialog.Phases.Length; }
	}

	/// <summary>
	/// The shared state index of the open dialog, 0 when none is open.
	/// </summary>
	public int SharedStateIndex
	{
		get { return IsDialogOpen ? dialog.SharedStateIndex : 0; }
	}

	protected void Awake()
	{
		Register();
		panel.gameObject.SetActive(false);
	}

	protected void Update()
	{
		if (Tutorial.State.Dialog != dialog)
		{
			dialog = Tutorial.State.Dialog;
			ChangePhase(0);

			// The dialog is seen, so the funnel moves to its step.
			if (dialog != null)
			{
				Singleton<Tutorial>.Shared.SetFTUProgressForDialogState(dialog);
				Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);
			}
		}
		else if (IsDialogOpen && dialog.Phases[phaseIndex].HasTimeout)
		{
			// Unscaled, so the timeout runs while the game is paused.
			phaseTime += Time.unscaledDeltaTime;
			if (phaseTime >= dialog.Phases[phaseIndex].Timeout)
			{
				ChangePhase(phaseIndex + 1);
			}
		}
	}

	bool BasicButton.IClickHandler.OnClicked(BasicButton source)
	{
		if (source != confirmButton)
		{
			return false;
		}

		if (IsDialogOpen)
		{
			ChangePhase(phaseIndex + 1);
		}
		return true;
	}

	private void ChangePhase(int index)
	{
		phaseIndex = index;
		phaseTime = 0f;
		panel.gameObject.SetActive(IsDialogOpen);
		if (!IsDialogOpen)
		{
			return;
		}

		Tutorial.DialogPhase phase = dialog.Phases[phaseIndex];
		bodyText.text = phase.Body;
		confirmButton.gameObject.SetActive(phase.HasClickConfirm);

		// Top and Bottom pin the panel to that edge of the screen; None centres it.
		float y = dialog.Anchor == Tutorial.DialogAnchors.Top ? 1f : dialog.Anchor == Tutorial.DialogAnchors.Bottom ? 0f : 0.5f;
		panel.anchorMin = new Vector2(panel.anchorMin.x, y);
		panel.anchorMax = new Vector2(panel.anchorMax.x, y);
		panel.pivot = new Vector2(panel.pivot.x, y);
	}
}
