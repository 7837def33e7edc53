/*
 * Reports the highest 1-based level any team member had before the play, for quests that require a
 * member of a given level.
 */
using UnityEngine;

public class VeteranQuest
  : Quest
{
		string MainlineVeteran = "MainlineVeteran";
    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
    {
        int result = 0;
        // Uses before-play levels only, so a level reached during this play counts only from the
        // next play. Indices of [1, 4] give progress 5, and an empty team gives 0.
        for (int i = 0; i < playResult.Before.TeamLevelIndices.Length; ++i)
        {
            result = Mathf.Max(playResult.Before.TeamLevelIndices[i] + 1, result);
        }
        return result;
    }

    public override string GetDescription()
    {
        return string.Format(I2.Loc.ScriptLocalization.Get(MainlineVeteran), TargetAmount);
    }
}
