/*
 * Base class for quest assets. The pool clones a quest asset for each instance id, and the clone
 * loads or saves its progress, claimed flag and reward under keys prefixed with that id. Game
 * events reach a clone through one of three consume methods. Each passes a gain from the matching
 * overridable hook into a shared progress step, which stores the new progress and then checks
 * whether the target is met. Meeting the target pays the reward once, records the claim and raises
 * events. Subclasses supply the hooks they react to and a localized description.
 */
using System;
using UnityEngine;

public abstract class Quest
  : ScriptableObject
{
  public delegate void ProgressGainedDelegate(int progress);
  public delegate void RewardClaimedDelegate();

  /// <summary>
  /// All persisted keys are this prefix plus a field name. For instance id "daily", the progress
  /// key is "Quest.daily.Progress".
  /// </summary>
  public const string KeyPrefix = "Quest.{0}.";
  public const string PrefabNameFormat = "PrefabName";
  public const string ProgressKeyFormat = "Progress";
  public const string IsRewardClaimedKeyFormat = "IsRewardClaimed";
  public const string RewardFormat = "Reward";

  private string instanceId;
  private int progress;
  private bool isRewardClaimed;

  [SerializeField] private Letter completionLetter;
  [SerializeField] private EconomyAmount reward;
  [SerializeField] private int targetAmount;
  /// <summary>
  /// Incremental quests add each gain to their progress. Other quests replace their progress with
  /// the latest gain, which makes them in-a-single-game goals.
  /// </summary>
  [SerializeField] private bool isIncremental;
  /// <summary>
  /// Text appended to descriptions. It is filled in when a clone is created, not on the asset
  /// itself.
  /// </summary>
  public string Suffix;

  public event ProgressGainedDelegate ProgressGained;
  public event RewardClaimedDelegate RewardClaimed;

  public string InstanceId
  {
    get { return this.instanceId; }
  }

  public int Progress
  {
    get { return this.progress; }
  }

  public bool IsRewardClaimed
  {
    get { return this.isRewardClaimed; }
  }

  public EconomyAmount Reward
  {
    get { return this.reward; }
  }

  public QuestStatus Status
  {
    get
    {
      return new QuestStatus()
      {
        Progress = this.progress,
        RewardClaimed = this.isRewardClaimed,
      };
    }
  }

  public int TargetAmount
  {
    get { return this.targetAmount; }
  }

  public bool IsIncremental
  {
    get { return this.isIncremental; }
  }

  protected string TimelineSuffix
  {
    get { return this.isIncremental ? string.Empty : " in a game"; }
  }

  /// <summary>
  /// Returns a runtime copy of the asset, so progress fields never touch the shared asset. The copy
  /// is given the asset's name in place of the one Instantiate assigns. Non-incremental quests get
  /// a timeline suffix, which is localized when the system language is Spanish and otherwise is the
  /// fixed English text.
  /// </summary>
  public Quest Create(string instanceId)
  {
    Quest clone = Instantiate(this);
    clone.name = this.name;
    clone.instanceId = instanceId;
    if (!clone.isIncremental && Application.systemLanguage == SystemLanguage.Spanish)
      clone.Suffix = " " + I2.Loc.ScriptLocalization.Get("TimelineSuffix");
    else
        clone.Suffix = TimelineSuffix;
    
    return clone;
  }

  public virtual void Load(Persistence.ISave save)
  {
    // A stored negative progress is clamped to 0. The stored reward overrides the asset's reward,
    // which serves only as the default.
    this.progress        = Mathf.Max(Persistence.GetInt (GetKey(ProgressKeyFormat),        0), 0);
    this.isRewardClaimed = Persistence.GetBool(GetKey(IsRewardClaimedKeyFormat), false);
    this.reward          = EconomyAmount.Load(GetKey(RewardFormat) + ".", this.reward);

    // Checking rewards right after loading pays out a quest whose saved progress already meets its
    // target but whose claim was not yet recorded.
    this.CheckRewards(save);
  }

  public virtual void Save(Persistence.ISave save)
  {
    save.SetInt (GetKey(ProgressKeyFormat),        this.progress);
    save.SetBool(GetKey(IsRewardClaimedKeyFormat), this.isRewardClaimed);
    this.reward.Save(GetKey(RewardFormat) + ".", save);
  }

  /// <summary>
  /// The key format is itself run through string.Format. The key-name constants contain no
  /// placeholders, so they pass through unchanged.
  /// </summary>
  protected string GetKey(string keyFormat, params object[] parameters)
  {
    return string.Format(KeyPrefix, this.instanceId) + string.Format(keyFormat, parameters);
  }

  public static string GetKeyForInstanceId(string keyFormat, string instanceId, params object[] parameters)
  {
    return string.Format(KeyPrefix, instanceId) + string.Format(keyFormat, parameters);
  }

  public void ChangeReward(EconomyAmount reward, Persistence.ISave save)
  {
    this.reward = reward;
    // Stores the new reward right away under the same key prefix that the loader reads, so the
    // change lasts across sessions.
    reward.Save(GetKey(RewardFormat) + ".",  save);
  }

  public QuestResult ConsumePlayResult(PlayRecord playRecord, PlayResult playResult, Persistence.ISave save)
  {
    return this.ProcessProgress(this.GetProgressByPlay(playRecord, playResult), save);
  }

  public QuestResult ConsumeUnjarResult(Market.JarBuyResult unjarResult, Persistence.ISave save)
  {
    return this.ProcessProgress(this.GetProgressByUnjar(unjarResult),  save);
  }

  public QuestResult ConsumeLevelCapIncreaseResult(CharacterRecord characterRecord, Persistence.ISave save)
  {
    return this.ProcessProgress(this.GetProgressByLevelCapIncrease(characterRecord), save);
  }

  private QuestResult ProcessProgress(int? progressGained, Persistence.ISave save)
  {
    // A null, zero or negative gain leaves progress untouched, but rewards are still checked
    // below. For a non-incremental quest at 800, a gain of 300 sets progress to 300. For an
    // incremental one, the same gain sets it to 1100.
    if (progressGained.HasValue && progressGained.Value > 0)
    {
      if (this.isIncremental)
          this.progress += progressGained.Value;
      else
          this.progress = progressGained.Value;

      save.SetInt(GetKey(ProgressKeyFormat), this.progress);


      Debug.LogFormat(this, "Gained {0} progress towards {1}({2})", progressGained, this, instanceId);
      
      if (this.ProgressGained != null)
        this.ProgressGained(this.progress);
    }

    return new QuestResult()
    {
      Rewards = this.CheckRewards(save),
    };
  }
    
  /// <summary>
  /// Pays out at most once per instance, because the claimed flag is set and saved here and is
  /// checked first. A reward count of 0 skips the payment but still marks the quest claimed. The
  /// returned mail content is built on every call, whether or not a claim happened this time.
  /// </summary>
  private QuestRewardsResult CheckRewards(Persistence.ISave save)
  {
    bool rewardClaimed = false;
    if (!this.isRewardClaimed && this.progress >= this.targetAmount)
    {
      Debug.LogFormat(this, "Claiming reward for {0} ({1})", this, instanceId);

      rewardClaimed = true;

      if (this.reward.Count > 0)
      {
        Player.Shared.Gain(this.reward,  Player.EconomyEvents.QuestReward, save);
      }

      this.isRewardClaimed = true;
      save.SetBool(GetKey(IsRewardClaimedKeyFormat),this.isRewardClaimed);
 
      if (this.RewardClaimed != null)
        this.RewardClaimed();

        Analytics.ReportQuestCompleted(this);
    }

    return new QuestRewardsResult()
    {
      RewardMailContent = MailContent.Create(this.reward, this.completionLetter),
      RewardClaimed     = rewardClaimed,
    };

  }

  public virtual int GetInitialProgress()
  {
    return 0;
  }

  /// <summary>
  /// The default hooks return 0, which the progress step ignores. A quest therefore reacts only to
  /// the events whose hook it overrides.
  /// </summary>
  protected virtual int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
  {
    return 0;
  }
  protected virtual int? GetProgressByUnjar(Market.JarBuyResult unjarResult)
  {
    return 0;
  }

  protected virtual int? GetProgressByLevelCapIncrease(CharacterRecord characterRecord)
  {
    return 0;
  }
  /// <summary>
  /// Compares only the upper-cased first letter against the five plain vowels. Descriptions use it
  /// to choose between text variants with "a" and "an".
  /// </summary>
  protected bool StartsWithVowel(string word)
  {
    char first = word.ToUpper().ToCharArray()[0];
    if (first == 'A' || first == 'E' || first == 'I' || first == 'O' || first == 'U')
      return true;
    else
      return false;
  }
  


    public abstract string GetDescription();
}
