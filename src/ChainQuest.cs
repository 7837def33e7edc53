/*
 * Counts the chains in a play whose length is at least a configured minimum, and describes the
 * quest with the target and the minimum length.
 */
using UnityEngine;

[CreateAssetMenu(fileName="ChainQuest", menuName="Chef Club/Quest/Chain Quest",order=1100)]
public class ChainQuest : Quest
{
	string MainlineSingleChainShopkins = "MainlineSingleChainShopkins";
	string MainlineMultiChainShopkins  = "MainlineMultiChainShopkins";

	/// <summary>
	/// Shortest chain length that counts. It is set on the asset and is also shown in the
	/// description.
	/// </summary>
	[SerializeField] private int minimumLength;

	/// <summary>
	/// Adds up the per-length chain counts from the minimum through the longest chain. With a
	/// minimum of 4 and a longest chain of 6, the counts for lengths 4, 5 and 6 are summed. If the
	/// minimum is above the longest chain, the loop does not run and the result is 0.
	/// </summary>
	protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
	    int result = 0;
	    for (int i = this.minimumLength; i <= playRecord.Chains.LongestChain; ++i)
	    {
	        result += playRecord.Chains.GetChainsWithLength(i);
	    }
	    return result;
	}

	public override string GetDescription()
	{
	    if (this.TargetAmount == 1)
        {
        	return string.Format(I2.Loc.ScriptLocalization.Get(MainlineSingleChainShopkins), this.minimumLength) + Suffix;
        } else
            return string.Format(I2.Loc.ScriptLocalization.Get(MainlineMultiChainShopkins) , TargetAmount, minimumLength) + Suffix;
	}
}
