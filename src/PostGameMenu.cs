/*
 * Runs the post-game results screen. BeginPresentation stores a PlayResult and starts a coroutine
 * that snaps the shared experience, coin and gem counters to their pre-game values. The coroutine
 * then counts up the score and coins, runs the experience and coin-particle animations side by
 * side, animates quest progress, and shows reward mail for claimed quest rewards before restoring
 * the interactive shared elements. Every skippable loop checks the single skipReady flag and ends
 * early when it is true. Player events keep the quest views and daily timer current while the menu
 * is active, and button clicks route to replay, the quest-skip purchase or footer navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Menu))]
public class PostGameMenu : Singleton<PostGameMenu>, BasicButton.IClickHandler, IMenuListener, IPointerDownHandler
{
	/// <summary>
	/// Animator state hashes are computed once, so state lookups compare ints; SkippableAnimation
	/// takes a hash like these as its stateId.
	/// </summary>
	public static readonly int ExperienceEnterId = Animator.StringToHash("PostGameXPSwipeIn");
	public static readonly int ExperienceLeaveId = Animator.StringToHash("PostGameXPSwipeOut");
	public static readonly int PrimaryEnterId = Animator.StringToHash("PostGamePrimarySwipeIn");
	public static readonly int PrimaryLeaveId = Animator.StringToHash("PostGamePrimarySwipeOut");

	#region Fields 

	private Menu menu;
	/// <summary>
	/// Captured in Awake; the presentation builds its locked-down configuration starting from this
	/// value and assigns it back to the menu when it finishes.
	/// </summary>
	private SharedElementsConfiguration initialSharedElements;

	/// <summary>
	/// Halved before each reward mail, so each pause lasts phasePauseDuration * 0.5 unscaled
	/// seconds.
	/// </summary>
	[SerializeField]
	private float phasePauseDuration;

	[SerializeField]
	private float rewardAnimationDuration;

	[SerializeField]
	private RectTransform primaryPhase;

	[SerializeField]
	private TextMeshProUGUI coinsGainedText;

	[SerializeField]
	private TextMeshProUGUI scoreText;

	[SerializeField]
	private BacklightRays[] scoreRays;

	/// <summary>
	/// Length in unscaled seconds of each of the two count-ups, first the score and then the coins
	/// gained by score.
	/// </summary>
	[SerializeField]
	private float scoreGainDuration;

	[SerializeField]
	private ParticleSystem coinParticles;

	/// <summary>
	/// Used twice: as the coin counter's animation duration and as the skippable wait after the
	/// particles are emitted.
	/// </summary>
	[SerializeField]
	private float coinParticleDurationMax;

	[SerializeField]
	private AudioClip coinSound;

	[SerializeField]
	private QuestView mainlineQuestStatus;

	[SerializeField]
	private BasicButton mainlineSkipButton;

	[SerializeField]
	private ParticleStorm gemStormPrefab;

	[SerializeField]
	private QuestView dailyQuestStatus;

	[SerializeField]
	private TextMeshProUGUI dailyQuestTimer;

	[SerializeField]
	private BasicButton playButton;

	[SerializeField]
	private AllTouchCapture allTouchCapture;

	[SerializeField]
	private AudioClip scoreTickSound;

	/// <summary>
	/// Sorting override is switched on for the score phase and off again after the experience and
	/// coin animations finish.
	/// </summary>
	[SerializeField]
	private Canvas[] childCanvases;

	[SerializeField]
	private EconomyStorm economyStormPrefab;

	/// <summary>
	/// Set by BeginPresentation before the routine starts; the routine reads Before, After, Score
	/// and the rewards from it throughout.
	/// </summary>
	private PlayResult result;
	/// <summary>
	/// Read by every skippable loop and wait; when it is true they jump to final values or end
	/// early.
	/// </summary>
	private bool skipReady;
	/// <summary>
	/// Zeroed in Awake and incremented once per presentation; from the second presentation on, a
	/// special offer may be shown at the end.
	/// </summary>
	private int playsThisSession;

	private bool didPauseForQuestRewardClaim;

	/// <summary>
	/// Holds the life-spend animation started by OnPlayClicked; while it runs, OnClicked swallows
	/// every button click.
	/// </summary>
	CancelablePromise pendingAnimation;

	#endregion Fields 

	#region Properties (1) 

	/// <summary>
	/// True once a pause before reward mail has been taken, or when no quest progress animation
	/// ran; set inside the presentation routine.
	/// </summary>
	public bool DidPauseForQuestRewardClaim
	{
		get { return this.didPauseForQuestRewardClaim; }
	}

	#endregion Properties 

	#region Methods 

	// Protected Methods (4) 

	protected void Awake()
	{
		this.Register();

		this.menu = base.GetComponent<Menu>();
		// Read before any presentation changes the menu's shared elements, so the restored
		// configuration is the original one.
		this.initialSharedElements = this.menu.SharedElements;

		this.playsThisSession = 0;
	}

	protected void OnEnable()
	{
		// Each subscription is paired with an unsubscription in OnDisable, so the shared Player
		// does not keep calling into a disabled menu.
		Player.Shared.DailyTimerTicked += this.OnDailyTimerTicked;
		Player.Shared.MainlineQuestChanged += this.OnMainlineQuestChanged;
		Player.Shared.DailyQuestChanged += this.OnDailyQuestChanged;
	}

	protected void OnDisable()
	{
		Player.Shared.DailyTimerTicked -= this.OnDailyTimerTicked;
		Player.Shared.MainlineQuestChanged -= this.OnMainlineQuestChanged;
		Player.Shared.DailyQuestChanged -= this.OnDailyQuestChanged;
	}

	protected IEnumerator BeginPresentationRoutine()
	{
		// Locks both currency counters and hides the back and footer buttons while results play;
		// the UpdateSharedElements call below pushes the change to the UI.
		SharedElementsConfiguration uninteractiveSharedElements = this.initialSharedElements;
		uninteractiveSharedElements.CoinCounter = ElementModes.NotInteractable;
		uninteractiveSharedElements.GemCounter = ElementModes.NotInteractable;
		uninteractiveSharedElements.BackButton = false;
		uninteractiveSharedElements.LeftFooterButton = FooterButton.Names.None;
		uninteractiveSharedElements.RightFooterButton = FooterButton.Names.None;
		this.menu.SharedElements = uninteractiveSharedElements;
		this.menu.PlayPanel = false;
		MenuController.Shared.UpdateSharedElements();

		this.skipReady = false;

		// Touch capture stays on for the whole presentation, except while reward mail is open.
		this.allTouchCapture.enabled = true;
		++this.playsThisSession;

		Player player = Player.Shared;
		// Snapping to the pre-game values lets each later animation count up from where the player
		// started to the After values.
		MenuController.Shared.AccountExperienceCounter.ExperienceBar.Snap(
			result.Before.AccountLevelIndex,
			result.Before.AccountExperience,
			player.GetExperienceToLevelUpAccount(result.Before.AccountLevelIndex));
		MenuController.Shared.CoinCounter.SnapTo(result.Before.Coins);
		MenuController.Shared.GemCounter.SnapTo(result.Before.Gems);

		mainlineSkipButton.gameObject.SetActive(false);

		this.primaryPhase.gameObject.SetActive(true);

		this.coinsGainedText.text = string.Empty;
		this.scoreText.text = "0";

		int progress = 0;

		// For incremental quest animation
		if(!Player.Shared.MainlineQuest.IsIncremental && !Player.Shared.MainlineQuest.IsRewardClaimed)
		{
			if(Player.Shared.MainlineQuest is ReachLevelQuest)
				progress = Player.Shared.MainlineQuest.GetInitialProgress();
			
			this.mainlineQuestStatus.Change(Player.Shared.MainlineQuest, new QuestStatus()
			{
				Progress = progress,
				RewardClaimed = false
			}, true);
		}
		else
		{
			this.mainlineQuestStatus.Change(Player.Shared.MainlineQuest, result.Before.MainlineQuest, true);
		}

		// Daily quest follows the same rule, but always starts a non-incremental quest at zero.
		if(!Player.Shared.DailyQuest.IsIncremental && !Player.Shared.DailyQuest.IsRewardClaimed)
		{
			this.dailyQuestStatus.Change(Player.Shared.DailyQuest, new QuestStatus()
			{
				Progress = 0,
				RewardClaimed = false
			}, false);
		}
		else
		{
			this.dailyQuestStatus.Change(Player.Shared.DailyQuest, result.Before.DailyQuest, false);
		}

		// WaitForSeconds uses scaled time, unlike the loops below, which advance by
		// Time.unscaledDeltaTime.
		yield return new WaitForSeconds(0.5f);

		this.skipReady = false;

		// Let the scoreboard through
		
		foreach(Canvas childCanvas in this.childCanvases)
		{
			childCanvas.overrideSorting = true;
		}

		foreach(BacklightRays rays in this.scoreRays)
		{
			StartCoroutine(rays.AnimateEnable());
		}

		SoundPlayer.Play(this.scoreTickSound);

		Analytics.ReportFTUIssueDetail(Analytics.FTU_ISSUE_STEP_02);


		float timer;
		// Shows floor(Score * timer / scoreGainDuration) each frame; with Score 1000 and a 2 s
		// duration, 0.5 s in, it shows 250. The timer advances after the yield, so the first frame
		// shows 0, and a skip breaks out to the exact value written below.
		for(timer = 0.0f; timer < this.scoreGainDuration; )
		{
			if(this.skipReady)
				break;

			float lerp = Mathf.Clamp01(timer / this.scoreGainDuration);
			this.scoreText.text = string.Format(Formatting.ScoreFormat, Mathf.FloorToInt(this.result.Score * lerp));

			yield return null;
			timer += Time.unscaledDeltaTime;
		}

		this.scoreText.text = string.Format(Formatting.ScoreFormat, this.result.Score);


		Analytics.ReportFTUIssueDetail(Analytics.FTU_ISSUE_STEP_03);

		// Same count-up for CoinsGainedByScore, starting only after the score count-up ends.
		for(timer = 0.0f; timer < this.scoreGainDuration; )
		{
			if(this.skipReady)
				break;

			float lerp = Mathf.Clamp01(timer / this.scoreGainDuration);
			this.coinsGainedText.text = string.Format(Formatting.LargeNumberFormat, Mathf.FloorToInt(this.result.CoinsGainedByScore * lerp));

			yield return null;
			timer += Time.unscaledDeltaTime;
		}

		this.coinsGainedText.text = string.Format(Formatting.LargeNumberFormat, this.result.CoinsGainedByScore);

		// Both coroutines are started before either is awaited, so they run at the same time;
		// waiting on coins and then on experience resumes once both have finished.
		YieldInstruction expYield = StartCoroutine(this.AnimateAccountExperienceGain());
		YieldInstruction coinsYield = this.StartCoroutine(this.AnimateCoinsByScoreGain());

		yield return coinsYield;
		yield return expYield;


		foreach(BacklightRays rays in this.scoreRays)
		{
			StartCoroutine(rays.AnimateDisable());
		}

		this.skipReady = false;

		foreach(Canvas childCanvas in this.childCanvases)
		{
			childCanvas.overrideSorting = false;
		}


		// Set up for man quest and daily quest

		List<YieldInstruction> questYields = new List<YieldInstruction>();

		// Only quests whose progress changed are updated; when skipping, the view is set straight
		// to the After status instead of animating.
		if(this.result.After.MainlineQuest.Progress != this.result.Before.MainlineQuest.Progress)
		{
			if (!this.skipReady)
			{
				YieldInstruction mainlineQuestYield = this.StartCoroutine(this.mainlineQuestStatus.AnimateTo(this.result.After.MainlineQuest, duration: 0.5f));
				questYields.Add(mainlineQuestYield);
			}
			else
			{
				this.mainlineQuestStatus.Change(Player.Shared.MainlineQuest, this.result.After.MainlineQuest, true);
			}
		}

		if(this.result.After.DailyQuest.Progress != this.result.Before.DailyQuest.Progress)
		{
			if (!this.skipReady)
			{
				YieldInstruction dailyQuestYield = this.StartCoroutine(this.dailyQuestStatus.AnimateTo(this.result.After.DailyQuest, duration: 0.5f));
				questYields.Add(dailyQuestYield);
			}
			else
			{
				this.dailyQuestStatus.Change(Player.Shared.DailyQuest, this.result.After.DailyQuest, true);
			}
		}

		// Starts true; any queued quest animation clears it, which makes the first reward mail
		// below wait a half pause first.
		didPauseForQuestRewardClaim = true;
		// Yields each quest animation in turn; since all were already started, this waits for the
		// slowest one.
		for(int i = 0; i < questYields.Count; ++i)
		{
			didPauseForQuestRewardClaim = false;
			yield return questYields[i];
		}


		// Mainline reward mail runs before daily reward mail, each waiting until its dialog closes
		// and its reward has been counted.
		if(this.result.MainlineQuest.Rewards.RewardClaimed)
		{
			if(!didPauseForQuestRewardClaim)
			{
				didPauseForQuestRewardClaim = true;
				yield return StartCoroutine(SkippableWait(phasePauseDuration * 0.5f));
			}


			// Show the mail before coins

			yield return this.StartCoroutine(this.AnimateMail(this.result.MainlineQuest.Rewards.RewardMailContent));
		}

		if(this.result.DailyQuest.Rewards.RewardClaimed)
		{
			// Both branches wait the same half pause, so daily reward mail is always preceded by a
			// pause.
			if (!didPauseForQuestRewardClaim)
			{
				didPauseForQuestRewardClaim = true;
				yield return StartCoroutine(this.SkippableWait(this.phasePauseDuration * 0.5f));
			}
			else
			{
				yield return StartCoroutine(this.SkippableWait(this.phasePauseDuration * 0.5f));
			}

			
			yield return this.StartCoroutine(this.AnimateMail(this.result.DailyQuest.Rewards.RewardMailContent));
		}

		this.allTouchCapture.enabled = false;

		// Done
		Game.Shared.FinishPostGame();

		// The quest-skip button appears only after the presentation, so it cannot be pressed
		// mid-animation.
		mainlineSkipButton.gameObject.SetActive(true);

		// Hands the counters back to live values after the snapped and animated display.
		MenuController.Shared.AccountExperienceCounter.MakeLive();
		MenuController.Shared.CoinCounter.MakeLive();
		MenuController.Shared.GemCounter.MakeLive();

		menu.SharedElements = this.initialSharedElements;
		menu.PlayPanel = true;
		MenuController.Shared.UpdateSharedElements();

		// Only in Standard navigation: the rate dialog takes priority, and otherwise the special
		// offer is shown from the second presentation in a session. The save is disposed when the
		// using block ends.
		if(Tutorial.State.NavigationMode == Tutorial.NavigationModes.Standard)
		{
			using(Persistence.ISave save = Persistence.BeginSave())
			{
				if(Player.Shared.CheckForShowingRateDialog(save))
				{
					MenuController.Shared.Show(RateDialog.Shared);
				}
				else if(this.playsThisSession >= 2)
				{
					MenuController.Shared.ShowSpecialOffer(SpecialOfferDialog.ShowOrigin.PostGameMenu);
				}
			}
		}
	}

	/// <summary>
	/// Waits 1.5 s of real time, then animates the bar by the experience gained up to the After
	/// level, asking Player for each level's threshold. Next it plays a storm for each level-up
	/// reward and, 0.1 s later, adds the reward to the coin or gem counter. Other currencies only
	/// get the storm.
	/// </summary>
	IEnumerator AnimateAccountExperienceGain()
	{
		// Wait a bit for dramatic timing...
		yield return new WaitForRealSeconds(1.5f);


		AccountExperienceCounter counter = MenuController.Shared.AccountExperienceCounter;
		ExperienceBar bar = counter.ExperienceBar;

		yield return StartCoroutine(bar.AnimateTo(this.result.AccountExperienceGained.Experience, this.result.After.AccountLevelIndex, this.result.After.AccountExperience, delegate (int x)
		{
			return Player.Shared.GetExperienceToLevelUpAccount(x);
		}));

		foreach(EconomyAmount reward in this.result.AccountExperienceGained.LevelUpRewards)
		{
			economyStormPrefab.CreateAndPlay(reward, bar.LevelNumberPivot, duration: ParticleStorm.StandardDuration);

			yield return new WaitForRealSeconds(0.1f);

			CoinCounter coinCounter = MenuController.Shared.CoinCounter;
			GemCounter gemCounter = MenuController.Shared.GemCounter;

			switch(reward.Currency)
			{
			case Currencies.Coins:
				coinCounter.AnimateTo(coinCounter.Value + reward.Count, 0.5f);
				break;
			case Currencies.Gems:
				gemCounter.AnimateTo(gemCounter.Value + reward.Count, 0.5f);
				break;
			}
		}

		// The closing 0.9 s pause happens only when at least one level-up reward played.
		if(this.result.AccountExperienceGained.LevelUpRewards.Length > 0)
		{
			// Pause after last reward storm...
			yield return new WaitForRealSeconds(0.9f);
		}
	}

	/// <summary>
	/// Starts the coin counter animation, waits until it begins or a skip, emits particles, waits
	/// coinParticleDurationMax, then waits for the counter to end unless skipping.
	/// </summary>
	IEnumerator AnimateCoinsByScoreGain()
	{
		Analytics.ReportFTUIssueDetail(Analytics.FTU_ISSUE_STEP_04);


		CoinCounter coinCounter = MenuController.Shared.CoinCounter;

		bool coinCounterAnimationBegan = false;
		bool coinCounterAnimationEnded = false;

		coinCounter
		.AnimateTo(coinCounter.Value + result.CoinsGainedByScore, coinParticleDurationMax)
		.DidBegin(() => coinCounterAnimationBegan = true)
		.DidEnd(() => coinCounterAnimationEnded = true);


		while(coinCounterAnimationBegan == false && skipReady == false)
		{
			yield return null;
		}

		// Simulate the coins
		int coinsEarned = this.result.CoinsGainedByScore;

		int maxEmissionCount = 50;

		// Particles per frame are coins / 50, capped at 4, and 1 when coins are 50 or fewer. For
		// example, 120 coins emit 2 per frame for 50 frames, 30 coins emit 1 per frame for 30
		// frames, and 500 coins emit 4 per frame.
		int emitNum = Math.Min((coinsEarned > maxEmissionCount) ? (coinsEarned / maxEmissionCount) : (1), 4);

		// At most 50 frames of emission, and none when no coins were earned.
		for(int i = 0; i < coinsEarned && i < maxEmissionCount; ++i)
		{
			this.coinParticles.Emit(emitNum);
			yield return null;
		}

		SoundPlayer.Play(this.coinSound);

		yield return StartCoroutine(SkippableWait(this.coinParticleDurationMax));


		// Wait for counter to finish if we're not skipping

		while(coinCounterAnimationEnded == false && skipReady == false)
		{
			yield return null;
		}


		Analytics.ReportFTUIssueDetail(Analytics.FTU_ISSUE_STEP_05);
	}

	void ResetSkip()
	{
		this.skipReady = false;
	}

	/// <summary>
	/// Counts unscaled time, so it is unaffected by Time.timeScale; a zero or negative duration
	/// ends immediately.
	/// </summary>
	IEnumerator SkippableWait(float unscaledTime)
	{
		for(float timer = 0.0f; timer < unscaledTime; )
		{
			if(this.skipReady)
				yield break;

			yield return null;
			timer += Time.unscaledDeltaTime;
		}
	}

	IEnumerator SkippableAnimation(Animator animator, int layerIndex, int stateId)
	{
		AnimatorUtils.PlayAnimation(animator, layerIndex, stateId, 0.0f);

		while(AnimatorUtils.IsDone(animator, layerIndex, stateId) == false)
		{
			if(this.skipReady)
			{
				// Advances the animator by 1000 seconds in one step so it lands on the end of the
				// state when skipping.
				animator.Update(1000.0f);
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Touch capture is turned off so the mail dialog receives input. The first callback starts the
	/// reward animation and the second marks the mail done; the method then waits for the mail and
	/// any reward animation before turning capture back on.
	/// </summary>
	IEnumerator AnimateMail(MailContent content)
	{
		Analytics.ReportFTUIssueDetail(Analytics.FTU_ISSUE_STEP_06);

		this.allTouchCapture.enabled = false;

		bool isMailDone = false;

		YieldInstruction rewardAnimation = null;

		MailDialog.Shared.Show(content, () =>
			{
				rewardAnimation = this.StartCoroutine(this.AnimateReward(content.Reward));
			},
			() =>
			{	
				isMailDone = true;
			});

		while(isMailDone == false)
		{
			yield return null;
		}

		if(rewardAnimation != null)
		{
			yield return rewardAnimation;
		}

		this.allTouchCapture.enabled = true;

		Analytics.ReportFTUIssueDetail(Analytics.FTU_ISSUE_STEP_07);
	}

	IEnumerator AnimateReward(EconomyAmount economyAmount, Action callback = null)
	{
		// Starts true so currencies other than coins and gems finish at once; callback then runs
		// immediately.
		bool isDone = true;
		
		CoinCounter coinCounter = MenuController.Shared.CoinCounter;
		GemCounter gemCounter = MenuController.Shared.GemCounter;

		switch(economyAmount.Currency)
		{
		case Currencies.Coins:
			isDone = false;

			coinCounter
			.AnimateTo(coinCounter.Value + economyAmount.Count, this.rewardAnimationDuration)
			.DidEnd(() => isDone = true);

			break;

		case Currencies.Gems:
			isDone = false;

			gemCounter
			.AnimateTo(gemCounter.Value + economyAmount.Count, this.rewardAnimationDuration)
			.DidEnd(() => isDone = true);

			break;
		}


		while(isDone == false)
		{
			yield return null;
		}

		if(callback != null)
		{
			callback();
		}
	}

	private void OnMainlineQuestChanged(Quest quest)
	{
		// Events are ignored while the menu is inactive; the presentation sets quest views itself.
		if(this.isActiveAndEnabled == false)
			return;

		this.mainlineQuestStatus.Change(quest, null, true);
	}

	private void OnDailyQuestChanged(Quest quest)
	{
		if(this.isActiveAndEnabled == false)
			return;

		this.dailyQuestStatus.Change(quest, null, false);
	}

	private void OnDailyTimerTicked(int timeLeftInDay)
	{
		if(this.isActiveAndEnabled == false)
			return;

		// Zero or negative time left shows the literal text "Finished" instead of a timer.
		if(timeLeftInDay <= 0)
		{
			this.dailyQuestTimer.text = "Finished";
		}
		else
		{
			this.dailyQuestTimer.text = Formatting.FormatLongTimer(timeLeftInDay, Formatting.LongElementCount);
		}
	}

	public void BeginPresentation(PlayResult result)
	{
		// Must be assigned before the routine starts, because the routine reads it from its first
		// step.
		this.result = result;

		this.StartCoroutine(BeginPresentationRoutine());
	}

	/// <summary>
	/// Hides MonoBehaviour.StartCoroutine for every call in this class, so all these coroutines run
	/// on MenuController and follow its lifetime, not this menu's.
	/// </summary>
	private new YieldInstruction StartCoroutine(IEnumerator coroutine)
	{
		return MenuController.Shared.StartCoroutine(coroutine);
	}

	public void OnDismissClicked()
	{
		Game.Shared.ReturnHome();
	}

	public void OnPlayClicked()
	{
		// With lives, plays the spend animation in the pendingAnimation slot and replays only if
		// it was not cancelled. Without lives, it replays only if the dialog succeeded and a life
		// is now available.
		if(Player.Shared.Lives > 0)
		{
			CancelablePromise.UseSlot<CancelablePromise, CancelablePromise>(ref this.pendingAnimation, MenuController.Shared.LifeCounter.PlaySpendAnimation())
			.DidEnd((wasCancelled) =>
				{
					if(wasCancelled == false)
					{
						Game.Shared.PlayAgain();
					}
				});
		}
		else
		{
			NoLivesDialog.Shared.Show().DidResolve((success) =>
				{
					if(success && Player.Shared.Lives > 0)
					{
						Game.Shared.PlayAgain();
					}
				});
		}
	}

	/// <summary>
	/// Returns true when the click is handled here. In JarUnlockOnly mode, the play button is not
	/// handled and falls through to the footer checks.
	/// </summary>
	bool BasicButton.IClickHandler.OnClicked(BasicButton source)
	{
		if(CancelablePromise.IsRunning(this.pendingAnimation))
		{
			return true;
		}
		else if(source == this.playButton && Tutorial.State.NavigationMode != Tutorial.NavigationModes.JarUnlockOnly)
		{
			this.OnPlayClicked();
			return true;
		}
		else if(source == this.mainlineSkipButton)
		{
			if(Tutorial.State.NavigationMode == Tutorial.NavigationModes.Standard)
			{
				// On success, the economy and a gem storm from the gem counter to the button are
				// animated; on failure, the gem buy page opens. Outside Standard mode, the click
				// is consumed with no effect.
				Market.EconomyBuyResult skipResult = Market.Shared.AttemptSkipMainlineQuest();
				if(skipResult.WasSuccessful)
				{
					// Play stuff
					MenuController.Shared.AnimateEconomyUpdate();

					this.gemStormPrefab.CreateAndPlay(
						MenuController.Shared.GemCounter.CenterPivot,
						source.transform,
						ParticleStorm.StandardDuration,
						Market.Shared.SkipMainlineQuestGemCost);
				}
				else
				{
					BuyDialog.Shared.Show(BuyDialog.Pages.Gems);
				}
			}

			return true;
		}

		// BuyJars works in JarUnlockOnly and Standard modes, Collection only in Standard. Both
		// return home before showing their dialog and consume the click even when the mode
		// disallows it.
		FooterButton bottomButton = source.GetComponent<FooterButton>();
		if(bottomButton != null)
		{
			if(bottomButton.Current == FooterButton.Names.BuyJars)
			{
				if(Tutorial.State.NavigationMode == Tutorial.NavigationModes.JarUnlockOnly || Tutorial.State.NavigationMode == Tutorial.NavigationModes.Standard)
				{
					Game.Shared.ReturnHome();

					Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);

					BuyDialog.Shared.Show(BuyDialog.Pages.Jars);
				}

				return true;
			}
			else if(bottomButton.Current == FooterButton.Names.Collection)
			{
				if(Tutorial.State.NavigationMode == Tutorial.NavigationModes.Standard)
				{
					Game.Shared.ReturnHome();
					CollectionDialog.Shared.Show(beginShowCase:true);
				}

				return true;
			}
		}

		// Unhandled clicks return false.
		return false;
	}

	void IMenuListener.OnBegan()
	{
		MenuController.Shared.LifeCounter.ResetAnimation();
	}

	void IMenuListener.OnEnded()
	{
	}

	void IMenuListener.OnSuspended()
	{
	}

	void IMenuListener.OnResumed()
	{
		// Back and resume actions apply only once the game is in PostPostGame, after
		// FinishPostGame; resuming reloads both quest views from the player's live status.
		if(Game.Shared.State == Game.States.PostPostGame)
		{
			this.mainlineQuestStatus.Change(
				Player.Shared.MainlineQuest,
				Player.Shared.MainlineQuest.Status,
				true);

			this.dailyQuestStatus.Change(
				Player.Shared.DailyQuest,
				Player.Shared.DailyQuest.Status,
				true);
		}
	}

	void IMenuListener.OnBackClicked()
	{
		if(Game.Shared.State == Game.States.PostPostGame)
		{
			Game.Shared.ReturnHome();
		}
	}
	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{

	}

	#endregion Methods 
}
