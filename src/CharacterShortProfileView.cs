/*
 * Shows a character on the required TeamMemberView, with its name and regular material once the
 * player's record is owned, and the unknown name and not-owned material before that. It subscribes
 * to the current record's BecameOwned, so that ownership refreshes the view and plays the doll's
 * selected-for-team animation.
 */
using TMPro;
using UnityEngine;

[
	RequireComponent(typeof(TeamMemberView))
]
public class CharacterShortProfileView:
	MonoBehaviour {
	private TeamMemberView teamMemberView;


	[SerializeField]
	private TextMeshProUGUI nameText;
	[SerializeField]
	private Material regularMaterial;
	[SerializeField]
	private Material notOwnedMaterial;
	[SerializeField]
	private string unknownDisplayName;


	private CharacterRecord record;


	protected void Awake() {
		this.teamMemberView = GetComponent<TeamMemberView>();
	}


	public void ChangeCharacter(Character character) {
		CharacterRecord record = null;
		if (character) {
			record = Player.Shared.GetRecord(character);
		}

		// The subscription moves with the record, so only the current record's event reaches this
		// view; a null character unsubscribes and leaves the view unrefreshed.
		if (this.record != record) {
			if (this.record) {
				this.record.BecameOwned -= OnBecameOwned;
			}
			this.record = record;
			if (this.record) {
				this.record.BecameOwned += OnBecameOwned;
			}
		}

		this.teamMemberView.ChangeCharacter(character);
		if (record) {
			OnRecordStateChanged();
		}
	}

	private void OnBecameOwned() {
		this.OnRecordStateChanged();
		this.teamMemberView.Doll.PlaySelectedForTeam();
	}

	private void OnRecordStateChanged() {
		this.nameText.text = this.record.IsOwned ? this.record.Character.DisplayName : this.unknownDisplayName;
		this.teamMemberView.ChangeMaterial(this.record.IsOwned ? this.regularMaterial : this.notOwnedMaterial);
	}
}
