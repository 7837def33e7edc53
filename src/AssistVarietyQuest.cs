/*
 * Counts how many different team members used at least one assist during a play, and reports that
 * count as the quest's progress.
 */
using UnityEngine;

[CreateAssetMenu(fileName="AssistVarietyQuest", menuName="Chef Club/Quest/Assist Variety Quest",order=1100)]
public class AssistVarietyQuest : Quest
{
		
	string MainlineAssistVariety = "MainlineAssistVariety";
	/// <summary>
	/// A member who used several assists still counts once. For example, assist uses of 3, 0 and 1
	/// across three members give a progress of 2.
	/// </summary>
	protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
		int result = 0;
	    for (int i = 0; i < playRecord.TeamMemberCount; ++i)
	    {
	        if (playRecord.GetAssistsUsed(i) > 0)
	            ++result;
	    }
	    return result;
	}
	public override string GetDescription()
	{
	    return string.Format(I2.Loc.ScriptLocalization.Get(MainlineAssistVariety), TargetAmount);
	}
}
