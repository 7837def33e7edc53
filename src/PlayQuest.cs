/*
 * Gives one point of progress for each completed play, and describes the quest with a single-game
 * text or a multi-game text that includes the target.
 */
using UnityEngine;

[CreateAssetMenu(fileName="PlayQuest", menuName="Chef Club/Quest/Play Quest",order=1100)]
public class PlayQuest : Quest
{

private string singleGame = "MainlinePlaySingleGame";
private string multiGame = "MainlinePlayMultipleGames";

	/// <summary>
	/// Each play is worth exactly 1. On an incremental quest the count therefore grows by one per
	/// game, while a non-incremental quest stays at 1.
	/// </summary>
	protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
		return 1;
	}
	public override string GetDescription()
	{
        if (TargetAmount == 1)
        {
            return I2.Loc.ScriptLocalization.Get(singleGame) + Suffix;
        }
        else
            return string.Format(I2.Loc.ScriptLocalization.Get(multiGame), TargetAmount) + Suffix;
    }
}
