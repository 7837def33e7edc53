/*
 * Counts the team members of a configured rarity in a play. The description picks one of four
 * texts by whether the target is one and whether the rarity's name starts with a vowel.
 */
using UnityEngine;

public class TeamRarityQuest
  : Quest
{
    [SerializeField]
    private Rarity rarity;

	  string MainlineTeamRaritySingle = "MainlineTeamRaritySingle";
		string MainlineTeamRarityAnSingle = "MainlineTeamRarityAnSingle";
		string MainlineTeamRarityMulti = "MainlineTeamRarityMulti";
		string MainlineTeamRarityAnMulti = "MainlineTeamRarityAnMulti";


    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
    {
        int result = 0;
        // Each member whose rarity equals the configured one adds 1. For example, two matching
        // members out of four give a progress of 2.
        for (int i = 0; i < playRecord.TeamMemberCount; ++i)
        {
            if (playRecord.GetTeamMember(i).Rarity == this.rarity)
                ++result;
        }
        return result;
    }
    public override string GetDescription()
    {
        // Like the other texts, the multi-member variants get the rarity name first and the target
        // second as format arguments.
        if (TargetAmount == 1)
        {
            if(StartsWithVowel(rarity.DisplayName))
                return string.Format(I2.Loc.ScriptLocalization.Get(MainlineTeamRarityAnSingle), rarity.DisplayName) + Suffix;
            else
                return string.Format(I2.Loc.ScriptLocalization.Get(MainlineTeamRaritySingle), rarity.DisplayName) + Suffix;
        }
        else
            if(StartsWithVowel(rarity.DisplayName))
                return string.Format(I2.Loc.ScriptLocalization.Get(MainlineTeamRarityAnMulti), rarity.DisplayName, TargetAmount) + Suffix;
            else
                return string.Format(I2.Loc.ScriptLocalization.Get(MainlineTeamRarityMulti), rarity.DisplayName, TargetAmount) + Suffix;
    }
}
