using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial: Singleton<Tutorial>
{
	// -- Public Static Properties --

	public static Tutorial.TutorialState State
	{
		get
		{
			// With no instance, this returns Free navigation, a null Dialog, no economy minimums
			// and no play restrictions.
			return Tutorial.Shared != null? Tutorial.Shared.state: default(Tutorial.TutorialState);
		}
	}

	public static Tutorial.TutorialFunnel FunnelProgress
	{
		get
		{
			return Tutorial.Shared != null? Tutorial.Shared.funnelProgress: Tutorial.TutorialFunnel.Default;
		}
	}



	// -- Structures --

	[Serializable]
	public struct TutorialState
	{
		public NavigationModes NavigationMode;
		public GestureTutorial.Modes GestureMode;
		public PlayState Play;
		public EconomyState Economy;
		public DialogState Dialog;
		public bool IsDailyQuestLocked;
	}

	public enum TutorialFunnel
	{
		Default = 0,			                  // SEEN: None (default state: don't display)

		Welcome = 1,			                  // SEEN: Dialog: Welcome
		LetsPlay = 2,			                  // PERFORMED: Navigate to first game

		DrawLine = 3,			                  // SEEN: Dialog: Swipe line
		DrawLine7 = 4,			                  // PERFORMED: Make a seven-line

		DrawLine7Result = 5,	                // SEEN: Dialog: Nice, you've made a line 7
		TapToPop = 6,			                  // PERFORMED: Pop the bubbles

		GreatJob = 7,			                  // SEEN: Dialog: Great Job!

		FirstLevelComplete = 8,               // SEEN: End game displayed (relies on not displaying Great Job if it's displayed)
		PlayGameReward = 9,                   // SEEN: Reward won

		FunWithFriends = 10,                  // SEEN: Dialog - Have fun with your friends

		OpenStore = 11,                       // SEEN: Dialog - Buy a jar to unlock your friends

		BuyJar = 12,                          // PERFORMED: Purchase jar
		JarOpened = 13,                       // SEEN: Jar opened

		CharacterUnlocked = 14,               // SEEN: Character unlocked
		ShopkinsHelp = 15,                    // SEEN - Dialog: Shopkins can help!

		SecondPlay = 16,                      // PERFORMED: Play game
		AddHelper = 17,                       // SEEN: Dialog: Assign your new friend to your team

		SelectHelper = 18,                    // PERFORMED: Open collection and select "Add" to put it in team

		SecondGameGo = 19,                    // PERFORMED: Start second game.

		AssistHint = 20,                      // SEEN: Dialog explaining assist bar
		UseAssist = 21,                       // SEEN: Dialog encouraging assist usage

		SecondLevelComplete = 22,             // SEEN: End game displayed 
		SecondLevelReward = 23,               // SEEN: reward won

		EnoughForSecondUnlock = 24,           // SEEN: Dialog - Three coins is enough to buy a second character
		UnlockSecondCharacterNow = 25,        // PERFORMED: Items purchased
		Finished = 26						  // FINISHED - due to state changing'
	}

	[Serializable]
	public struct EconomyState
	{
		/// <summary>
		/// Null means no top-up is applied.
		/// </summary>
		public int? MinimumLives;		// nullable: may not want to restrict
		public int? MinimumCoins;		// nullable: may not want to restrict
	}

	[Serializable]
	public class DialogState
	{
		public Tutorial.DialogAnchors Anchor;
		public int SharedStateIndex;
		public Tutorial.DialogPhase[] Phases;
	}

	[Serializable]
	public class DialogPhase
	{
		[TextArea]
		public string Body;
		public float Timeout;
		public bool HasClickConfirm;

		public bool HasTimeout
		{
			get
			{
				// A timeout at or below epsilon counts as none, so 0 leaves the dialog up until it
				// is dismissed some other way.
				return Timeout > Mathf.Epsilon;
			}
		}
	}

	[Serializable]
	public struct PlayState
	{
		public bool IsTimerPaused;
		public bool PreventAssists;
		public bool PreventChainStarting;
		public bool PreventChainStartingDuringDialog;
		public bool PreventContinue;
		public bool PreventAssistChargeGain;
		public bool PauseTimerDuringDialog;
		public bool ForceConsistentSpawning;
		/// <summary>
		/// Null disables the assist top-up. The amount is compared against stock plus charge.
		/// </summary>
		public float? AssistBarRequiredTime;
		public float AssistBarRequiredAmount;
		public int? TeamScoreOverridePer100;
		public int? PrefabIndexOverride;
		public int? DropLimit;
		public int? ChainLimit;
		public Character[] DropPrefabsOverride;
	}

	// !STYLE! Zero should be default, nothing, etc.
	public enum DialogAnchors
	{
		None = 0,
		Bottom = 1,
		Top = 2
	}

	// !STYLE! Zero should be default, nothing, etc.
	[Flags]
	public enum NavigationModes
	{
		/// <summary>
		/// Free has no bits set, so testing for it with HasFlag is always true. Compare for
		/// equality instead.
		/// </summary>
		Free = 0,
		PlayOnly = 1,
		JarUnlockOnly = 2,
		TeamMemberAssignment = 4,
		AssistUse = 8,
		/// <summary>
		/// Every restricted mode combined, with value 15.
		/// </summary>
		AssistBarExplainer = AssistUse | JarUnlockOnly | TeamMemberAssignment | PlayOnly,
		// The other names callers give Free.
		Default = Free,
		None = Free,
		All = Free,
		Standard = Free,
		Full = Free,
		Normal = Free
	}

	// The tutorial's directions and paths, as Analytics.ReportTutorialStep takes them.
	public enum Directory { }
	public enum Path { }



	// -- Public Properties --

	public bool IsTutorialOver
	{
		get { return isTutorialOver; }
	}

	public bool IsFirstGame
	{
		get;
		set;
	}



	// -- MonoBehaviour Overrides --

	protected void Awake()
	{
		Register();
	}

	protected IEnumerator Start()
	{
		// Give the game state time to settle before we start pumping.
		yield return null;
		yield return null;

		while (true)
		{
			Pump();

			// Call and clear any one-shot subscribers.
			if (Tutorial.OnPumped != null)
			{
				// Handlers run once after the next pump and are then dropped. A caller needing
				// another notification must subscribe again.
				var onPumped = Tutorial.OnPumped;
				Tutorial.OnPumped = null;
				onPumped();
			}

			yield return null;
		}
	}

	public static event System.Action OnPumped;

	public void SkipTutorial()
	{
		isTutorialOver = true;
		// Clearing state lifts every restriction at once. Pump returns early from now on, so the
		// state stays cleared.
		state = default(TutorialState);
	}


	// -- Private Methods --

	private void Pump()
	{
		// Nothing to pump until a menu shows: the state below reads the key menu.
		if (isTutorialOver || Singleton<MenuController>.Shared.KeyMenu == null)
			return;

		if (UpdateTutorialState())
		{
			// Runs once, because Pump returns at the top once isTutorialOver is set.
			isTutorialOver = true; // tutorial complete, rejoice!
			Singleton<TitleMenu>.Shared.UpdateMoreGames();
		}

		var player = Singleton<Player>.Shared;

		// Top up coins
		if (state.Economy.MinimumCoins != null)
		{
			var minimumCoins = state.Economy.MinimumCoins.Value;
			// Raises coins to the minimum and never lowers them. For example, 1 coin with a
			// minimum of 3 gains 2.
			if (player.Coins < minimumCoins)
				using (var save = Persistence.BeginSave())
					player.GainCoins(minimumCoins - player.Coins, Player.EconomyEvents.TutorialAdjustment, save);
		}

		// Top up lives
		if (state.Economy.MinimumLives != null)
		{
			var minimumLives = state.Economy.MinimumLives.Value;
			if (player.Lives < minimumLives)
				using (var save = Persistence.BeginSave())
					player.GainLives(minimumLives - player.Lives, Player.EconomyEvents.TutorialAdjustment, save);
		}

		// Top up assists
		var play = Singleton<Play>.Shared;
		// Stock and charge are summed, so a required amount of 0.5 with stock 0 and charge 0.2
		// adds 0.3. This only applies while running, and only once the remaining time drops below
		// AssistBarRequiredTime.
		var assistCurrent = play.AssistStock + play.AssistCharge;
		if (state.Play.AssistBarRequiredTime != null && play.State == Play.States.Running &&
			play.PlayTimeRemaining < state.Play.AssistBarRequiredTime.Value &&
			assistCurrent < state.Play.AssistBarRequiredAmount)
			play.GainAssistCharge(state.Play.AssistBarRequiredAmount - assistCurrent, 0);
	}

	// Returns true when the tutorial is over.
	private bool UpdateTutorialState()
	{
		var game = Singleton<Game>.Shared;
		var player = Singleton<Player>.Shared;
		var menu = Singleton<MenuController>.Shared;
		var play = Singleton<Play>.Shared;
		var market = Singleton<Market>.Shared;
		var team = Singleton<Team>.Shared;
		var isModalDialog =
			menu.KeyMenu.gameObject == Singleton<SettingsDialog>.Shared.gameObject ||
			menu.KeyMenu.gameObject == Singleton<AdvertisingInformationDialog>.Shared.gameObject ||
			menu.KeyMenu.gameObject == Singleton<MoreGamesDialog>.Shared.gameObject ||
			menu.KeyMenu.gameObject == Singleton<NotificationsDialog>.Shared.gameObject ||
			menu.KeyMenu.gameObject == Singleton<VIPCodesDialog>.Shared.gameObject ||
			menu.KeyMenu.gameObject == Singleton<GenericMessageDialog>.Shared.gameObject ||
			menu.KeyMenu.gameObject == Singleton<BuyDialog>.Shared.gameObject ||
			menu.KeyMenu.gameObject == Singleton<RateDialog>.Shared.gameObject;

		// Baseline tutorial state.
		state.Economy = new EconomyState()
		{
			MinimumLives = 3
		};
		state.GestureMode = GestureTutorial.Modes.None;
		state.IsDailyQuestLocked = true;

		// The player counts as new if they have never scored or have no campaign progress.
		if (player.AllTimeBestScore == null || player.GetCampaignProgress() == 0)
		{
			IsFirstGame = true;

			// First game: a guided playthrough using the first colour group.
			SetupFirstPlaythroughFTU(isModalDialog, game, player, play);
		}
		else
		{
			IsFirstGame = false;

			// Previously played games. Player's on their normal play journey, but the game will
			// attempt to funnel them towards unlocking shopkins and adding them to their team.
			state.Play = default(PlayState);

			if (player.GetCharactersOwnedCount() == 0)
			{
				// LEVEL FOUR
				//
				// No characters owned yet: top up coins and guide the player
				// to buy a jar.

				state.NavigationMode = NavigationModes.JarUnlockOnly;

				// No dialog and no coin top-up here, but navigation stays limited to jar
				// unlocking.
				if (game.State == Game.States.PostGame || (isModalDialog && menu.KeyMenu.gameObject != Singleton<BuyDialog>.Shared.gameObject) || menu.KeyMenu.gameObject == Singleton<PlayMenu>.Shared.gameObject)
				{
					// We're in end-levelmode, or we're in the settings dialog.
					// Don't show the navigate to jars dialog just yet.
					state.Dialog = null;
				}
				else
				{
					// Coins are topped up to the first jar's price so the player can always afford
					// it. JarBuyOptions must not be empty.
					state.Economy.MinimumCoins = market.JarBuyOptions[0].Cost.Count;

					if (Singleton<MenuController>.Shared.KeyMenu.gameObject == Singleton<BuyDialog>.Shared.gameObject)
						state.Dialog = unlockCharacterDialogBottom;
					else
						state.Dialog = unlockCharacterDialogTop;
				}

				return false;
			}
			else if (team.MemberCount == 0)
			{
				// LEVEL FIVE
				//
				// We have an unlocked character, but we haven't assigned them to our team yet.
				// Tell the player this is a good idea.

				state.NavigationMode = NavigationModes.TeamMemberAssignment;

				// The unjar dialog suppresses the hint so the unlock result is not covered.
				if (Singleton<MenuController>.Shared.KeyMenu.gameObject == Singleton<UnjarDialog>.Shared.gameObject || isModalDialog)
					state.Dialog = null;
				else if (Singleton<MenuController>.Shared.KeyMenu.gameObject == Singleton<CollectionDialog>.Shared.gameObject)
					state.Dialog = assignCharacterDialogBottom;
				else
					state.Dialog = assignCharacterDialogTop;

				return false;
			}
			else if (player.GetCharactersWithAnyExperience() == 0)
			{
				SetupFirstAssistedPlaythroughFTU(game, isModalDialog, play);
				return false;
			}

			// From here on, the player owns a character, has it on the team and has played with
			// it. Minimums are lifted and daily quests unlock.
			state.Economy = default(EconomyState);
			state.IsDailyQuestLocked = false;

			if (player.GetCharactersOwnedCount() < 2)
			{
				// Guide the player towards unlocking a second character once they can afford it.
				state.Play = default(PlayState);

				if (isModalDialog)
				{
					state.Dialog = null;
					state.NavigationMode = NavigationModes.Free;
				}
				else if (game.State != Game.States.Playing && game.State != Game.States.PostGame &&
					player.Coins >= market.JarBuyOptions[0].Cost.Count &&
					menu.KeyMenu.gameObject == Singleton<TitleMenu>.Shared.gameObject)
				{
					if (Singleton<MenuController>.Shared.KeyMenu.gameObject == Singleton<BuyDialog>.Shared.gameObject)
						state.Dialog = unlockSecondCharacterDialogBottom;
					else
						state.Dialog = unlockSecondCharacterDialogTop;

					state.NavigationMode = NavigationModes.JarUnlockOnly;
				}
				else if ((game.State == Game.States.PostGame || game.State == Game.States.PostPostGame) &&
					Singleton<MenuController>.Shared.CoinCounter.Value >= market.JarBuyOptions[0].Cost.Count)
				{
					state.NavigationMode = NavigationModes.JarUnlockOnly;
					state.Dialog = unlockSecondCharacterDialogTop;
				}
				else
				{
					state.Dialog = null;
					state.NavigationMode = NavigationModes.Free;
				}

				return false;
			}
			else
			{
				state.NavigationMode = NavigationModes.Free;
				state.Play = default(PlayState);
				state.Economy = default(EconomyState);
				state.Dialog = null;

				// Tutorial's over (or, there's no reason for it to be at all).
				return true;
			}
		}

		// Reached only from the first-game branch.
		return false;
	}

	private void SetupFirstPlaythroughFTU(bool isInSettingsOrSubscreen, Game game, Player player, Play play)
	{
		state.NavigationMode = NavigationModes.PlayOnly; // for now

		if (isInSettingsOrSubscreen)
		{
			state.Play = default(PlayState);
			state.Dialog = null;
			state.NavigationMode = NavigationModes.Free;
		}
		else
		{
			if (game.State != Game.States.Playing)
			{
				state.Play = default(PlayState);

				// A recorded score with zero campaign progress means a game has already been
				// played, so the wrap-up dialog is shown instead of the navigation prompt.
				if (player.GetCampaignProgress() == 0 && player.AllTimeBestScore != null)
					state.Dialog = firstGameProperDialog;
				else
					state.Dialog = navigateToFirstGameDialog;
			}
			else if (play.PlayRecord.Chains.LongestChain < firstChainCount)
			{
				state.Play = new PlayState()
				{
					IsTimerPaused = true,
					PrefabIndexOverride = 0,
					ChainLimit = firstChainCount,
					DropLimit = firstChainCount,
					ForceConsistentSpawning = true
				};
				state.Dialog = firstChainDialog;
				state.GestureMode = GestureTutorial.Modes.Short;
			}
			else if (play.PlayRecord.Chains.LongestChain < firstLongChainCount)
			{
				state.Play = new PlayState()
				{
					IsTimerPaused = true,
					PrefabIndexOverride = 1,
					ChainLimit = firstLongChainCount,
					DropLimit = firstLongChainDropCount
				};
				state.Dialog = firstLongChainDialog;
				state.GestureMode = GestureTutorial.Modes.Long;
			}
			else if (play.PlayRecord.BubblesPopped <= 0)
			{
				// int.MaxValue removes the chain limit, while chain starting stays blocked so the
				// player can only pop.
				state.Play = new PlayState()
				{
					IsTimerPaused = true,
					PreventChainStarting = true,
					ChainLimit = int.MaxValue
				};
				state.Dialog = firstBubbleDialog;
			}
			else
			{
				state.Play = new PlayState()
				{
					PauseTimerDuringDialog = true,
					PreventChainStartingDuringDialog = true
				};
				state.Dialog = firstGameProperDialog;
			}
		}

		// Special rules here a) tutorial games use the first colour group, b) we reduce team score to zero
		state.Play.DropPrefabsOverride = Shopdex.Main.ColourGroups[0].Members;
		state.Play.TeamScoreOverridePer100 = noTeamScorePer100;
		state.Play.PreventAssists = true; // don't get confused by boosters in a free team!
		state.Play.PreventContinue = true; // sometimes players tap, didn't realise they could die - spoil it.
		state.Play.PreventAssistChargeGain = true;
	}

	private void SetupFirstAssistedPlaythroughFTU(Game game, bool isInSettingsOrSubscreen, Play play)
	{
		state.NavigationMode = NavigationModes.PlayOnly;

		if (game.State != Game.States.Playing)
		{
			// Off the play screen, this repeats the team-assignment prompt unless a modal dialog
			// is open.
			if (isInSettingsOrSubscreen)
				state.Dialog = null;
			else
				state.Dialog = assignCharacterDialogTop;
		}
		else if (play.PlayRecord.TotalAssistsUsed == 0)
		{
			// Below one stocked assist, the player cannot use an assist yet.
			if (play.AssistStock < 1)
			{
				// Epsilon tolerance keeps a charge that lands just short of the threshold from
				// holding the player in this branch.
				if (play.AssistCharge < explainAssistBarAmount - Mathf.Epsilon)
				{
					state.Dialog = null;
					// No dialog yet. The charge is topped up to explainAssistBarAmount once the
					// remaining time falls below explainAssistBarMaxTime.
					state.Play = new PlayState()
					{
						AssistBarRequiredTime = explainAssistBarMaxTime, // we want them to take a while to get here....
						AssistBarRequiredAmount = explainAssistBarAmount
					};
				}
				else
				{
					state.Dialog = explainAssistBarDialog;
					state.NavigationMode = NavigationModes.AssistBarExplainer;
					state.Play = new PlayState()
					{
						AssistBarRequiredTime = useAssistBarMaxTime, // we want them to take a while to get here....
						AssistBarRequiredAmount = 1.1f, // impossible - dialog up = no bar filling
						PreventChainStartingDuringDialog = true,
						PauseTimerDuringDialog = true
					};
				}
			}
			else
			{
				// A stocked assist exists. Timer and chains are frozen so the only move left is
				// using it.
				state.Dialog = useAssistDialog;
				state.NavigationMode = NavigationModes.AssistUse;
				state.Play = new PlayState()
				{
					IsTimerPaused = true,
					PreventChainStarting = true
				};
			}
		}
		else
		{
			// After the first assist, only continuing is blocked.
			state.Dialog = null;
			state.Play = new PlayState()
			{
				PreventContinue = true
			};
		}

		// Special rules here: use second tutorial colour group.
		state.Play.DropPrefabsOverride = Shopdex.Main.ColourGroups[1].Members;
	}

	/// <summary>
	/// Sets the FTU progress.
	/// </summary>
	/// <param name="state">State.</param>
	/// <param name="stateProgress">State progress.</param>
	public void SetFTUProgressForDialogState(DialogState state, int? stateProgress = null)
	{
		// The map is rebuilt on every call. Add throws if two of these fields hold the same
		// DialogState instance, or if any of them is null, so each serialized dialog must be a
		// distinct, assigned object.
		Dictionary<DialogState, TutorialFunnel> tutorialStates = new Dictionary<DialogState, TutorialFunnel>();

		// Map content states to the tutorial progress.
		tutorialStates.Add(navigateToFirstGameDialog, TutorialFunnel.Welcome);
		tutorialStates.Add(firstChainDialog, TutorialFunnel.DrawLine);
		tutorialStates.Add(firstLongChainDialog, TutorialFunnel.DrawLine7);
		tutorialStates.Add(firstBubbleDialog, TutorialFunnel.DrawLine7Result);
		tutorialStates.Add(firstGameProperDialog, TutorialFunnel.GreatJob);

		// Top and bottom variants of one dialog map to the same funnel step, so the anchor does
		// not affect progress.
		tutorialStates.Add(unlockCharacterDialogTop, TutorialFunnel.FunWithFriends);
		tutorialStates.Add(unlockCharacterDialogBottom, TutorialFunnel.FunWithFriends);

		tutorialStates.Add(assignCharacterDialogTop, TutorialFunnel.ShopkinsHelp);
		tutorialStates.Add(assignCharacterDialogBottom, TutorialFunnel.AddHelper);

		tutorialStates.Add(explainAssistBarDialog, TutorialFunnel.AssistHint);
		tutorialStates.Add(useAssistDialog, TutorialFunnel.UseAssist);

		tutorialStates.Add(unlockSecondCharacterDialogTop, TutorialFunnel.EnoughForSecondUnlock);
		tutorialStates.Add(unlockSecondCharacterDialogBottom, TutorialFunnel.EnoughForSecondUnlock);

		// Once the tutorial is over, progress is always Finished, whatever dialog is passed.
		if (isTutorialOver)
		{
			this.funnelProgress = TutorialFunnel.Finished;
		}
		else if (tutorialStates.ContainsKey(state))
		{
			// The offset is added to the mapped enum value, so firstChainDialog (DrawLine = 3)
			// with stateProgress 1 records DrawLine7 = 4. A null stateProgress counts as 0.
			this.funnelProgress = tutorialStates[state] + (stateProgress.HasValue ? stateProgress.Value : 0);
		}
		else
		{
			this.funnelProgress = TutorialFunnel.Default;
		}
	}

	/// <summary>
	/// Increments the FTU progress.
	/// </summary>
	public void IncrementFTUProgress()
	{
		// After SkipTutorial or completion, this jumps straight to Finished instead of stepping.
		if (isTutorialOver)
		{
			funnelProgress = TutorialFunnel.Finished;
		}
		else if (funnelProgress != TutorialFunnel.Finished)
		{
			// Steps to the next enum value and stops at Finished.
			funnelProgress++;
		}
	}


	// -- Private Fields --

	private TutorialState state;
	private TutorialFunnel funnelProgress;
	private bool isTutorialOver;

	[SerializeField]
	private DialogState navigateToFirstGameDialog;

	[SerializeField]
	private int noTeamScorePer100;

	[SerializeField]
	private DialogState firstChainDialog;

	[SerializeField]
	private int firstChainCount;

	[SerializeField]
	private DialogState firstLongChainDialog;

	[SerializeField]
	private int firstLongChainCount;

	[SerializeField]
	private int firstLongChainDropCount;

	[SerializeField]
	private DialogState firstBubbleDialog;

	[SerializeField]
	private DialogState firstGameProperDialog;

	[SerializeField]
	private DialogState unlockCharacterDialogTop;

	[SerializeField]
	private DialogState unlockCharacterDialogBottom;

	[SerializeField]
	private DialogState assignCharacterDialogTop;

	[SerializeField]
	private DialogState assignCharacterDialogBottom;

	[SerializeField]
	private float explainAssistBarMaxTime;

	[SerializeField]
	private float explainAssistBarAmount;

	[SerializeField]
	private DialogState explainAssistBarDialog;

	[SerializeField]
	private float useAssistBarMaxTime;

	[SerializeField]
	private DialogState useAssistDialog;

	[SerializeField]
	private DialogState unlockSecondCharacterDialogTop;

	[SerializeField]
	private DialogState unlockSecondCharacterDialogBottom;
}
