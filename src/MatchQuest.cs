/*
 * Gives the quest progress equal to the drops matched in a play's chains.
 */
using UnityEngine;

[CreateAssetMenu(fileName="MatchQuest", menuName="Chef Club/Quest/Match Quest",order=1100)]
public class MatchQuest : Quest
{
	string MainlineShopkinPop = "MainlineShopkinPop";
	protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
	    return playRecord.Chains.DropsMatched;
	}
	public override string GetDescription()
	{
	    return string.Format(I2.Loc.ScriptLocalization.Get(MainlineShopkinPop), TargetAmount) + Suffix;
	}
}
