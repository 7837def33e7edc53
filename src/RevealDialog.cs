/*
 * Presents a newly obtained character in a hidden state and reveals it on tap. Show loads the
 * character into the team member view, applies rarity colours and the record's description, shows
 * the menu and pops it in unrevealed. Tapping the reveal button re-runs RevealShopkins and MenuPop
 * with the record's IsRevealed value, swapping the hidden and revealed visuals and replaying the
 * enter animation. Closing or pressing back hides the menu, and OnDisable unloads the character's
 * doll.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RevealDialog : Singleton<RevealDialog>, BasicButton.IClickHandler, IMenuListener {
	private Menu menu;		
	// Close Button
	[SerializeField] BasicButton closeButton;
	[SerializeField] TextMeshProUGUI nameText;
	[SerializeField] TextMeshProUGUI assistDescriptionText;
	// Visual Elements
	[SerializeField] Image panel;
	[SerializeField] Image rarityBadge;
	[SerializeField] RectTransform revealedBadge;
	[SerializeField] Image portraitEdge;
	[SerializeField] private Image revealedCheckbox;
	[SerializeField] private Sprite onSprite;
	[SerializeField] private Sprite offSprite;
	[SerializeField] private TeamMemberView teamMemberView;
	[SerializeField] Material specialLockedMaterial;
	[SerializeField] BasicButton tapToRevealButton;
	[SerializeField] RectTransform descriptionContainer;
	[SerializeField] GameObject tapParticles;
	[SerializeField] GameObject revealParticles;

	private CharacterRecord record;
	private Character character;

	void IMenuListener.OnBackClicked() {
		if(IsAnimationRunning) {
			return;
		}
		Finish();
	}
	void IMenuListener.OnBegan() { }
	void IMenuListener.OnEnded() { }
	void IMenuListener.OnResumed() { }
	void IMenuListener.OnSuspended() { }

    bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if(this.IsAnimationRunning) {
			return true;
		}

		if(source == tapToRevealButton) {
			if (tapParticles){
				tapParticles.gameObject.SetActive(true);
			}
			RevealShopkins(record.IsRevealed);
			MenuPop(record.IsRevealed);
			return true;
		}
		else if(source == closeButton) {
			Finish();
			return true;
		}

		return false;
    }

	public bool IsAnimationRunning {
		// Always false, so the early returns it guards in OnClicked and OnBackClicked never fire.
		get { return false; }
	}

	protected void Awake() {
		this.Register();
		menu = GetComponent<Menu>();
	}


	/// <summary>
	/// Particles are switched off each time the dialog is enabled, so a new showing starts without
	/// leftover effects.
	/// </summary>
	protected void OnEnable() {
		if (tapParticles){
			tapParticles.gameObject.SetActive(false);
		}
		if (revealParticles){
			revealParticles.gameObject.SetActive(false);
		}
	}

	protected void OnDisable() {
		if(character != null) {
			character.UnloadDoll();
		}
	}

	private void Finish() {
		Singleton<MenuController>.Shared.Hide(this);
	}

	public void Show(Character revealedCharacter) {
		panel.gameObject.SetActive(false);
		character = revealedCharacter;
		teamMemberView.isUnlockView = true;
		// The view is switched to the new character before RevealShopkins, so the locked material
		// is applied after the switch.
		teamMemberView.ChangeCharacter(character);

		RevealShopkins(false);
		record = Singleton<Player>.Shared.GetRecord(character);
		portraitEdge.color = character.Rarity.RarityColor;
		assistDescriptionText.text = record.Description;
		rarityBadge.sprite = character.Rarity.BadgeSprite;
        nameText.fontSharedMaterial = character.Rarity.NameFontMaterial;
        Singleton<MenuController>.Shared.Show(this);

		MenuPop(false);
	}

	private void RevealShopkins(bool reveal) {
		this.closeButton.gameObject.SetActive(reveal);
		this.tapToRevealButton.gameObject.SetActive(!reveal);
		this.nameText.text = reveal ? this.character.DisplayName : "???";
		if(reveal == true) {
			this.teamMemberView.Doll.ChangeUIMaterial(null);
		}
		else {
			this.teamMemberView.Doll.ChangeUIMaterial(this.specialLockedMaterial);
		}
	
		// This toggles only the Image component; MenuPop activates the panel's GameObject
		// separately.
		this.panel.enabled = reveal;
		this.descriptionContainer.gameObject.SetActive(reveal);
		this.revealedBadge.gameObject.SetActive(reveal);
		this.revealedCheckbox.sprite = reveal ? onSprite: offSprite;
	}

	protected void MenuPop(bool reveal) {
		// Restarts the enter animation on layer 0 from time 0, so each call replays the pop-in.
		menu.Animator.Play(Menu.EnterStateId, 0, 0);
		SharedElementsConfiguration sharedElements = menu.SharedElements;
		// The back button and dialog-fade back are offered only once revealed; before that, the
		// shared elements hide them.
		sharedElements.BackButton = reveal;
		sharedElements.BackViaDialogFade = reveal;
		Singleton<MenuController>.Shared.ChangeSharedElements(sharedElements);
		panel.gameObject.SetActive(true);
		if (revealParticles){
			revealParticles.gameObject.SetActive(reveal);
		}
	}
}
