using System;
using UnityEngine;
using TMPro;

/// <summary>
/// Shows one mail: its letter and its reward. The claim button runs the first callback, then
/// closes; back closes without it. The second callback runs on every close.
/// </summary>
public class MailDialog : Singleton<MailDialog>, BasicButton.IClickHandler, IMenuListener {
	[SerializeField] TextMeshProUGUI titleText;
	[SerializeField] TextMeshProUGUI bodyText;
	[SerializeField] EconomyAmountStatus rewardStatus;
	[SerializeField] BasicButton claimButton;

	Action onClaimed;
	Action onClosed;

	void IMenuListener.OnBegan() { }
	void IMenuListener.OnEnded() { }
	void IMenuListener.OnSuspended() { }
	void IMenuListener.OnResumed() { }

	void IMenuListener.OnBackClicked() {
		Close(false);
	}

	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if(source == claimButton) {
			Close(true);
			return true;
		}

		return false;
	}

	protected void Awake() {
		Register();
	}

	public void Show(MailContent content, Action onClaimed, Action onClosed) {
		ShowContent(content, titleText, bodyText, rewardStatus);
		this.onClaimed = onClaimed;
		this.onClosed = onClosed;
		Singleton<MenuController>.Shared.Show(this);
	}

	/// <summary>
	/// Empty terms show as empty text. InboxDialog shows its mail the same way.
	/// </summary>
	public static void ShowContent(MailContent content, TextMeshProUGUI titleText, TextMeshProUGUI bodyText, EconomyAmountStatus rewardStatus) {
		titleText.text = string.IsNullOrEmpty(content.Title) ? string.Empty : I2.Loc.ScriptLocalization.Get(content.Title);
		bodyText.text = string.IsNullOrEmpty(content.Body) ? string.Empty : I2.Loc.ScriptLocalization.Get(content.Body);
		rewardStatus.gameObject.SetActive(content.Reward.Count > 0);
		rewardStatus.Change(content.Reward);
	}

	private void Close(bool claimed) {
		// The callbacks are taken first, so each runs once, whatever hiding does to the dialog.
		Action claimedCallback = claimed ? onClaimed : null;
		Action closedCallback = onClosed;
		onClaimed = null;
		onClosed = null;

		Singleton<MenuController>.Shared.Hide(this);

		if(claimedCallback != null) {
			claimedCallback();
		}
		if(closedCallback != null) {
			closedCallback();
		}
	}
}
