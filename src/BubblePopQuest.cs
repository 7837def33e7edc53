/*
 * Gives the quest progress equal to the bubbles popped in a play, with a localized description
 * built from the target and the timeline suffix.
 */
using UnityEngine;

[CreateAssetMenu(fileName="BubblePopQuest", menuName="Chef Club/Quest/Bubble Pop Quest",order=1100)]
public class BubblePopQuest : Quest
{
	string MainlineBubblePop = "MainlineBubblePop";
	protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
	    return playRecord.BubblesPopped;
	}

	public override string GetDescription()
	{
        return string.Format(I2.Loc.ScriptLocalization.Get(MainlineBubblePop), TargetAmount) + Suffix;
	}
}
