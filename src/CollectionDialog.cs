/*
 * A menu listing characters by recipe group, with one RecipeGroupView per group plus a view-all
 * view for the null group; tabs choose which view is active. The mode, set by BeginReplace or
 * BeginShowcase, decides what a character click does: fill a team slot or open a profile. Footer
 * buttons open the jar shop or the camera scanner, but only in the tutorial's default navigation
 * mode. Characters queued with QueueCharacterReveal are shown through RevealDialog a couple of
 * frames after the dialog is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[
	RequireComponent(typeof(Menu))
]
public class CollectionDialog:
	Singleton<CollectionDialog>,
	RecipePartView.IClickHandler,
	RecipePartView.ITouch3DHandler,
	BasicButton.IClickHandler,
	IMenuListener,
	Tab.IResponder {

	/// <summary>
	/// In None both character handlers return false. Nothing here resets the mode, so it carries
	/// over between shows.
	/// </summary>
	private enum Modes {
		None,
		Showcase,
		TeamMemberReplace,
	}


	[SerializeField]
	private Tab[] tabs;
	[SerializeField]
	private RectTransform tabContainer;
	[SerializeField]
	private RectTransform currentTabContainer;


	[
		SerializeField
	]
	private RectTransform container;
	[
		SerializeField
	]
	private RecipeGroupView recipeGroupViewPrefab;


	private Modes mode;
	/// <summary>
	/// Read only in TeamMemberReplace mode, as the slot handed to ReplaceTeamMember.
	/// </summary>
	private int slotIndex;


	private List<RecipeGroupView> recipeGroupViews;


	void IMenuListener.OnBackClicked() {
		MenuController.Shared.Hide(this);
	}


	void IMenuListener.OnBegan() {
	}


	void IMenuListener.OnEnded() {
	}


	void IMenuListener.OnResumed() {
	}


	void IMenuListener.OnSuspended() {
	}

	/// <summary>
	/// Scroll lists are reset even when the tutorial then blocks the switch. recipeGroupTab is
	/// dereferenced at the end, so each tab passed here needs a RecipeGroupTab.
	/// </summary>
	void Tab.IResponder.OnClicked(Tab source) {

		//Scroll lists to top at every Tab press.
		ScrollRectFix[] scrollRectChildren = GetComponentsInChildren<ScrollRectFix>();
		foreach(ScrollRectFix srf in scrollRectChildren)
		{
			srf.ResetScrollPosition();
		}

		RecipeGroupTab recipeGroupTab = source.GetComponent<RecipeGroupTab>();

		if (Tutorial.State.NavigationMode != Tutorial.NavigationModes.Default) {
			return;
		}

		// The chosen tab is pulled and moved into currentTabContainer; all others are unpulled and
		// returned to tabContainer.
		for (int index = 0; index < this.tabs.Length; index++) {
			Tab tab = this.tabs[index];
			if (tab == source) {
				tab.ChangePulled(true);
				Hierarchy.ChangeParent(tab, this.currentTabContainer, false);
			} else {
				tab.ChangePulled(false);
				Hierarchy.ChangeParent(tab, this.tabContainer, false);
			}
		}

		// The unchosen tabs get sibling indices in reverse array order: with tabs A, B, C and B
		// chosen, C gets 0 and A gets 1.
		int indexToSet = 0;
		for (int index = this.tabs.Length-1; index >= 0 ; index--) {
			Tab tab = this.tabs[index];
			if (tab != source) {
				tab.transform.SetSiblingIndex(indexToSet++);
			}
		}

		// Only views whose group equals the tab's group stay active, so the view-all tab's null
		// group matches the null-group view.
		for (int index = 0; index < this.recipeGroupViews.Count; index++) {
			RecipeGroupView recipeGroupView = this.recipeGroupViews[index];
			recipeGroupView.gameObject.SetActive(recipeGroupView.RecipeGroup == recipeGroupTab.RecipeGroup);
		}
	}

	/// <summary>
	/// Every button click records scroll positions first. BuyJars and Scan footer buttons return
	/// true even when the tutorial blocks them, which consumes the click; anything else returns
	/// false.
	/// </summary>
	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		
		ScrollRectFix[] scrollRectChildren = GetComponentsInChildren<ScrollRectFix>();
		foreach(ScrollRectFix srf in scrollRectChildren)
		{
			srf.RecordScrollPosition();
		}
		
		FooterButton footerButton = source.GetComponent<FooterButton>();
		
		
		if (footerButton != null) {
			
			if (footerButton.Current == FooterButton.Names.BuyJars) {
				if (Tutorial.State.NavigationMode == Tutorial.NavigationModes.Default) {
					BuyDialog.Shared.Show(BuyDialog.Pages.Jars);
				}
				return true;
			}
			
			if (footerButton.Current == FooterButton.Names.Scan) {

				if (Tutorial.State.NavigationMode == Tutorial.NavigationModes.Default) {

					// Allowed opens the scanner at once, NotDetermined asks and opens only if
					// granted, and Denied and Restricted only show a native notice.
					switch (CameraPermissions.State) {
					case CameraPermissions.CameraPermissionStates.Allowed:
						MenuController.Shared.Show(ScanDialog.Shared);
						break;

					case CameraPermissions.CameraPermissionStates.NotDetermined:
						CameraPermissions.ShowPermissionDialog(delegate(bool wasGranted) {
							if (wasGranted) {
								MenuController.Shared.Show(ScanDialog.Shared);
							}
						});
						break;

					case CameraPermissions.CameraPermissionStates.Denied:
						MobileOS.ShowNativeDialog(
							"“Chef Club” Would Like to Access the Camera",
							"Camera access must be allowed in Settings to scan Callarix toys",
							"OK",
							delegate() { });
						break;

					case CameraPermissions.CameraPermissionStates.Restricted:
						MobileOS.ShowNativeDialog(
							"“Chef Club” Would Like to Access the Camera",
							"Camera access must be unrestricted in Settings to scan Callarix toys",
							"OK",
							delegate() { });
						break;
					}
				}

				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// In replace mode, an owned character, or any character in a debug build or the editor, fills
	/// the slot and closes the dialog. Otherwise a scanned character's profile opens if the
	/// tutorial allows. Every replace-mode path then calls MakeNew(save, false) inside a save
	/// scope.
	/// </summary>
	bool RecipePartView.IClickHandler.OnClicked(Character character) {
		Analytics.ReportFirstTimeUserFlow (Tutorial.FunnelProgress);

		ScrollRectFix[] scrollRectChildren = GetComponentsInChildren<ScrollRectFix>();
		foreach(ScrollRectFix srf in scrollRectChildren)
		{
			srf.RecordScrollPosition();
		}

		if (mode == Modes.TeamMemberReplace) {
			CharacterRecord characterRecord = Player.Shared.GetRecord(character);
			if (characterRecord.IsOwned || Debug.isDebugBuild || Application.isEditor) {
				ReplaceTeamMember(slotIndex, character);
				MenuController.Shared.Hide (this);
			}
			else if (Tutorial.State.NavigationMode == Tutorial.NavigationModes.Default) {
				if (characterRecord.IsScanned) {
					ProfileDialog.Shared.Show (character, ProfileDialog.ShowModes.Basic);
				}
			}
			using (Persistence.ISave save = Persistence.BeginSave()) {
				characterRecord.MakeNew(save, false);
			}
			return true;
		} else if (mode == Modes.Showcase) {
			OpenCharacterProfile (character);
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// A 3D touch opens the profile in both active modes and never replaces a team member.
	/// </summary>
	bool RecipePartView.ITouch3DHandler.OnTouch3D(Character character) {
		Analytics.ReportFirstTimeUserFlow (Tutorial.FunnelProgress);

		ScrollRectFix[] scrollRectChildren = GetComponentsInChildren<ScrollRectFix>();
		foreach(ScrollRectFix srf in scrollRectChildren)
		{
			srf.RecordScrollPosition();
		}

		if (mode == Modes.TeamMemberReplace) {
			OpenCharacterProfile (character);
			return true;
		} else if (mode == Modes.Showcase) {
			OpenCharacterProfile (character);
			return true;
		}
		return false;
	}


	/// <summary>
	/// The lists are created here because OnEnable runs after Awake but before Start and its
	/// coroutine reads pendingCharacterReveals.
	/// </summary>
	protected void Awake() {
		this.Register();
		this.recipeGroupViews = new List<RecipeGroupView>();
		this.pendingCharacterReveals = new List<Character>();
		this.collectionDialogMenu = GetComponent<Menu>();
	}


	protected void Start() {
		// The loop runs once past RecipeGroups.Length, and the extra pass builds the null-group
		// "(ViewAll)" view; three groups give four views.
		for (int index = 0; index < Shopdex.Main.RecipeGroups.Length+1; index++) {
			RecipeGroup recipeGroup;
			if (index < Shopdex.Main.RecipeGroups.Length) {
				recipeGroup = Shopdex.Main.RecipeGroups[index];
			} else {
				recipeGroup = null;
			}

			RecipeGroupView recipeGroupView = Instantiate(this.recipeGroupViewPrefab);
			this.recipeGroupViews.Add(recipeGroupView);
			recipeGroupView.name = this.recipeGroupViewPrefab.name + " (" + ((recipeGroup == null) ? "ViewAll" : recipeGroup.name) + ")";
			recipeGroupView.Init(recipeGroup);
			Hierarchy.ChangeParent(recipeGroupView, this.container, false);
		}

		// Selects the tab with a null group as the starting tab, unless the tutorial's navigation
		// mode makes OnClicked return early and leave tabs and views unchanged.
		for (int index = 0; index < this.tabs.Length; index++) {
			Tab tab = this.tabs[index];
			RecipeGroupTab recipeGroupTab = tab.GetComponent<RecipeGroupTab>();
			if (recipeGroupTab != null && recipeGroupTab.RecipeGroup == null) {
				((Tab.IResponder)this).OnClicked(tab);
			}
		}
	}


	/// <summary>
	/// Every character's portraits are unloaded on each disable, not only those on screen.
	/// </summary>
	protected void OnDisable() {
		for (int index = 0; index < Shopdex.Main.Characters.Length; index++) {
			Character character = Shopdex.Main.Characters[index];
			character.UnloadPortraits();
		}
	}


	public void BeginReplace(int slotIndex) {
		this.mode = Modes.TeamMemberReplace;
		this.slotIndex = slotIndex;
	}


	public void BeginShowcase() {
		this.mode = Modes.Showcase;
	}


	/// <summary>
	/// Finds the character's current slot, if any. A slot at or past the team's end appends the
	/// character when it isn't already on the team and the team is under its limit. A slot inside
	/// the team swaps with the character's existing slot, or replaces in place when the character
	/// isn't on the team or is already in that slot. With team [A, B, C], choosing C for slot 0
	/// gives [C, B, A].
	/// </summary>
	private void ReplaceTeamMember(int slotIndex, Character character) {
		int characterCurrentSlotIndex = -1;
		for (int index = 0; index < Team.Shared.MemberCount; index++) {
			if (Team.Shared.GetMember(index) == character) {
				characterCurrentSlotIndex = index;
				break;
			}
		}

		if (slotIndex >= Team.Shared.MemberCount) {
			if (Team.Shared.Contains(character)) {
				// can't add a character that is already on the team
			}
			else if (Team.Shared.MemberCount < Team.Shared.MemberLimit) {
				Team.Shared.AddMember(character);
			}
		} else {
			if (characterCurrentSlotIndex >= 0 && characterCurrentSlotIndex != slotIndex) {
				Team.Shared.SwapMembers(slotIndex, characterCurrentSlotIndex);
			} else {
				Team.Shared.ReplaceMember(Mathf.Min(slotIndex, Team.Shared.MemberCount), character);
			}
		}
	}


	public void OnBuyBlindJarClicked() {
		BuyDialog.Shared.Show(BuyDialog.Pages.Jars);
	}


	public void OnScanClicked() {
		MenuController.Shared.Show(ScanDialog.Shared);
	}


	private List<Character> pendingCharacterReveals;


	/// <summary>
	/// Adding an already-queued character has no effect.
	/// </summary>
	public void QueueCharacterReveal(Character character) {
		if (!this.pendingCharacterReveals.Contains(character)) {
			this.pendingCharacterReveals.Add(character);
		}
	}


	/// <summary>
	/// Waits two frames, then shows only the first queued character; the rest wait for later
	/// enables.
	/// </summary>
	private IEnumerator DisplayRevealedCharacters() {
		yield return null;
		yield return null;
		if (this.pendingCharacterReveals.Count > 0) {
			Character character = this.pendingCharacterReveals[0];
			RevealDialog.Shared.Show(character);
			this.pendingCharacterReveals.Remove(character);
		}
		yield return null;
	}


	/// <summary>
	/// Each enable runs the reveal routine again, so each enable reveals at most one queued
	/// character.
	/// </summary>
	private void OnEnable() {
		this.StopCoroutine(this.DisplayRevealedCharacters());
		this.StartCoroutine(this.DisplayRevealedCharacters());
	}


	private Menu collectionDialogMenu;


	private void OpenCharacterProfile(Character character) {

		CharacterRecord record = Player.Shared.GetRecord(character);
		if (record.IsOwned || record.IsScanned || record.IsRevealed) {
			ProfileDialog.Shared.Show(character, ProfileDialog.ShowModes.Basic);
		}
		using (Persistence.ISave save = Persistence.BeginSave()) {
			record.MakeNew(save, false);
		}
	}


	/// <summary>
	/// Without the flag, whatever mode was last set stays in force. The buy-jars jostler is marked
	/// as selected on every show.
	/// </summary>
	public void Show(bool beginShowCase = false) {
		if (beginShowCase) {
			BeginShowcase();
		}
		MenuController.Shared.RightFooterButton.BuyJarsJostler.HasBeenSelected();
		MenuController.Shared.Show(this);
	}
}
