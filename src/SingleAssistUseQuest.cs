/*
 * Measures the most assists any single team member used in a play, as opposed to a team-wide
 * total.
 */
using UnityEngine;

public class SingleAssistUseQuest
  : Quest
{

		string MainlineUseAssist = "MainlineUseAssist";

    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
    {
        int result = 0;
        // Keeps the highest per-member count. Counts of 2, 5 and 1 give 5, and a team with no
        // members gives 0.
        for (int i = 0; i < playRecord.TeamMemberCount; ++i)
        {
            result = Mathf.Max(playRecord.GetAssistsUsed(i), result);
        }
        return result;
    }
    public override string GetDescription()
    {
        return string.Format(I2.Loc.ScriptLocalization.Get(MainlineUseAssist), TargetAmount) + Suffix;
    }
}
