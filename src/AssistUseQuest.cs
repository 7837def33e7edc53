/*
 * Gives the quest progress equal to the total assists used in a play, and builds its description
 * from one of two localized texts, chosen by whether the target is exactly one.
 */
using UnityEngine;

[CreateAssetMenu(fileName="AssistUseQuest", menuName="Chef Club/Quest/Assist Use Quest",order=1100)]
public class AssistUseQuest : Quest
{

	string MainlineAssistUseSingle = "MainlineAssistUseSingle";
	string MainlineAssistUseMulti  = "MainlineAssistUseMulti";

	/// <summary>
	/// Returns the play's total assist count as this play's progress. Whether that adds up over
	/// games or replaces earlier progress depends on the base quest's incremental flag.
	/// </summary>
	protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
	    return playRecord.TotalAssistsUsed;
	}
	public override string GetDescription()
	{
	    if (TargetAmount == 1)
        {
        	return string.Format(I2.Loc.ScriptLocalization.Get(MainlineAssistUseSingle) + Suffix);
        } else
            return string.Format(I2.Loc.ScriptLocalization.Get(MainlineAssistUseMulti), TargetAmount) + Suffix;
	}
}
