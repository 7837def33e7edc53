/*
 * Gives the quest progress equal to the coins a play earned from its score, as recorded in the
 * play result.
 */
using UnityEngine;

[CreateAssetMenu(fileName="CoinQuest", menuName="Chef Club/Quest/Coin Quest",order=1100)]
public class CoinQuest : Quest
{
	string MainlineCoinCollect = "MainlineCoinCollect";
	protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
		return playResult.CoinsGainedByScore;
	}
	public override string GetDescription()
	{
	    return string.Format(I2.Loc.ScriptLocalization.Get(MainlineCoinCollect), TargetAmount) + Suffix;
	}
}
