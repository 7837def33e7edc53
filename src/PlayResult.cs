/*
 * Gathers everything one play produced: its score and record, experience and coin gains, quest
 * outcomes, and before and after snapshots. Quests read these snapshots to work out their
 * progress.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayResult
{
  public PlayRecord             Record;

  public int                    Score;
  public Player.RecordScoreResult ScoreResult;

  public AccountExperienceGainResult AccountExperienceGained;
  public ExperienceGainResult[] TeamExperienceGained;
  public ExperienceGainResult[] TeamExperienceGainedByScan;
  public int                    CoinsGainedByScore;


  public QuestResult DailyQuest;
  public QuestResult MainlineQuest;

  /// <summary>
  /// These snapshots are compared by level-based quests. Level-up progress is the after value minus
  /// the before value. Team size and veteran level come from the before value alone.
  /// </summary>
  public PlayResultOperand Before;
  public PlayResultOperand BeforeScanExperience;
  public PlayResultOperand After;
}
