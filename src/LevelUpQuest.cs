/*
 * Counts the team levels gained in a play by comparing each member's level index before and after
 * the play.
 */
using UnityEngine;

[CreateAssetMenu(fileName="LevelUpQuest", menuName="Chef Club/Quest/Level Up Quest",order=1100)]
public class LevelUpQuest : Quest
{

  string MainlineLevelUp = "MainlineLevelUp";
  /// <summary>
  /// Sums the after-minus-before difference for each slot of the before snapshot. Levels of [2,5]
  /// before and [3,6] after give a progress of 2. A play with no level-ups gives 0, and the base
  /// quest ignores a progress of 0.
  /// </summary>
  protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
  {
      int result = 0;
      for (int i = 0; i < playResult.Before.TeamLevelIndices.Length; ++i)
      {
          result += playResult.After.TeamLevelIndices[i] - playResult.Before.TeamLevelIndices[i];
      }
      return result;
  }

  public override string GetDescription()
  {
      return string.Format(I2.Loc.ScriptLocalization.Get(MainlineLevelUp),  TargetAmount) + Suffix;
  }
}
