/*
 * Holds the player's persistent progress as one scene object: currency balances, lives with timed
 * regrowth, account and character experience, best scores, daily and mainline quests, bonus team
 * slots, mail, rating prompts and A/B grouping. Awake reads every section from Persistence inside
 * one save batch. Most mutators take an open Persistence.ISave so callers can group several
 * writes, while ConsumeMail, RecieveMail and RecordRated open their own batch. A coroutine started
 * in Start advances life regrowth and the daily rollovers. ConsumePlay is the main write path
 * after a game: it turns a play record into score, experience, coins, quest progress and
 * before/after snapshots, raising change events along the way.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

public class Player : Singleton<Player>
{
	public delegate void LeveledUpDelegate(int levelIndex);
	public event LeveledUpDelegate LeveledUp;
	public delegate void ExperienceChangedDelegate(int accountExperience);
	public event ExperienceChangedDelegate ExperienceChanged;
	public delegate void LivesChangedDelegate(int lives, EconomyEvents source);
	public event LivesChangedDelegate LivesChanged;
	/// <summary>
	/// Carries null while lives are at or above capacity, since CalculateGrowthSecondsRemaining has
	/// no countdown then.
	/// </summary>
	public delegate void GrowthTimerTickedDelegate(int? secondsRemaining);
	public event GrowthTimerTickedDelegate GrowthTimerTicked;
	public delegate void DailyQuestChangedDelegate(Quest quest);
	public event DailyQuestChangedDelegate DailyQuestChanged;
	/// <summary>
	/// Raised on every daily rollover check with the seconds left until local midnight, whether or
	/// not the quest was replaced.
	/// </summary>
	public delegate void DailyTimerTickedDelegate(int timeLeftInDay);
	public event DailyTimerTickedDelegate DailyTimerTicked;
	public delegate void MainlineQuestChangedDelegate(Quest quest);
	public event MainlineQuestChangedDelegate MainlineQuestChanged;
	public delegate void BonusSlotsUnlockedDelegate();
	public event BonusSlotsUnlockedDelegate BonusSlotUnlocked;
	public delegate void ReceivedMailDelegate();
	/// <summary>
	/// Static, unlike the other events, so subscribers attach to the type rather than to the
	/// singleton instance.
	/// </summary>
	public static event ReceivedMailDelegate ReceivedMail;
	public delegate void ConsumedMailDelegate(Mail mail);
	public static event ConsumedMailDelegate ConsumedMail;

	/// <summary>
	/// Tags where a balance change came from; it is written to the log and passed to LivesChanged,
	/// and AdWatch also sets the ad-watched flag in GainLives.
	/// </summary>
	public enum EconomyEvents
	{
		Buy = 0,
		InternalGift = 1,
		Play = 2,
		Spend = 3,
		Scan = 4,
		NaturalGrowth = 5,
		Debugging = 6,
		Init = 7,
		DuplicateConsumed = 8,
		QuestReward = 9,
		Mail = 10,
		LevelUp = 11,
		AdWatch = 12,
		TutorialAdjustment = 13,
	}
	
	[SerializeField]
	Shopdex shopdex;

	[SerializeField]
    QuestPool questPool;
	/// <summary>
	/// Frames per full cycle of PeriodicallyUpdate; each of its two jobs waits half this many
	/// frames, but at least one.
	/// </summary>
	[SerializeField]
    int periodicUpdateRate = 10;

	public const string KeyPrefix = "";
	const string PlaysKey = "Plays";
	int plays;
	public int Plays
	{
		get { return plays; }
	}
	
	const string CoinsHistoryKey = "CoinsHistory";
	/// <summary>
	/// Coins earned by the most recent plays, oldest first, capped at coinsHistoryDuration entries;
	/// GetDailyQuestReward averages it and ConsumePlay appends to it and persists it.
	/// </summary>
	List<int> coinsHistory;
	[SerializeField]
	int coinsHistoryDuration = 5;

	protected void Awake()
	{
		Register();
		
		// Shopdex
		
		Shopdex.Register(shopdex);

		plays = Persistence.GetInt(PlaysKey, 0);
		Debug.LogFormat("___ Loaded Plays: {0}", plays);
		
		coinsHistory = new List<int>();
		// An empty stored string splits into one empty element that fails TryParse, so a first run
		// ends with an empty list; any element that is not an integer is dropped the same way.
		string coinsString = Persistence.GetString(CoinsHistoryKey, string.Empty);
		foreach (string coinsElement in coinsString.Split(',' ))
		{
			int coinsInt;
			if (int.TryParse(coinsElement, out coinsInt))
			{
				coinsHistory.Add(coinsInt);
			}
		}
		
		// Keeps only the newest entries when more are stored than the configured duration; six
		// stored values with a duration of 5 lose the first one.
		while(coinsHistory.Count > coinsHistoryDuration)
		{
			coinsHistory.RemoveAt(0);
		}

		// The order matters. Slots read the account level in memory, which is still 0 at that
		// point. Account level may deliver mail and level-up rewards, so mail and the balances
		// must load first. Quests use firstRunDay from AwakeAB, and a mainline rollover reads the
		// character records. Lives may fire events that depend on the earlier state.
		using (Persistence.ISave save = Persistence.BeginSave())
		{
			AwakeAB(save);
			AwakeSlots(save);
			AwakeMail(save);
			AwakeCoins();
			AwakeGems();
			AwakeLives(save);
			AwakeAccountLevel(save);
			AwakeBestScores(save);
			AwakeCharacters(save);
			AwakeQuests(save);
			AwakePreferences(save);
			AwakeRate();
		}
	}

	/// <summary>
	/// Runs for the life of the object with one save batch held open. The card mail is sent once at
	/// the start, then the loop alternates life regrowth and the daily rollovers, flushing after
	/// each job so its writes land before the next wait.
	/// </summary>
	protected IEnumerator PeriodicallyUpdate()
	{
		using (Persistence.ISave save = Persistence.BeginSave())
		{
		    SendRenrolinCardsMail(save);

			while (true)
			{
				const int PROCESS_COUNT = 2;
				for (int process = 0; process < PROCESS_COUNT; process++)
				{
					// With the default rate of 10 each job waits 5 frames, so each job runs once
					// every 10 frames; a rate of 0 or 1 still waits one frame, so the loop always
					// yields.
					int waitCount = Mathf.Max(1, periodicUpdateRate / 2);
					for (int i = 0; i < waitCount; i++)
					{
					    yield return null;
					}

					switch (process)
					{
						case 0:
						{
							// Regrowth is measured in UTC, matching the UTC start time stored by
							// ChangeLifeNaturalGrowthStart.
							UpdateLifeNaturalGrowth(DateTime.UtcNow, save);
						} break;
						case 1:
						{
							DateTime localNow = DateTime.Now;
							
							// Without a Game instance both the daily quest rollover and its timer
							// event are skipped for this pass.
							if (Game.Shared != null)
							{
								// The daily quest can only be replaced while the game is in Ready
								// or PostPostGame; in any other state only the timer event fires.
								UpdateDailyQuestRollover(localNow, Game.Shared.State == Game.States.Ready || Game.Shared.State == Game.States.PostPostGame, save);
							}
							
							// The daily best score rolls over regardless of game state.
							UpdateDailyBestScoreRollover(localNow, save);
						} break;
					}

					save.Flush();
				}
			}
		}
	}

	protected void Start()
    {
		// Started by name, so StopCoroutine with the same string can end it.
		StartCoroutine("PeriodicallyUpdate");
    }

    #region Economy

	/// <summary>
	/// Returns false for a negative amount and true for zero without touching any balance. Lives
	/// can only be spent one at a time, so a count above 1 is refused, as is any unlisted currency.
	/// On success the new balance is written to save.
	/// </summary>
	public bool TrySpend(EconomyAmount economyAmount, Persistence.ISave save)
	{
		if (economyAmount.Count < 0)
		{
			return false;
		}
		
		if (economyAmount.Count == 0)
		{
			return true;
		}

		switch (economyAmount.Currency)
		{
			case Currencies.Coins:
			{
				return TrySpendCoins(economyAmount.Count, save);
			}
			case Currencies.Gems:
			{
				return TrySpendGems(economyAmount.Count, save);
			}
			case Currencies.Lives:
			{
				if (economyAmount.Count > 1)
				{
					return false;
				}
				
				return TrySpendLife(save);
			}
			default:
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Zero or negative amounts are ignored, so Gain can never lower a balance; an unlisted
	/// currency is silently skipped.
	/// </summary>
	public void Gain(EconomyAmount economyAmount, EconomyEvents source, Persistence.ISave save)
	{
		if (economyAmount.Count <= 0)
		{
			return;
		}

		switch (economyAmount.Currency)
		{
			case Currencies.Coins:
			{
				GainCoins(economyAmount.Count, source, save);
			} break;
			case Currencies.Gems:
			{
				GainGems(economyAmount.Count, source, save);
			} break;
			case Currencies.Lives:
			{
				GainLives(economyAmount.Count, source, save);
			} break;
			default:
			{
			} break;
		}
	}

	#endregion
	
	#region AB

	/// <summary>
	/// Minor group in the range 0 to MinorABGroupCount - 1, drawn once and then persisted.
	/// </summary>
	int abGroup;
	public int MinorABGroup
	{
		get { return abGroup; }
	}
	/// <summary>
	/// Integer division pairs the minor groups: 0 and 1 give major group 0, while 2 and 3 give
	/// major group 1.
	/// </summary>
	public int MajorABGroup
	{
		get { return MinorABGroup / MajorABGroupCount; }
	}

	public const string ABGroupKey = "ABGroup";
	public const int MinorABGroupCount = 4;
	public const int MajorABGroupCount = 2;
	
	int firstRunDay;
	public int FirstRunDay
	{
		get { return firstRunDay; }
	}
	
	public const string FirstRunDayKey = "FirstRunDay";

	/// <summary>
	/// These three constants define day 0 of GetAnalyticsDay, taken as local midnight.
	/// </summary>
	public const int ReleaseYear = 2016;
	public const int ReleaseMonth = 10;
	public const int ReleaseDay = 1;
	
	/// <summary>
	/// Counts whole days since that release midnight; the cast truncates toward zero, so 36 hours
	/// after it gives 1, and any moment within the first 24 hours gives 0.
	/// </summary>
	public static int GetAnalyticsDay(DateTime now)
	{
		DateTime releaseDay = new DateTime(ReleaseYear, ReleaseMonth, ReleaseDay, 0, 0, 0, DateTimeKind.Local);
		TimeSpan dayOffset = now - releaseDay;
		return (int)dayOffset.TotalDays;
	}
	
	protected void AwakeAB(Persistence.ISave save)
	{
		// A missing value (the default -1) or an out-of-range stored group is replaced by a new
		// random draw; Random.Range with int arguments excludes the upper bound, so the result is
		// 0 to 3.
		abGroup = Persistence.GetInt(ABGroupKey, -1);
		if (abGroup < 0 || abGroup >= MinorABGroupCount)
		{
			abGroup = UnityEngine.Random.Range(0, MinorABGroupCount);
			save.SetInt(ABGroupKey, abGroup);
			Debug.LogFormat(this, "Became part of group {0}", abGroup);
		}
		
		// int.MinValue marks a missing value because a real analytics day can be 0 or negative.
		firstRunDay = Persistence.GetInt(FirstRunDayKey, int.MinValue);
		if (firstRunDay == int.MinValue)
		{
			firstRunDay = GetAnalyticsDay(DateTime.Now);
			save.SetInt(FirstRunDayKey, firstRunDay);
			Debug.LogFormat(this, "No first run day set, starting at {0}", firstRunDay);
		}
	}

	#endregion

	#region Account Level

	int accountLevelIndex;
	public int AccountLevelIndex
	{
		get { return accountLevelIndex; }
	}
	
	int accountExperience;
	public int AccountExperience
	{
		get { return accountExperience; }
	}
	
	[SerializeField]
	int[] experienceToLevelUpAccount;
	/// <summary>
	/// An index past the table reuses its last entry and a negative one its first; with five
	/// entries, level index 9 costs the same as index 4. The table needs at least one entry.
	/// </summary>
	public int GetExperienceToLevelUpAccount(int? accountLevelIndex = null)
	{
		int clampedLevelIndex = Mathf.Clamp(accountLevelIndex ?? this.accountLevelIndex, 0, experienceToLevelUpAccount.Length - 1);
		return experienceToLevelUpAccount[clampedLevelIndex];
	}

	[SerializeField]
	EconomyAmount levelUpReward;

	/// <summary>
	/// Pairs a mail template with the account level index that earns it. The granted flag is stored
	/// under a key built from levelUpMailId, so ids must differ across the array.
	/// </summary>
	[Serializable]
	public class LevelUpMail
	{
        public override string ToString ()
        {
            return levelUpMailId;
        }

		public Mail Mail
		{
			get { return mail; }
		}

		public int LevelIndex
		{
			get { return levelIndex; }
		}

		public bool IsGranted
		{
			get { return isGranted; }
		}

		/// <summary>
		/// Called from AwakeAccountLevel before any grant check, so mails already delivered are not
		/// sent again.
		/// </summary>
		public void Load()
		{
    		isGranted = Persistence.GetBool(string.Format(LevelUpMailGrantedKeyFormat, levelUpMailId), false);
		}

		public void MarkGranted(Persistence.ISave save)
		{
			isGranted = true;
    		save.SetBool(string.Format(LevelUpMailGrantedKeyFormat, levelUpMailId), isGranted);
		}

		[SerializeField]
		string levelUpMailId;

		[SerializeField]
    	Mail mail;

		[SerializeField]
		int levelIndex;

		bool isGranted;
	}
	[SerializeField]
	LevelUpMail[] levelUpMails;
    
	public const string AccountLevelIndexKey = "AccountLevelIndex";
	public const string AccountExperienceKey = "AccountExperience";
	public const string LevelUpMailGrantedKeyFormat = "LevelUpMail.{0}.Granted";
	
	/// <summary>
	/// Negative stored values are raised to 0. The granted flags load before the zero-experience
	/// gain below, which relies on them.
	/// </summary>
	private void AwakeAccountLevel(Persistence.ISave save)
	{
        accountLevelIndex = Mathf.Max(Persistence.GetInt(AccountLevelIndexKey, 0), 0);
        accountExperience = Mathf.Max(Persistence.GetInt(AccountExperienceKey, 0), 0);
        
        for (int i = 0, ilen = levelUpMails.Length; i < ilen; ++i)
        {
        	LevelUpMail levelUpMail = levelUpMails[i];
        	levelUpMail.Load();
        }

        // Gaining 0 experience still runs the delivery pass, so a level-up mail whose level was
        // reached but not yet granted is delivered at startup. LeveledUp and ExperienceChanged
        // also fire with the loaded values.
        GainAccountExperience(0, save);
	}

	/// <summary>
	/// ExperienceUtils.GainExperience updates accountExperience and accountLevelIndex by reference
	/// with no level cap, reading each level's cost through GetExperienceToLevelUpAccount. Both
	/// values are written only when the result reports a change. The method then delivers due
	/// mails, grants levelUpReward once per level gained, reports each new level to Analytics,
	/// raises both events unconditionally and checks the level-based slot.
	/// </summary>
	public AccountExperienceGainResult GainAccountExperience(int amount, Persistence.ISave save)
	{
		ExperienceGainResult result = ExperienceUtils.GainExperience(amount, ref accountExperience, ref accountLevelIndex, int.MaxValue, x => GetExperienceToLevelUpAccount(x));

		if (result.DidChange)
		{
	        save.SetInt(AccountExperienceKey, accountExperience);
	        save.SetInt(AccountLevelIndexKey, accountLevelIndex);
		}
		
        for (int i = 0, ilen = levelUpMails.Length; i < ilen; ++i)
        {
        	LevelUpMail levelUpMail = levelUpMails[i];
        	
        	// Every ungranted mail at or below the current level index is delivered in array
        	// order, so a multi-level jump can deliver several in one call.
        	if (levelUpMail.IsGranted)
        	{
        		continue;
        	}
        	
        	if (levelUpMail.LevelIndex > accountLevelIndex)
        	{
        		continue;
        	}

			Debug.LogFormat(this, "Delivering level up mail {0}", levelUpMail);
			
			// The grant is recorded in the caller's save before RecieveMail, which stores the mail
			// in its own batch.
			levelUpMail.MarkGranted(save);
			RecieveMail(levelUpMail.Mail.Create());
        }
        
        List<EconomyAmount> levelUpRewards = new List<EconomyAmount>();
        
        // The same levelUpReward is gained and listed once per level, so gaining 3 levels yields
        // three identical entries.
        for (int i = 0; i < result.LevelsGained; i++)
        {
        	Gain(levelUpReward, EconomyEvents.LevelUp, save);
        	levelUpRewards.Add(levelUpReward);
        }
        
        for (int i = 0; i < result.LevelsGained; i++)
        {
        	// Reports the 1-based number of each new level: ending at index 5 after gaining 2
        	// levels reports 5, then 6.
        	Analytics.ReportAccountLeveledUp(accountLevelIndex + 1 - result.LevelsGained + i + 1);
        }

        if (LeveledUp != null)
        {
        	LeveledUp(accountLevelIndex);
        }
        
        if (ExperienceChanged != null)
        {
        	ExperienceChanged(accountExperience);
        }
        
        bool unlockedLevelBasedSlot = CheckLevelBasedSlotUnlock(save);

		AccountExperienceGainResult accountExperienceGainResult = new AccountExperienceGainResult();
		accountExperienceGainResult.Experience = result;
		accountExperienceGainResult.LevelUpRewards = levelUpRewards.ToArray();
		accountExperienceGainResult.UnlockedLevelBasedSlot = unlockedLevelBasedSlot;
		return accountExperienceGainResult;
	}
    #endregion

	#region Coins

	int coins;
	public int Coins
	{
		get { return coins; }
	}

	public const string CoinsKey = "Coins";
	
	void AwakeCoins()
	{
        // A negative stored balance is read as 0.
        coins = Mathf.Max(Persistence.GetInt(CoinsKey, 0), 0);
	}
	
	/// <summary>
	/// Adds with no ceiling or sign check; Gain filters out non-positive counts before calling it.
	/// </summary>
	public void GainCoins(int count, EconomyEvents source, Persistence.ISave save)
	{
		coins += count;
        save.SetInt(CoinsKey, coins);
		Debug.LogFormat(this, "Gained {0} coins by {1}, now at {2}", count, source, coins);
	}

	/// <summary>
	/// Refuses when the balance is short and leaves it unchanged; negative counts are rejected by
	/// TrySpend, not here.
	/// </summary>
	public bool TrySpendCoins(int count, Persistence.ISave save)
	{
		if (coins < count)
		{
			return false;
		}

		coins -= count;
        save.SetInt(CoinsKey, coins);
		Debug.LogFormat(this, "Spent {0} coins, now at {1}", count, coins);

		return true;
	}
	
	#endregion
	
	#region Gems

	int gems;
	public int Gems
	{
		get { return gems; }
	}

	public const string GemsKey = "Gems";
	
	void AwakeGems()
	{
        // A negative stored balance is read as 0.
        gems = Mathf.Max(Persistence.GetInt(GemsKey, 0), 0);
	}
	
	public void GainGems(int count, EconomyEvents source, Persistence.ISave save)
	{
		gems += count;
        save.SetInt(GemsKey, gems);
		Debug.LogFormat(this, "Gained {0} gems by {1}, now at {2}", count, source, gems);
	}

	/// <summary>
	/// Refuses when the balance is short and leaves it unchanged; negative counts are rejected by
	/// TrySpend, not here.
	/// </summary>
	public bool TrySpendGems(int count, Persistence.ISave save)
	{
		if (gems < count)
		{
			return false;
		}

		gems -= count;
        save.SetInt(GemsKey, gems);
		Debug.LogFormat(this, "Spent {0} gems, now at {1}", count, gems);

		return true;
	}
	
	#endregion

	#region Life

	public const string LivesKey = "Lives";
	
	[SerializeField]
	int startingLives = 3;

	int lives;
	public int Lives
	{
		get { return lives; }
	}

	[SerializeField]
	int lifeNaturalCapacity = 5;

	[SerializeField]
	int lifeNaturalGrowPeriod = 60 * 30; // 30 minutes

	public const string LifeNaturalGrowthStartKey = "LifeNaturalGrowthStart";
	/// <summary>
	/// UTC time at which the current regrowth interval began; the next life is due one
	/// lifeNaturalGrowPeriod after it.
	/// </summary>
	DateTime lifeNaturalGrowthStart;

	public const string HasEverRunOutOfLivesKey = "HasEverRunOutOfLives";

	bool hasEverRunOutOfLives;
	public bool HasEverRunOutOfLives
	{
		get { return hasEverRunOutOfLives; }
	}

	/// <summary>
	/// Set when lives are gained from an ad and cleared once lives reach capacity; it is not
	/// persisted, so it starts false on each run.
	/// </summary>
	bool hasWatchedAdSinceLastLifeGained;
	public bool HasWatchedAdSinceLastLifeGained
	{
		get { return hasWatchedAdSinceLastLifeGained; }
	}

	/// <summary>
	/// With no stored start time, a timer starts now if lives are below capacity. With a stored
	/// one, regrowth is fast-forwarded over the time away, or the timer is cleared if lives are
	/// already at capacity. Each path refreshes the notifications, either directly or through the
	/// growth helpers.
	/// </summary>
	void AwakeLives(Persistence.ISave save)
	{
        // startingLives applies only when no value is stored.
        lives = Mathf.Max(Persistence.GetInt(LivesKey, startingLives), 0);
        hasEverRunOutOfLives = Persistence.GetBool(HasEverRunOutOfLivesKey, false);
		
		DateTime utcNow = DateTime.UtcNow;
		DateTime? previousLifeNaturalGrowthStart = Persistence.GetDate(LifeNaturalGrowthStartKey, DateTimeKind.Utc);
		if (!previousLifeNaturalGrowthStart.HasValue)
		{
			if (lives < lifeNaturalCapacity)
			{
				ChangeLifeNaturalGrowthStart(utcNow, save);
			}
			else
			{
				UpdateLifeGrowthNotifications();
			}
		}
		else
		{
			lifeNaturalGrowthStart = previousLifeNaturalGrowthStart.Value;
			if(lives >= lifeNaturalCapacity)
			{
				Debug.LogFormat(this, "Skipping life fast-forward, since we are at capacity");
				ClearLifeNaturalGrowth(save);
			}
			else
			{
				Debug.LogFormat(this, "Fast-forwarding life natural growth");
				int livesGainedInFastForward = UpdateLifeNaturalGrowth(utcNow, save);
				Debug.LogFormat(this, "Fast-forward of life natural growth yielded {0} lives", livesGainedInFastForward);
				
				if (livesGainedInFastForward == 0)
				{
					UpdateLifeGrowthNotifications();
				}
			}
		}
	}

	/// <summary>
	/// Lives can exceed capacity here. The ad flag is reset once the total reaches capacity and
	/// then set if the source is AdWatch, so an ad that fills the lives still leaves it true.
	/// Growth is cleared only when this gain crosses into capacity; otherwise the running timer is
	/// kept and the notifications are refreshed.
	/// </summary>
	public void GainLives(int livesGained, EconomyEvents source, Persistence.ISave save)
	{
		bool wasAtCapacity = lives >= lifeNaturalCapacity;
		
		lives += livesGained;
        save.SetInt(LivesKey, lives);
        
        if (lives >= lifeNaturalCapacity)
        {
        	hasWatchedAdSinceLastLifeGained = false;
        }
		Debug.LogFormat(this, "Gained {0} lives by buying, now at {2}", livesGained, source, lives);
		
		bool isAtCapacity = lives >= lifeNaturalCapacity;
		if (source == EconomyEvents.AdWatch)
		{
			hasWatchedAdSinceLastLifeGained = true;
		}
		
		if (isAtCapacity && !wasAtCapacity)
		{
			Debug.LogFormat(this, "Clearing natural life growth, since we are at capacity");
			ClearLifeNaturalGrowth(save);
		}
		else
		{
			UpdateLifeGrowthNotifications();
		}	
		
		if (LivesChanged != null)
		{
			LivesChanged(lives, source);
		}
	}

	public bool CanSpendLife()
	{
		return lives >= 1;
	}

	/// <summary>
	/// Dropping from capacity to below it starts a fresh timer now. Spending while already below
	/// capacity keeps the current timer, so partial progress toward the next life is kept. The
	/// first time lives reach 0 is recorded permanently.
	/// </summary>
	public bool TrySpendLife(Persistence.ISave save)
	{
		if (lives < 1)
		{
			return false;
		}
		
		bool wasAtCapacity = lives >= lifeNaturalCapacity;
		
		lives--;
        save.SetInt(LivesKey, lives);
		Debug.LogFormat(this, "Spent {0} lives, now at {1}", 1, lives);
		
		if (lives <= 0 && !hasEverRunOutOfLives)
		{
			Debug.LogFormat(this, "Ran out of lives for the first time");
			
			hasEverRunOutOfLives = true;
			save.SetBool(HasEverRunOutOfLivesKey, true);
		}
		
		bool isAtCapacity = lives >= lifeNaturalCapacity;
		
		if (wasAtCapacity && !isAtCapacity)
		{
			Debug.LogFormat(this, "Starting life growth, since we are below capacity");
			ChangeLifeNaturalGrowthStart(DateTime.UtcNow, save);
		}
		else
		{
			UpdateLifeGrowthNotifications();
		}

		if (LivesChanged != null)
		{
			LivesChanged(lives, EconomyEvents.Spend);
		}
		
		return true;
	}

	/// <summary>
	/// Grants one life per whole period elapsed since lifeNaturalGrowthStart, capped at the room
	/// left below capacity, and moves the start forward by exactly the periods used so leftover
	/// time carries over. With a period of 1800 s, capacity 5, 2 lives, start 10:00 and now 11:10,
	/// the 4200 s elapsed give 2 lives, and the start becomes 11:00 with 10 minutes already
	/// counted. It always raises GrowthTimerTicked.
	/// </summary>
	public int UpdateLifeNaturalGrowth(DateTime now, Persistence.ISave save)
	{	
		int livesGained = 0;
		if (lives < lifeNaturalCapacity)
		{
			// A current time earlier than the start means the clock moved backward, so the timer
			// restarts from now and nothing is granted on this call.
			if (now < lifeNaturalGrowthStart)
			{
				Debug.LogFormat(this, "Temporal issue with life natural growth, restarting");
				ChangeLifeNaturalGrowthStart(now, save);
			}
			else
			{
				TimeSpan lifeNaturalGrowTimeSpan = TimeSpan.FromSeconds(lifeNaturalGrowPeriod);
				if (now >= lifeNaturalGrowthStart + lifeNaturalGrowTimeSpan)
				{
					// The int cast truncates, so 4200 / 1800 = 2.33 counts as 2 lives.
					livesGained = Mathf.Clamp((int) (((now - lifeNaturalGrowthStart).TotalSeconds) / lifeNaturalGrowPeriod), 0, lifeNaturalCapacity - lives);
					lives += livesGained;
					save.SetInt(LivesKey, lives);
					Debug.LogFormat(this, "Gained {0} lives by natural growth", livesGained);

					if (lives >= lifeNaturalCapacity)
		        	{
		        		hasWatchedAdSinceLastLifeGained = false;
		        	}

					// Below capacity the start advances by the granted periods only; at capacity
					// the timer is cleared instead.
					if (lives < lifeNaturalCapacity)
					{
						ChangeLifeNaturalGrowthStart(lifeNaturalGrowthStart + TimeSpan.FromSeconds(lifeNaturalGrowPeriod * livesGained), save);
					}
					else
					{
						ClearLifeNaturalGrowth(save);
					}
				}
			}
		}

		if (livesGained > 0 && LivesChanged != null)
		{
			LivesChanged(lives, EconomyEvents.NaturalGrowth);
		}

		if (GrowthTimerTicked != null)
		{
			GrowthTimerTicked(CalculateGrowthSecondsRemaining());
		}
		
		return livesGained;
	}

	/// <summary>
	/// Stores the start as UTC and refreshes the notifications; callers pass UTC times.
	/// </summary>
	public void ChangeLifeNaturalGrowthStart(DateTime start, Persistence.ISave save)
	{
		lifeNaturalGrowthStart = start;
		save.SetDate(LifeNaturalGrowthStartKey, lifeNaturalGrowthStart, DateTimeKind.Utc);
		Debug.LogFormat(this, "Life natural growth starting from {0}", start);
		
		UpdateLifeGrowthNotifications();
	}

	/// <summary>
	/// Only the stored start is replaced, with DateTime.MaxValue; the in-memory
	/// lifeNaturalGrowthStart keeps its value until TrySpendLife sets a new start.
	/// </summary>
	public void ClearLifeNaturalGrowth(Persistence.ISave save)
	{
		save.SetDate(LifeNaturalGrowthStartKey, DateTime.MaxValue.ToUniversalTime(), DateTimeKind.Utc);
		Debug.LogFormat(this, "Clearing life growth");

		UpdateLifeGrowthNotifications();
	}

	/// <summary>
	/// Null at or above capacity; otherwise the truncated seconds until the next life, measured
	/// against the current UTC time.
	/// </summary>
	public int? CalculateGrowthSecondsRemaining()
	{
		if (lives >= lifeNaturalCapacity)
		{
			return null;
		}
		
		return (int) ((lifeNaturalGrowthStart + TimeSpan.FromSeconds(lifeNaturalGrowPeriod) - DateTime.UtcNow).TotalSeconds);
	}
	
	/// <summary>
	/// Clears the lives-full notification at capacity and schedules one only when lives are 0; at 1
	/// up to capacity - 1 lives, any existing notification is left as it is. At 0 lives, with
	/// capacity 5 and a 1800 s period, the notification is set for 9000 s after the growth start,
	/// converted to local time.
	/// </summary>
	void UpdateLifeGrowthNotifications()
	{
		bool isAtCapacity = lives >= lifeNaturalCapacity;
		if (isAtCapacity)
		{
			Notifications.ClearLivesFullNotification();
		}
		else if (lives == 0)
		{
			int missingLives = lifeNaturalCapacity - lives;
			
			DateTime livesFullTime = lifeNaturalGrowthStart + TimeSpan.FromSeconds(lifeNaturalGrowPeriod * missingLives);
			Notifications.EnqueueLivesFullNotification(livesFullTime.ToLocalTime());
		}
	}
	#endregion
	
	#region Preferences

	public bool AdsEnabled
	{
		get { return adsEnabled; }
	}

	public bool IAPDisclaimerReceived
	{
		get { return iapDisclaimerReceived; }
	}
	
	public const string preferencesAdsEnabled = "PreferencesAdsEnabled";
	public const string preferencesIAPDisclaimerReceived = "IAPDisclaimerReceived";
	bool adsEnabled;
	bool iapDisclaimerReceived;

	/// <summary>
	/// Ads default to enabled and the disclaimer to not received.
	/// </summary>
	private void AwakePreferences(Persistence.ISave save)
	{
		adsEnabled = Persistence.GetBool(preferencesAdsEnabled, true);
		iapDisclaimerReceived = Persistence.GetBool(preferencesIAPDisclaimerReceived, false);
	}

	public void ToggleAds(bool enabled, Persistence.ISave save)
	{
		adsEnabled = enabled;
		save.SetBool(preferencesAdsEnabled, adsEnabled);
	}

	public void IAPDisclaimerSave(Persistence.ISave save)
	{
		iapDisclaimerReceived = true;
		save.SetBool(preferencesIAPDisclaimerReceived, true);
	}
	#endregion

	#region Best Scores

	public const string AllTimeBestScoreKey = "AllTimeBestScore";
	public const string DailyBestScoreKey = "DailyBestScore";
	public const string DailyBestScoreDayKey = "DailyBestScoreDay";
	public const string DailyQuestDayKey = "DailyQuestDay";

	/// <summary>
	/// A stored -1 means no score yet and is exposed as null.
	/// </summary>
	public int? AllTimeBestScore
	{
		get { return (allTimeBestScore >= 0) ? (int?) allTimeBestScore : null; }
	}
	public int? DailyBestScore
	{
		get { return (dailyBestScore >= 0) ? (int?) dailyBestScore : null; }
	}

	int allTimeBestScore;
	/// <summary>
	/// Local day index that the daily best belongs to, taken from DateUtils.GetDayIndex.
	/// </summary>
	int dailyBestScoreDay = -1;
	int dailyBestScore;

	/// <summary>
	/// The daily best is read back only when it was recorded on today's local day; otherwise it is
	/// reset to -1 for today.
	/// </summary>
	void AwakeBestScores(Persistence.ISave save)
	{
		allTimeBestScore = Persistence.GetInt(AllTimeBestScoreKey, -1);
		
		int currentDay = DateUtils.GetDayIndex(System.DateTime.Now);
		dailyBestScoreDay = Persistence.GetInt(DailyBestScoreDayKey, -1);
		
		if (dailyBestScoreDay == currentDay)
		{
			dailyBestScore = Persistence.GetInt(DailyBestScoreKey, -1);
			Debug.LogFormat(this, "Found daily best score {0}", dailyBestScore);
		}
		else
		{
			RolloverDailyBestScore(currentDay, save);
		}
	}

	[Serializable]
	public struct RecordScoreResult
	{
		public bool IsNewAllTimeBestScore;
		public bool IsNewDailyBestScore;
	}

	/// <summary>
	/// Each record accepts any score when none exists yet (-1) and otherwise only a strictly higher
	/// one, so a tie is not reported as new. The daily rollover runs between the two checks, so a
	/// score made just after midnight is compared against the new day's empty record.
	/// </summary>
	RecordScoreResult RecordScore(int score, Persistence.ISave save)
	{
		RecordScoreResult result = new RecordScoreResult();

		if (allTimeBestScore < 0 || score > allTimeBestScore)
		{
			allTimeBestScore = score;
			save.SetInt(AllTimeBestScoreKey, score);
			Debug.LogFormat(this, "Recorded new all time best score of {0}", score);
			
		    result.IsNewAllTimeBestScore = true;
		}
		
		UpdateDailyBestScoreRollover(System.DateTime.Now, save);

		if (dailyBestScore < 0 || score > dailyBestScore)
		{
			dailyBestScore = score;
			save.SetInt(DailyBestScoreKey, score);
			Debug.LogFormat(this, "Recorded new daily best score of {0}", score);
			
		    result.IsNewDailyBestScore = true;
		}


		return result;
	}
	
	void UpdateDailyBestScoreRollover(System.DateTime localNow, Persistence.ISave save)
	{
		int currentDay = DateUtils.GetDayIndex(localNow);
		// Holding the H key forces a rollover even on the same day.
		if (dailyBestScoreDay == currentDay && !Input.GetKey(KeyCode.H))
		{
			return;
		}
		
		RolloverDailyBestScore(currentDay, save);
	}
	
	void RolloverDailyBestScore(int day, Persistence.ISave save)
	{
		dailyBestScore = -1;
		save.SetInt(DailyBestScoreKey, -1);
		
		dailyBestScoreDay = day;
		save.SetInt(DailyBestScoreDayKey, day);
		
		Debug.LogFormat(this, "Daily best score expired, rolling over to day {0}", day);
	}

    #endregion

	#region Quests

	// Daily Quest

    public const string DailyQuestInstanceId = "Daily";

    int dailyQuestDay;
    Quest dailyQuest;

    public int DailyQuestDay
    {
        get { return dailyQuestDay; }
    }

    public Quest DailyQuest
    {
        get { return dailyQuest; }
    }

	// Mainline Quest

    public const string CampaignProgressKey = "CampaignProgress";
    public const string MainlineQuestInstanceId = "Mainline";

    int campaignProgress;
    Quest mainlineQuest;

    public Quest MainlineQuest
    {
        get { return mainlineQuest; }
    }

	/// <summary>
	/// The daily quest is re-rolled when its stored day differs from today or when it fails to
	/// load. The mainline quest is loaded for the stored campaign progress: a loaded quest whose
	/// reward is already claimed is advanced at once, and a missing one is created anew at the same
	/// progress.
	/// </summary>
	void AwakeQuests(Persistence.ISave save)
	{
		DateTime localNow = System.DateTime.Now;

		int currentDay = DateUtils.GetDayIndex(localNow);
		int daysSinceFirstRun = GetAnalyticsDay(System.DateTime.Now) - firstRunDay;

		dailyQuestDay = Persistence.GetInt(DailyQuestDayKey, -1);
		
		if (dailyQuestDay != currentDay)
		{
			dailyQuestDay = currentDay;
			RolloverDailyQuest(currentDay, save);
			Debug.LogFormat(this, "Daily quest has expired, re-rolled to '{0}'", dailyQuest);
		}
		else
		{
			dailyQuest = questPool.LoadDailyQuest(DailyQuestInstanceId, save);
			// The implicit bool test on the loaded quest decides whether it is usable; when it
			// fails, a new quest is rolled for today.
			if (dailyQuest)
			{
				Debug.LogFormat(this, "Found current daily quest '{0}'", dailyQuest);
			}
			else
			{
				RolloverDailyQuest(currentDay, save);
				Debug.LogFormat(this, "Unable to load current daily quest, created new daily quest '{0}'", dailyQuest);
			}
		}

        campaignProgress = Mathf.Max(Persistence.GetInt(CampaignProgressKey, 0), 0);
        
		mainlineQuest = questPool.LoadMainlineQuest(MainlineQuestInstanceId, campaignProgress, save);
		if (mainlineQuest)
		{
			Debug.LogFormat(this, "Found mainline quest '{0}'", mainlineQuest);
			CheckForMainlineQuestRollover(save);
		}
		else
		{
			mainlineQuest = questPool.CreateNewMainlineQuest(MainlineQuestInstanceId, campaignProgress, save);
			Debug.LogFormat(this, "Unable to load mainline quest, created new mainline quest '{0}'", mainlineQuest);
		}
	}
	
	/// <summary>
	/// Seconds until the next local midnight, truncated; at 23:59:30 it returns 30.
	/// </summary>
	public int GetTimeLeftInDay(System.DateTime localNow)
	{
		DateTime tomorrow = localNow.Date.AddDays(1);
		return (int) (tomorrow - localNow).TotalSeconds;
	}

	/// <summary>
	/// The quest is replaced only when doRollover is true and the day has changed, or the H key is
	/// held. DailyTimerTicked fires either way, so the countdown keeps updating while a rollover is
	/// held back.
	/// </summary>
	public void UpdateDailyQuestRollover(System.DateTime localNow, bool doRollover, Persistence.ISave save)
	{
		int currentDay = DateUtils.GetDayIndex(localNow);
		if(doRollover)
		{
			if (dailyQuestDay != currentDay || Input.GetKey(KeyCode.H))
			{
				RolloverDailyQuest(currentDay, save);
			}
		}

		if (DailyTimerTicked != null)
		{
			DailyTimerTicked(GetTimeLeftInDay(localNow));
		}
	}
	
	void RolloverDailyQuest(int day, Persistence.ISave save)
	{
        // Old per-quest keys are deleted directly from PlayerPrefs rather than through the save
        // batch. The prefab name stays, so the new quest can avoid repeating the old one.
        PlayerPrefs.DeleteKey("Quest.Daily.Reward.Count");
        PlayerPrefs.DeleteKey("Quest.Daily.Reward.Currency");

		// daysSinceFirstRun below depends on firstRunDay, so AwakeAB must already have run.
		dailyQuestDay = day;
        save.SetInt(DailyQuestDayKey, day);

		int daysSinceFirstRun = GetAnalyticsDay(System.DateTime.Now) - firstRunDay;

        dailyQuest = questPool.CreateNewDailyQuest(DailyQuestInstanceId, true, daysSinceFirstRun, save);
		Debug.LogFormat(this, "Daily quest has expired, re-rolled to '{0}'", dailyQuest);
		
		// The reward chosen by the pool is replaced with the one from GetDailyQuestReward before
		// listeners are told.
		EconomyAmount dailyQuestReward = GetDailyQuestReward(daysSinceFirstRun);
		Debug.LogFormat(this, "Daily quest reward overwritten to {0}", dailyQuestReward);
		dailyQuest.ChangeReward(dailyQuestReward, save);

		if (DailyQuestChanged != null)
		{
			DailyQuestChanged(dailyQuest);
		}
	}

	/// <summary>
	/// Advances only once the current quest's reward has been claimed, and returns whether it
	/// advanced.
	/// </summary>
	public bool CheckForMainlineQuestRollover(Persistence.ISave save)
	{
		if (!mainlineQuest.IsRewardClaimed)
		{
			return false;
		}
		
		RolloverMainlineQuest(save);
		return true;
	}

	/// <summary>
	/// Skipping advances whether or not the reward was claimed.
	/// </summary>
	public void RecordMainlineQuestSkipped(Persistence.ISave save)
	{
		Debug.LogFormat(this, "Mainline quest skipped");
		
		RolloverMainlineQuest(save);
	}
	
	public int GetCampaignProgress()
	{
		return campaignProgress;
	}
	
	/// <summary>
	/// Each call adds one to campaignProgress. An UnjarQuest for which HasAllOfRarity is true is
	/// skipped by recursion, so one call can use up several steps. Because each level raises the
	/// event after the recursion returns, listeners get one MainlineQuestChanged per step, each
	/// carrying the final quest.
	/// </summary>
	private void RolloverMainlineQuest(Persistence.ISave save)
	{
		campaignProgress++;
        save.SetInt(CampaignProgressKey, campaignProgress);

        mainlineQuest = questPool.CreateNewMainlineQuest(MainlineQuestInstanceId, campaignProgress, save);
		Debug.LogFormat(this, "Progressed to quest {0} of the campaign: '{1}'", campaignProgress + 1, mainlineQuest);

		if (mainlineQuest is UnjarQuest)
		{
			UnjarQuest unjarQuest = (UnjarQuest) mainlineQuest;
			if (unjarQuest.HasAllOfRarity())
			{
				RolloverMainlineQuest(save);
			}
		}

		if (MainlineQuestChanged != null)
		{
			MainlineQuestChanged(mainlineQuest);
		}
	}

	/// <summary>
	/// A fixed gem reward, keyed by an exact number of days since the first run.
	/// </summary>
	[Serializable]
	public struct DailyQuestGemRewards
	{
		public int DaysSinceFirstRun;
		public int GemAmount;
	}
	[SerializeField]
	DailyQuestGemRewards[] dailyQuestGemRewards;
	
	/// <summary>
	/// A daily coin reward is 75% of the recent average coins per play, rounded to a multiple of 50
	/// and held between 100 and 850.
	/// </summary>
	const float DailyQuestRewardMultiplier = 0.75f;
	const int DailyQuestRewardIncrement = 50;
	const int DailyQuestRewardMin = 100;
	const int DailyQuestRewardMax = 850;

	/// <summary>
	/// The first table entry whose day equals daysSinceFirstRun wins and gives gems. Otherwise the
	/// reward is coins: a history of 400, 600 and 800 averages 600, times 0.75 gives 450, divided
	/// by 50 rounds to 9, so 450 coins. An empty history averages 0 and gives the minimum of 100.
	/// </summary>
	public EconomyAmount GetDailyQuestReward(int daysSinceFirstRun)
	{
		for (int i = 0, ilen = dailyQuestGemRewards.Length; i < ilen; ++i)
		{
			DailyQuestGemRewards dailyQuestGemReward = dailyQuestGemRewards[i];
			if (dailyQuestGemReward.DaysSinceFirstRun == daysSinceFirstRun)
			{
				return new EconomyAmount { Count = dailyQuestGemReward.GemAmount, Currency = Currencies.Gems };
			}
		}
		
		float averageScore = 0;
		for(int i = 0; i < coinsHistory.Count; ++i)
		{
			// Builds the mean by adding each entry divided by the count; with no entries the loop
			// doesn't run and the average stays 0.
			averageScore += (float)coinsHistory[i] / coinsHistory.Count;
		}
		int count = Mathf.RoundToInt(averageScore * DailyQuestRewardMultiplier / DailyQuestRewardIncrement);
		return new EconomyAmount { Count = Mathf.Clamp(count * DailyQuestRewardIncrement, DailyQuestRewardMin, DailyQuestRewardMax), Currency = Currencies.Coins };
	}
    #endregion

	#region Characters

	/// <summary>
	/// Counts owned records on each access and gives the same number as GetCharactersOwnedCount.
	/// </summary>
	public int CharactersOwned
	{
		get
		{
			int numOwned = 0;
			for (int i = 0; i < characterRecords.Count; i++)
			{
				if (characterRecords[i].IsOwned)
					++numOwned;
			}

			return numOwned;
		}
	}

	/// <summary>
	/// One record per Shopdex.Main character, in shopdex order, built in AwakeCharacters.
	/// </summary>
	List<CharacterRecord> characterRecords;
	
	public const string FirstCharacterCapMailSent = "CharacterCapMailSent";

	/// <summary>
	/// Built lazily by GetRecord from characterRecords.
	/// </summary>
	Dictionary<Character, CharacterRecord> characterRecordsByCharacter;

	[SerializeField]
	int[] experienceToLevelUpCharacter;
	/// <summary>
	/// Uses the same clamping as the account table: past the end reuses the last entry.
	/// </summary>
	public int GetExperienceToLevelUpCharacter(int levelIndex)
	{
		return experienceToLevelUpCharacter[Mathf.Clamp(levelIndex, 0, experienceToLevelUpCharacter.Length - 1)];
	}
	
	bool firstCharacterCapMailSent;
	[SerializeField]
	Mail firstCharacterCapMail;
	[SerializeField]
	Mail characterCapMail;
	[SerializeField]
	Mail toppsCardMail;

	/// <summary>
	/// Each record is bound to its character and to the open save; GetRecord builds its lookup map
	/// later from this list.
	/// </summary>
	void AwakeCharacters(Persistence.ISave save)
	{
		characterRecords = new List<CharacterRecord>();
		for (int i = 0, ilen = Shopdex.Main.Characters.Length; i < ilen; ++i)
		{
			CharacterRecord record = ScriptableObject.CreateInstance<CharacterRecord>();
			record.Bind(Shopdex.Main.Characters[i], save);
			characterRecords.Add(record);
		}
		
		firstCharacterCapMailSent = Persistence.GetBool(FirstCharacterCapMailSent, false);
	}

	/// <summary>
	/// Builds the character-to-record map on the first call, so it must come after AwakeCharacters,
	/// and records added later would not be in it. Returns null for a character with no record.
	/// Dictionary.Add throws if two records share a character.
	/// </summary>
	public CharacterRecord GetRecord(Character character)
	{
		if (characterRecordsByCharacter == null)
        {
            characterRecordsByCharacter = new Dictionary<Character, CharacterRecord>();
            for (int i = 0, ilen = characterRecords.Count; i < ilen; i++)
            {
                CharacterRecord record = characterRecords[i];
                
                characterRecordsByCharacter.Add(record.Character, record);
            }
		}

		CharacterRecord characterRecord;
		characterRecordsByCharacter.TryGetValue(character, out characterRecord);
		return characterRecord;
	}

	/// <summary>
	/// Makes owned, and returns, every recipe-only result that is neither owned nor revealed and
	/// whose ingredients are all scanned or owned. Results that are already revealed are skipped.
	/// </summary>
	public Character[] CheckForRecipeUnlocks(Persistence.ISave save)
	{
		List<Character> characterResults = new List<Character>();

		for (int groupsIndex = 0, groupsLength = Shopdex.Main.RecipeGroups.Length; groupsIndex < groupsLength; ++groupsIndex)
		{
			RecipeGroup group = Shopdex.Main.RecipeGroups[groupsIndex];
			
			for (int recipesIndex = 0, recipesLength = group.Recipes.Length; recipesIndex < recipesLength; ++recipesIndex)
			{
				Recipe recipe = group.Recipes[recipesIndex];
				
				// Skip over questionable recipes missing an output
				if (recipe.Result == null)
				{
					continue;
				}

				// Skip first-order handcrafted obralios
				if (recipe.Result.Availability != CharacterAvailabilities.RecipeOnly)
				{
					continue;
				}

				// Skip over already owned outputs
				CharacterRecord resultRecord = GetRecord(recipe.Result);
				if (resultRecord.IsOwned)
				{
					continue;
				}
				
				// Skip over revealed outputs
				if (resultRecord.IsRevealed)
				{
					continue;
				}

				// Determine while or not we have all the ingredients
				bool canUnlock = true;
				for (int ingredientsIndex = 0, ingredientsLength = recipe.Ingredients.Length; ingredientsIndex < ingredientsLength; ++ingredientsIndex)
				{
					Character ingredient = recipe.Ingredients[ingredientsIndex];

					CharacterRecord ingredientRecord = GetRecord(ingredient);
					if (!ingredientRecord.IsScanned && !ingredientRecord.IsOwned)
					{
						canUnlock = false;
						break;
					}
				}

				// If so, unlock
				if (canUnlock)
				{
					resultRecord.MakeOwned(save);
					
					characterResults.Add(recipe.Result);
				}
			}
		}
		
		return characterResults.ToArray();
	}

	/// <summary>
	/// Applies the same ingredient test as CheckForRecipeUnlocks, but queues a reveal instead of
	/// granting ownership. It skips only results already revealed, so an owned but unrevealed
	/// result can still be queued.
	/// </summary>
	public Character[] CheckForRecipeReveals(Persistence.ISave save)
	{
		List<Character> characterResults = new List<Character>();

		for (int groupsIndex = 0, groupsLength = Shopdex.Main.RecipeGroups.Length; groupsIndex < groupsLength; ++groupsIndex)
		{
			RecipeGroup group = Shopdex.Main.RecipeGroups[groupsIndex];
			
			for (int recipesIndex = 0, recipesLength = group.Recipes.Length; recipesIndex < recipesLength; ++recipesIndex)
			{
				Recipe recipe = group.Recipes[recipesIndex];
				
				// Skip over questionable recipes missing an output
				if (recipe.Result == null)
				{
					continue;
				}

				// Skip first-order handcrafted obralios
				if (recipe.Result.Availability != CharacterAvailabilities.RecipeOnly)
				{
					continue;
				}

				// Skip over reveal-queued outputs
				CharacterRecord resultRecord = GetRecord(recipe.Result);
				if (resultRecord.IsRevealed)
				{
					continue;
				}

				// Determine while or not we have all the ingredients
				bool canReveal = true;
				for (int ingredientsIndex = 0, ingredientsLength = recipe.Ingredients.Length; ingredientsIndex < ingredientsLength; ++ingredientsIndex)
				{
					Character ingredient = recipe.Ingredients[ingredientsIndex];

					CharacterRecord ingredientRecord = GetRecord(ingredient);
					if (!ingredientRecord.IsScanned && !ingredientRecord.IsOwned)
					{
						canReveal = false;
						break;
					}
				}

				// If so, reveal
				if (canReveal)
				{
					resultRecord.MakeRevealQueued(save);
					
					characterResults.Add(recipe.Result);
				}
			}
		}
		
		return characterResults.ToArray();
	}

	public int GetCharactersOwnedCount()
	{
		int ownedCount = 0;
		for (int i = 0; i < characterRecords.Count; ++i)
		{
			CharacterRecord characterRecord = characterRecords[i];
			if (characterRecord.IsOwned)
			{
				ownedCount++;
			}
		}
		return ownedCount;
	}
	
	/// <summary>
	/// Counts records that are past level index 0 or hold any experience.
	/// </summary>
	public int GetCharactersWithAnyExperience()
	{
		int charactersGainedAnyExperience = 0;
		for (int i = 0; i < characterRecords.Count; ++i)
		{
			CharacterRecord characterRecord = characterRecords[i];
			if (characterRecord.LevelIndex > 0 || characterRecord.Experience > 0)
			{
				charactersGainedAnyExperience++;
			}
		}
		return charactersGainedAnyExperience;
	}
	
	/// <summary>
	/// The first send uses firstCharacterCapMail and later ones characterCapMail. The character is
	/// written into the template's content before Create, so the template keeps the last character
	/// passed. The sent flag is persisted after the mail is stored.
	/// </summary>
	void SendCharacterCapMail(Persistence.ISave save, Character obralio)
	{
		Debug.LogFormat(this, "Sending character at cap mail");
		
		Mail mail = firstCharacterCapMailSent ? characterCapMail : firstCharacterCapMail;
		mail.Content.obralio = obralio;
		Mail mailInstance = mail.Create();
	
		RecieveMail(mailInstance);

		firstCharacterCapMailSent = true;
		save.SetBool(FirstCharacterCapMailSent, firstCharacterCapMailSent);
	}

    public const string ToppsMailSent = "ToppsMailSent";
    /// <summary>
    /// Sends the card mail only once, since the persisted flag stops later runs. The flag goes into
    /// the caller's save, while RecieveMail stores the mail in its own batch.
    /// </summary>
    private void SendRenrolinCardsMail(Persistence.ISave save)
    {
        if (Persistence.GetBool(ToppsMailSent, false))
        {
            return;
        }

        Debug.LogFormat(this, "Sending Topps cards mail");

        Mail mailInstance = toppsCardMail.Create();

        RecieveMail(mailInstance);

        save.SetBool(ToppsMailSent, true);
    }
	#endregion

	#region Team

	#region Size

	[Header("Team Size")]
	
	public const string IsLevelBasedSlotUnlockedKey = "IsLevelBasedSlotUnlocked";
	public const string IsPremiumSlotUnlockedKey = "IsPremiumSlotUnlocked";
	
	[SerializeField]
	int levelBasedSlotLevelIndex;
	bool isLevelBasedSlotUnlocked;
	public bool IsLevelBasedSlotUnlocked
	{
		get { return isLevelBasedSlotUnlocked; }
	}
	
	bool isPremiumSlotUnlocked;
	public bool IsPremiumSlotUnlocked
	{
		get { return isPremiumSlotUnlocked; }
	}
	
	/// <summary>
	/// 0, 1 or 2, depending on which of the two bonus slots are unlocked.
	/// </summary>
	public int BonusSlotsUnlocked
	{
		get { return ((isLevelBasedSlotUnlocked) ? 1 : 0) + ((isPremiumSlotUnlocked) ? 1 : 0); }
	}

	private void AwakeSlots(Persistence.ISave save)
	{
		isLevelBasedSlotUnlocked = Persistence.GetBool(IsLevelBasedSlotUnlockedKey, false);
		isPremiumSlotUnlocked = Persistence.GetBool(IsPremiumSlotUnlockedKey, false);
		
		CheckLevelBasedSlotUnlock(save);
	}

	/// <summary>
	/// Unlocks once, when the account level index reaches levelBasedSlotLevelIndex, and returns
	/// true only on that call. An already unlocked slot returns false, which GainAccountExperience
	/// passes on as UnlockedLevelBasedSlot.
	/// </summary>
	private bool CheckLevelBasedSlotUnlock(Persistence.ISave save)
	{
		if (isLevelBasedSlotUnlocked)
		{
			return false;
		}

		if (accountLevelIndex >= levelBasedSlotLevelIndex)
		{
			isLevelBasedSlotUnlocked = true;
			save.SetBool(IsLevelBasedSlotUnlockedKey, isLevelBasedSlotUnlocked);
			
			Debug.LogFormat(this, "Unlocked level based slot");
			
			if (BonusSlotUnlocked != null)
			{
				BonusSlotUnlocked();
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// A second call returns without writing anything or raising BonusSlotUnlocked.
	/// </summary>
	public void RecordPremiumBonusSlotUnlocked(Persistence.ISave save)
	{
		if (isPremiumSlotUnlocked)
		{
			return;
		}
		
		isPremiumSlotUnlocked = true;
		save.SetBool(IsPremiumSlotUnlockedKey, isPremiumSlotUnlocked);

		Debug.LogFormat(this, "Unlocked premium slot");
		
		if (BonusSlotUnlocked != null)
		{
			BonusSlotUnlocked();
		}
	}
	#endregion

	#region Mail

	/// <summary>
	/// In-memory inbox in storage order; entry i is saved under Mail.i, and MailCount holds the
	/// count.
	/// </summary>
	List<Mail> mails;
	
	public const string MailCountKey = "MailCount";
	public const string MailKeyFormat = "Mail.{0}";
	
	/// <summary>
	/// Entries that are empty or fail LoadSerialized are dropped, so the list can be shorter than
	/// the stored count; the stored entries are rewritten only on the next ConsumeMail.
	/// </summary>
	protected void AwakeMail(Persistence.ISave save)
	{
		mails = new List<Mail>();

		int mailCount = Persistence.GetInt(MailCountKey, 0);
		for (int i = 0; i < mailCount; ++i)
		{
			Mail mail = ScriptableObject.CreateInstance<Mail>();
			string data = Persistence.GetString(string.Format(MailKeyFormat, i), string.Empty);
			if (string.IsNullOrEmpty(data))
			{
				Debug.LogWarningFormat(this, "Failed to load data for mail {0}", i);
				continue;
			}
			
			if (!mail.LoadSerialized(data))
			{
				Debug.LogWarningFormat(this, "Failed to load mail from data for mail {0}", i);
				continue;
			}
			
			mails.Add(mail);
		}
		
		Debug.LogFormat(this, "Loaded {0}/{1} expected mails", mails.Count, mailCount);
	}

	public int MailCount
	{
		get { return mails.Count; }
	}

	public Mail GetMail(int mailIndex)
	{
		return mails[mailIndex];
	}
	
	/// <summary>
	/// Removes the mail and grants its reward, then rewrites every remaining entry at indices 0 to
	/// count - 1 so the stored list stays contiguous. Keys beyond the new count remain but are
	/// never read, since loading stops at MailCount. ConsumedMail is raised before the mail object
	/// is destroyed, so listeners must not keep it afterwards.
	/// </summary>
	public void ConsumeMail(Mail mail)
	{
		mails.Remove(mail);

		using (Persistence.ISave save = Persistence.BeginSave())
		{
			if (mail.Content.Reward.Count > 0)
			{
				Gain(mail.Content.Reward, EconomyEvents.Mail, save);
			}

			for (int i = 0, ilen = mails.Count; i < ilen; ++i)
			{
				save.SetString(string.Format(MailKeyFormat, i), mails[i].GetSerialized());
			}

			save.SetInt(MailCountKey, mails.Count);
		}
		
		Debug.LogFormat(this, "Consumed mail {0} ({1} remaining)", mail, mails.Count);
		if (ConsumedMail != null)
		{
			ConsumedMail(mail);
		}

		DestroyImmediate(mail);
	}
	
	/// <summary>
	/// Appends the mail and writes only the new entry, at the last index, plus the count in its own
	/// save batch, then raises ReceivedMail.
	/// </summary>
	public void RecieveMail(Mail mail)
	{
		mails.Add(mail);

		using (Persistence.ISave save = Persistence.BeginSave())
		{
			save.SetString(string.Format(MailKeyFormat, mails.Count - 1), mail.GetSerialized());

			save.SetInt(MailCountKey, mails.Count);
		}

		Debug.LogFormat(this, "Received mail {0} (total of {1})", mail, mails.Count);
		if (ReceivedMail != null)
		{
			ReceivedMail();
		}
	}
	
	#endregion

	#endregion
	
	#region Rate
    
	const string PlaysRateLastShownKey = "PlaysRateLastShown";
	const string HasRatedKey = "HasRated";
	
	/// <summary>
	/// -1 means the rate dialog has never been shown.
	/// </summary>
	int playsRateLastShown = -1;
	const string PlaysBeforeShowRateKey = "PlaysBeforeShowRate";
	
	[SerializeField]
	int playsBeforeShowRate = 20;
	[SerializeField]
	int playsBetweenShowRate = 5;
	const int MaxPlaysBeforeShowRate = 20;

	bool hasRated = false;
	
	private void AwakeRate()
	{
		playsRateLastShown = Persistence.GetInt(PlaysRateLastShownKey, -1);
		hasRated = Persistence.GetBool(HasRatedKey, false);
		
		// The stored interval replaces the inspector value, and defaults to 5 when nothing is
		// stored.
		playsBeforeShowRate = Persistence.GetInt(PlaysBeforeShowRateKey, 5);
		
		Debug.LogFormat("___ PlaysRateLastShown: {0}, PlaysBeforeShowRate: {1}", playsRateLastShown, playsBeforeShowRate);
		Debug.LogFormat("___ HasRated: {0}", hasRated);
	}

	/// <summary>
	/// Never shows the dialog after RecordRated. The first prompt comes after playsBeforeShowRate
	/// plays, and each later one that many plays after the last; each prompt widens the interval by
	/// 5, up to 20. From a fresh start the dialog shows at play 5, then at 15, 30 and 50, and every
	/// 20 plays after that.
	/// </summary>
	public bool CheckForShowingRateDialog(Persistence.ISave save)
	{
		if (hasRated)
		{
			return false;
		}
		
		int nextPlaysRateLastShown;
		if (playsRateLastShown < 0)
		{
			nextPlaysRateLastShown = playsBeforeShowRate;
		}
		else
		{
			nextPlaysRateLastShown = playsRateLastShown + playsBeforeShowRate;
		}
		Debug.LogFormat("___ Plays: {0}, Next: {1}, PlaysRateLastShown: {2}, PlaysBeforeShowRate: {3}", plays, nextPlaysRateLastShown, playsRateLastShown, playsBeforeShowRate);
		if (plays >= nextPlaysRateLastShown)
		{
			// Records the actual play count rather than the due threshold, so a late check pushes
			// the next prompt later too.
			playsRateLastShown = plays;
			save.SetInt(PlaysRateLastShownKey, playsRateLastShown);
			
			playsBeforeShowRate = Mathf.Min(playsBeforeShowRate + 5, MaxPlaysBeforeShowRate);
			save.SetInt(PlaysBeforeShowRateKey, playsBeforeShowRate);
			
			Debug.LogFormat("___ [Saved] PlaysRateLastShown: {0}, PlaysBeforeShowRate: {1}", playsRateLastShown, playsBeforeShowRate);
			Debug.LogFormat(this, "Detected that rate dialog should be shown");

			return true;
		}

		return false;
	}

	/// <summary>
	/// Opens its own save batch, so it needs no caller save.
	/// </summary>
	public void RecordRated()
	{
		hasRated = true;
		using (Persistence.ISave save = Persistence.BeginSave())
		{
			save.SetBool(HasRatedKey, hasRated);
		}
	}

    #endregion

	#region Play Results

	[Header("Play Results")]

	[SerializeField]
	int accountExperiencePerScore100 = 300;
	[SerializeField]
	float coinsPerScore = 1;
	[SerializeField]
	int scannedExperiencePerScore100 = 300;

	/// <summary>
	/// Runs in one save batch, in this order: count the play, boost and record the score, grant
	/// account experience, grant coins and update the history, grant team experience, grant
	/// scanned-member experience, then quest progress. Snapshots are taken at the start (Before)
	/// and before scan experience. After is refreshed after each quest step, so it includes quest
	/// rewards. Analytics is reported after the batch closes.
	/// </summary>
	public PlayResult ConsumePlay(PlayRecord playRecord)
	{
		PlayResult playResult = new PlayResult();

		playResult.Record = playRecord;

		playResult.Before = GetPlayResultOperand();

		using (Persistence.ISave save = Persistence.BeginSave())
		{
			plays++;
			save.SetInt(PlaysKey, plays);
			Debug.LogFormat("___ Plays: {0}", plays);
			
			
			// Boosts for Score, Experience, and Currency
			
			int finalScore = playRecord.Score;
			if (Boosts.Shared.GetState(BoostNames.MoreScore))
			{
				// The multiply is done in long, so a large score times the boost percentage
				// doesn't overflow before the division.
				finalScore = (int)((long)finalScore * Boosts.Shared.MoreScorePer100 / 100);
			}
			
			playResult.Score = finalScore;
			playResult.ScoreResult = RecordScore(finalScore, save);

			// Experience uses the unboosted playRecord.Score, not finalScore: a score of 250 at
			// 300 per 100 gives 750.
			int accountExperience = playRecord.Score * accountExperiencePerScore100 / 100;
			
			if (Boosts.Shared.GetState(BoostNames.MoreExperience))
			{
				accountExperience = accountExperience * Boosts.Shared.MoreExperiencePer100 / 100;
			}
			playResult.AccountExperienceGained = GainAccountExperience(accountExperience, save);
			
			// Coins round up from the raw score, and the coin boost adds a floored bonus on top:
			// 101 coins with a bonus factor of 0.5 gives 101 + 50 = 151.
			int coinsGainedByScore = Mathf.CeilToInt(playRecord.Score * coinsPerScore);
			
			if (Boosts.Shared.GetState(BoostNames.MoreCoins))
			{
				coinsGainedByScore = coinsGainedByScore + Mathf.FloorToInt(coinsGainedByScore * Boosts.Shared.CalculateCoinBonus());
			}
			playResult.CoinsGainedByScore = coinsGainedByScore;

			GainCoins(coinsGainedByScore, EconomyEvents.Play, save);
			
			// The boosted coin total goes into the history that GetDailyQuestReward averages; the
			// trimmed list is saved as comma-separated integers, the format Awake parses.
			coinsHistory.Add(coinsGainedByScore);
			
			while(coinsHistory.Count > coinsHistoryDuration)
			{
				coinsHistory.RemoveAt(0);
			}
		
			var sb = new StringBuilder();
			for (int i = 0; i < coinsHistory.Count; i++)
			{
				if (i != 0)
				{
					sb.Append(",");
				}
				sb.Append(coinsHistory[i]);
			}
			
			save.SetString(CoinsHistoryKey, sb.ToString());

			// Indexed by team slot; a member without a record keeps the default entry.
			ExperienceGainResult[] teamExperienceGained = new ExperienceGainResult[Team.Shared.MemberCount];
			for (int i = 0; i < Team.Shared.MemberCount; i++)
			{
				CharacterRecord record = GetRecord(Team.Shared.GetMember(i));
				if (!record)
				{
					continue;
				}

				// Character experience uses the account rate, not scannedExperiencePerScore100.
				int characterExperience = playRecord.Score * accountExperiencePerScore100 / 100;
				
				if (Boosts.Shared.GetState(BoostNames.MoreExperience))
				{
					characterExperience = characterExperience * Boosts.Shared.MoreExperiencePer100 / 100;
				}
				
				teamExperienceGained[i] = record.ConsumeExperience(characterExperience, save);
			}
			playResult.TeamExperienceGained = teamExperienceGained;


			playResult.BeforeScanExperience = GetPlayResultOperand();
			
			ExperienceGainResult[] teamExperienceGainedByScan = new ExperienceGainResult[Team.Shared.MemberCount];
			for (int i = 0; i < Team.Shared.MemberCount; i++)
			{
				CharacterRecord record = GetRecord(Team.Shared.GetMember(i));
				if (!record)
				{
					continue;
				}

				// Unscanned members still go through ConsumeExperience with 0, so every slot that
				// has a record gets an entry.
				int scannedCharacterExperience = 0;
				if(record.IsScanned)
				{
					scannedCharacterExperience = playRecord.Score * scannedExperiencePerScore100 / 100;
				}

				teamExperienceGainedByScan[i] = record.ConsumeExperience(scannedCharacterExperience, save);
			}
			playResult.TeamExperienceGainedByScan = teamExperienceGainedByScan;
			
			playResult.After = GetPlayResultOperand();
			
			// While the tutorial locks the daily quest, a placeholder result reports no reward
			// claimed and no mail content.
			if (!Tutorial.State.IsDailyQuestLocked)
			{
				playResult.DailyQuest = dailyQuest.ConsumePlayResult(playRecord, playResult, save);
			}
			else
			{
				playResult.DailyQuest = new QuestResult{ Rewards = new QuestRewardsResult{ RewardClaimed = false, RewardMailContent = null} };
			}
			playResult.After = GetPlayResultOperand();
			
			playResult.MainlineQuest = mainlineQuest.ConsumePlayResult(playRecord, playResult, save);
			playResult.After = GetPlayResultOperand();
		}

		Analytics.ReportPlayComplete(playResult);

		return playResult;
	}

	/// <summary>
	/// Snapshots the balances, account progress, each team slot's level and experience (0 for slots
	/// without a record) and the status of both quests. It reads the current state, so dailyQuest
	/// and mainlineQuest must already be set.
	/// </summary>
	public PlayResultOperand GetPlayResultOperand()
	{
		int[] teamCharacterLevelIndices = new int[Team.Shared.MemberCount];
		int[] teamCharacterExperiences = new int[Team.Shared.MemberCount];
		for (int i = 0; i < Team.Shared.MemberCount; i++)
		{
			CharacterRecord record = GetRecord(Team.Shared.GetMember(i));
			if (!record)
			{
				continue;
			}

			teamCharacterLevelIndices[i] = record.LevelIndex;
			teamCharacterExperiences[i] = record.Experience;
		}

		PlayResultOperand operand = new PlayResultOperand();
		operand.Coins = coins;
		operand.Gems = gems;
		operand.AccountLevelIndex = accountLevelIndex;
		operand.AccountExperience = accountExperience;
		operand.TeamLevelIndices = teamCharacterLevelIndices;
		operand.TeamExperiences = teamCharacterExperiences;
		operand.DailyQuest = dailyQuest.Status;
		operand.MainlineQuest = mainlineQuest.Status;

		return operand;
	}

	#endregion
}
