using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using KHD;

public static partial class Analytics {
  #region API Key Data: Do not edit programmatically
  private const string flurryIOSApiKey = "FLURRY_IOS_API_KEY";
  private const string flurryAndroidApiKey = "FLURRY_ANDROID_API_KEY";
  #endregion

  private static HashSet<AnalyticsResult> seenErrors;
  private static Tutorial.TutorialFunnel lastReportedState;

  public static string FTU_ISSUE_STEP_01 = "TimesUp";
  public static string FTU_ISSUE_STEP_02 = "ShowScoreStart";
  public static string FTU_ISSUE_STEP_03 = "ShowScoreComplete";
  public static string FTU_ISSUE_STEP_04 = "ShowCoins";
  public static string FTU_ISSUE_STEP_05 = "CollectCoins";
  public static string FTU_ISSUE_STEP_06 = "ChallengeCompleteWillShow";
  public static string FTU_ISSUE_STEP_07 = "ChallengeClaimed";
  public static string FTU_ISSUE_STEP_08 = "ChallengeCompleteDidShow";

  /// <summary>
  /// Status initialization method.
  /// </summary>
  [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
  private static void Init() {
    seenErrors = new HashSet<AnalyticsResult>();
    Debug.LogFormat("Application persistent data path is '{0}'", Application.persistentDataPath);
    FlurryAnalytics.Instance.StartSession( flurryIOSApiKey, flurryAndroidApiKey, true );
  }

  /// <summary>
  /// Collision point for all emitted analytics events.  Implements common data and global behavior like error handling,
  /// filtered reporting, and dumping.
  /// </summary>
  /// <param name="name">Event name</param>
  /// <param name="eventData">Event name/value pairs</param>
  private static void Emit(string name, Dictionary<string, object> eventData) {
    // Parameter bag needs to be defensively copied
    Dictionary<string, object> annotatedEventData = new Dictionary<string, object>();
    foreach (KeyValuePair<string, object> pair in eventData) { annotatedEventData.Add(pair.Key, pair.Value); }

    // Add common fields relevant to all events.
    Player player = Player.Shared;
    annotatedEventData.Add("AccountLevel", player != null ? player.AccountLevelIndex : 0);
    annotatedEventData.Add("FirstRunDay", player != null ? player.FirstRunDay : Player.GetAnalyticsDay(DateTime.Now));
    annotatedEventData.Add("DaysSinceFirstRunDay", player != null ? Mathf.Max((Player.GetAnalyticsDay(DateTime.Now) - player.FirstRunDay), 0) : 0);

    AnalyticsResult result = UnityEngine.Analytics.Analytics.CustomEvent(name, annotatedEventData);

    // Copy from annotatedEventData to the dictionary of strings expected
    // by the Flurry analytics
    var flurryData = new Dictionary<string,string>();
    foreach( var pair in annotatedEventData )
    {
      flurryData.Add(pair.Key, pair.Value.ToString());
    }

    // Post Flurry
    FlurryAnalytics.Instance.LogEventWithParameters(name, flurryData);

    if (result != AnalyticsResult.Ok && !seenErrors.Contains(result)) {
      seenErrors.Add(result);

      if (IsResultSeriousError(result)) {
        Debug.LogErrorFormat("Unable to emit analytics event due to {0} (this error will not repeat)", result);
      } else {
        Debug.LogWarningFormat("Unable to emit analytics event due to {0} (this warning will not repeat)", result);
      }
    }

    if (Debug.isDebugBuild) {
      EmitToDump(name, annotatedEventData);
    }
  }

  /// <summary>
  /// Formats a Json-like structure for the event and data using a minimal amount of whitespace, with exceptions for
  /// whitespace within string data.  Dumps this data to the local data directory in a file called dump.jsonl.
  /// </summary>
  /// <param name="name"></param>
  /// <param name="annotatedEventData"></param>
  private static void EmitToDump(string name, Dictionary<string, object> annotatedEventData) {
    StringBuilder builder = new StringBuilder();
    builder.Append("{\"name\":\"" + name + "\",\"data\":{");
    bool first = true;
    foreach (KeyValuePair<string, object> pair in annotatedEventData) {
      if (pair.Value == null) { continue; }
      if (first) { first = false; }
      else { builder.Append(","); }
      builder.Append("\"" + pair.Key + "\":");
      if (pair.Value is int || pair.Value is float || pair.Value is double || pair.Value is long) {
        builder.Append(pair.Value.ToString());
      }
      else {
        builder.Append("\"" + pair.Value.ToString().Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\"", "\\\"") + "\"");
      }
    }
    builder.Append("}}");

    string line = builder.ToString().Replace('\n', ' ').Replace('\r', ' ');
    string filename = Path.Combine(Application.persistentDataPath, "dump.jsonl");
    File.AppendAllText(filename, line + "\r\n");
  }

  /// <summary>
  /// Returns true if error is considered 'serious'.
  /// </summary>
  /// <param name="result"></param>
  /// <returns></returns>
  private static bool IsResultSeriousError(AnalyticsResult result) {
    switch (result) {
    case AnalyticsResult.Ok:
    case AnalyticsResult.TooManyRequests:
      return false;
    default:
      return true;
    }
  }

  #region Event definitions
  /// <summary>
  /// Reports the reaching of new funnel state levels.
  /// </summary>
  /// <param name="funnelState"></param>
  public static void ReportFirstTimeUserFlow(Tutorial.TutorialFunnel funnelState) {
    if (funnelState > lastReportedState && Player.Shared.GetCampaignProgress() < 2) {
      const string eventName = "FirstTimeUserFlow";
      Dictionary<string, object> eventData = new Dictionary<string, object> {
        { "SubEvent", funnelState.ToString("G") }
      };

      Emit(eventName, eventData);
      lastReportedState = funnelState;
    }
  }

  /// <summary>
  /// Reports issues in FTU beyond simple percent tracking of where.
  /// </summary>
  public static void ReportFTUIssueDetail(string step) {
    const string key = "FTUIssue";
    if( Player.Shared.Plays < 2 )
    {
      Dictionary<string, object> analyticsData = new Dictionary<string, object>
      {
        { "SubEvent", step }
      };
      Emit(key, analyticsData);
    }
  }

  public static void ReportAdPresented(Ads.AdWatchReasons reason) {
    const string key = "AdPresented";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Reason", reason.ToString() },
    };
    Emit(key, analyticsData);
  }

  //Fires after inspecting the result to see if the ad was successfully watched.  
  //Fires for admob and Unity ad watches.
  public static void ReportAdWatched(Ads.AdWatchReasons reason) {
    const string key = "AdWatched";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Reason", reason.ToString() },
    };
    Emit(key, analyticsData);
  }

  public static void ReportPlayBegin(CharacterRecord[] team, Boosts boosts) {
    int totalScorePer100 = 0;
    for (int i = 0; i < team.Length; ++i) {
      CharacterRecord record = team[i];
      totalScorePer100 += record.GetScorePer100();

      string recordKey = "TeamMemberUsed";
      Dictionary<string, object> recordData = new Dictionary<string, object> {
        { "TeamMember", record.Character.name },
        { "LevelIndex", record.LevelIndex },
        { "ScorePer100", record.GetScorePer100() },
        { "IsScannedOrIsRevealed", record.IsScanned || record.IsRevealed }
      };
      Emit(recordKey, recordData);
    }

    for (int i = 0; i < Boosts.BoostNameCount; ++i) {
      BoostNames name = (BoostNames)i;
      if (!boosts.GetState(name)) { continue; }

      string boostKey = "BoostUsed";
      Dictionary<string, object> boostData = new Dictionary<string, object> {
        { "BoostName", name.ToString() },
        { "CoinCost", boosts.GetCoinCost(name) }
      };
      Emit(boostKey, boostData);
    }

    const string eventKey = "PlayBegin";
    Dictionary<string, object> eventData = new Dictionary<string, object> {
      { "TotalScorePer100", totalScorePer100 },
      { "TeamMemberCount", team.Length }
    };
    Emit(eventKey, eventData);
  }

  public static void ReportPlayComplete(PlayResult playResult) {
    string scoreCategory = string.Empty;
    int score = playResult.Record.Score;
    if (score < 1000) {
      scoreCategory = "< 1000";
    } else if (score < 5000) {
      scoreCategory = "1000 - 5000";
    } else if (score < 10000) {
      scoreCategory = "5000 - 10000";
    } else if (score < 30000) {
      scoreCategory = "10000 - 30000";
    } else if (score < 80000) {
      scoreCategory = "30000 - 80000";
    } else if (score < 120000) {
      scoreCategory = "80000 - 120000";
    } else if (score < 200000) {
      scoreCategory = "120000 - 200000";
    } else if (score < 1000000) {
      scoreCategory = "200000 - 1000000";
    } else {
      scoreCategory = "1m+";
    }

    const string eventKey = "PlayComplete";
    Dictionary<string, object> eventData = new Dictionary<string, object> {
      { "Matches", playResult.Record.Chains.DropsMatched },
      { "Score", playResult.Record.Score },
      { "PlayDuration", playResult.Record.PlayDuration },
      { "AssistsUsed", playResult.Record.TotalAssistsUsed },
      { "ScoreRange", scoreCategory },
      { "AccountExperienceGained", playResult.AccountExperienceGained.Experience.ExperienceGained },
      { "CoinsGained", playResult.After.Coins - playResult.Before.Coins }
    };
    Emit(eventKey, eventData);
  }

  public static void ReportAssistUsed(Character character) {
    const string key = "AssistUsed";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Character", character.name }
    };
    Emit(key, analyticsData);
  }

  public static void ReportGemsBought(Market.GemBuyOption option) {
    const string key = "GemsBought";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Option", option.InternalId },
      { "GemsGained", option.GemsGained }
    };
    Emit(key, analyticsData);
  }

  public static void ReportCoinsBought(Market.CoinBuyOption option) {
    const string key = "CoinsBought";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Option", "Coins" + option.CoinsGained },
      { "GemCost", option.GemCost },
      { "CoinsGained", option.CoinsGained }
    };
    Emit(key, analyticsData);
  }

  public static void ReportLivesBought(Market.LifeBuyOption option) {
    const string key = "LivesBought";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Option", "Lives" + option.LivesGained },
      { "GemCost", option.GemCost },
      { "LivesGained", option.LivesGained }
    };
    Emit(key, analyticsData);
  }

  public static void ReportJarBought(Market.JarBuyOption option, bool wasDuplicate, Character character) {
    const string key = "JarBought";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Option", option.InternalId },
      { "CoinCost", option.Cost.Currency == Currencies.Coins ? option.Cost.Count : 0 },
      { "GemCost", option.Cost.Currency == Currencies.Gems ? option.Cost.Count : 0 },
      { "WasDuplicate", wasDuplicate },
      { "Character", character.name }
    };
    Emit(key, analyticsData);
  }

  public static void ReportPremiumSlotBought(int gemCost) {
    const string key = "PremiumSlotBought";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "GemCost", gemCost }
    };
    Emit(key, analyticsData);
  }

  public static void ReportMainlineQuestSkipBought(int gemCost) {
    const string key = "MainlineQuestSkipBought";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "GemCost", gemCost }
    };
    Emit(key, analyticsData);
  }

  public static void ReportAccountLeveledUp(int levelIndex) {
    const string key = "AccountLeveledUp";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "LevelIndex", levelIndex }
    };
    Emit(key, analyticsData);
  }

  public static void ReportQuestCompleted(Quest quest) {
    const string key = "QuestTargetCompleted";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "InstanceId", quest.InstanceId ?? string.Empty },
      { "Quest", quest.name }
    };
    Emit(key, analyticsData);
  }

  public static void ReportLevelCapRaised(Character character, int coinCost, int resultingLevelCap) {
    const string key = "LevelCapRaised";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Character", character.name },
      { "CoinCost", coinCost },
      { "ResultingLevelCap", resultingLevelCap }
    };
    Emit(key, analyticsData);
  }

  public static void ReportExtendRoundTimeBought(int gemCost) {
    const string key = "ExtendRoundTimeBought";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "GemCost", gemCost.ToString() }
    };
    Emit(key, analyticsData);
  }

  public static void ReportCharacterScannedFirstTime(CharacterRecord character) {
    const string key = "CharacterScannedFirstTime";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Character", character.Character.name },
      { "IsOwned", character.IsOwned },
      { "IsNew", character.IsNew }
    };
    Emit(key, analyticsData);
  }

  public static void ReportCharacterRevealedFirstTime(CharacterRecord character) {
    const string key = "CharacterRevealedFirstTime";
    Dictionary<string, object> analyticsData = new Dictionary<string, object> {
      { "Character", character.Character.name },
      { "IsOwned", character.IsOwned },
      { "IsNew", character.IsNew }
    };
    Emit(key, analyticsData);
  }
  
  public static bool ReportSpecialOfferImpression(Market.SpecialPackBuyOption offer, bool bought, SpecialOfferDialog.ShowOrigin impressionOrigin, TimeSpan timeTillOfferEnds) {
    if( impressionOrigin == SpecialOfferDialog.ShowOrigin.Unknown ) {
      Debug.Log("SpecialOfferDialog ShowOrigin Unknown: Cancelling Analytics Call");
      return false;
    }

    const string key = "SpecialOfferImpression";
    Dictionary<string, object> analyticsData = new Dictionary<string, object>();
    analyticsData.Add("InternalId", offer.InternalId);
    analyticsData.Add("TimeTillOfferEnds", (float)timeTillOfferEnds.TotalHours);
    analyticsData.Add("Bought", bought);
    analyticsData.Add("ImpressionOrigin", impressionOrigin.ToString());
    
    Emit(key, analyticsData);
    return true;
  }
  
  public static bool ReportAnnouncementImpression(POAnnouncement announcement, bool clickThrough, int impressionCount) {
    if(announcement == null || impressionCount < 1){
        Debug.Log("AnnouncementImpression no announcement! Cancelling Analytics Call");
        return false;
    }

    const string key = "AnnouncementImpression";
    Dictionary<string, object> analyticsData = new Dictionary<string, object>();
    analyticsData.Add("CampaignId", announcement.CampaignID);
    analyticsData.Add("AnnouncementId", announcement.AnnouncementID);
    analyticsData.Add("ClickThrough", clickThrough);
    analyticsData.Add("ImpressionIndex", impressionCount);
    
    Emit(key, analyticsData);
    return true;
  }

  public static bool ReportFirstTimeNotificationPrompt(bool notificationsFullyRegistered){
    const string key = "ReportFirstTimeNotificationPrompt";
    Dictionary<string, object> analyticsData = new Dictionary<string, object>();
    analyticsData.Add("Notifications Fully Registered", notificationsFullyRegistered);

    Emit(key, analyticsData);
    return true;
  }

  public static bool ReportFirstTimeIAPDisclaimerReceived(){
    const string key = "FirstTimeIAPDisclaimerReceived";
    Dictionary<string, object> analyticsData = new Dictionary<string, object>();

    Emit(key, analyticsData);
    return true;
  }

  public static bool ReportLoveItRatingReceived(){
    const string key = "ReportLoveItRatingReceived";
    Dictionary<string, object> analyticsData = new Dictionary<string, object>();

    Emit(key, analyticsData);
    return true;
  }

  public static bool ReportNoRatingReceived(){
    const string key = "ReportNoRatingReceived";
    Dictionary<string, object> analyticsData = new Dictionary<string, object>();

    Emit(key, analyticsData);
    return true;
  }

  public static bool ReportAskMeLaterRatingReceived(){
    const string key = "ReportAskMeLaterRatingReceived";
    Dictionary<string, object> analyticsData = new Dictionary<string, object>();

    Emit(key, analyticsData);
    return true;
  }
  
  #endregion
}
