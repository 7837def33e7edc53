/*
 * Gives one point of progress for a play whose team has at least a configured number of members,
 * and picks one of four description texts by whether the size and the target are each one.
 */
using UnityEngine;

[CreateAssetMenu(fileName="PlayWithTeamSizeQuest", menuName="Chef Club/Quest/Play With Team Size Quest",order=1100)]
public class PlayWithTeamSizeQuest : Quest
{
    /// <summary>
    /// Minimum team size, read from the length of the before snapshot's team experience array.
    /// </summary>
    [SerializeField] private int minimumTeamSize;

    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
        // Each play is worth either 1 or 0, so only an incremental quest can count more than one
        // qualifying game.
        return playResult.Before.TeamExperiences.Length >= this.minimumTeamSize ? 1 : 0;
    }
    public override string GetDescription()
	{
        string oneMemberOneGame     = "MainlineTeamSizeOneSingleGame";
        string manyMembersOneGame   = "MainlineTeamSizeMultiOneGame";
        string oneMemberManyGames   = "MainlineTeamSizeOneMultiGame";
        string manyMembersManyGames = "MainlineTeamSizeMultiMultiGame";
        
        // The branches cover every combination of size being 1 or not and target being 1 or not. A
        // size of 3 with a target of 5 reaches the last branch, which formats the size first and
        // the target second.
        if (this.minimumTeamSize == 1 && TargetAmount == 1)
        {
            return string.Format(I2.Loc.ScriptLocalization.Get(oneMemberOneGame)) + Suffix;
        } else if (this.minimumTeamSize != 1 && TargetAmount == 1) {
            return string.Format(I2.Loc.ScriptLocalization.Get(manyMembersOneGame), this.minimumTeamSize) + Suffix;
        } else if (this.minimumTeamSize == 1 && TargetAmount != 1) {
            return string.Format(I2.Loc.ScriptLocalization.Get(oneMemberManyGames), TargetAmount) + Suffix;
        } else
            return string.Format(I2.Loc.ScriptLocalization.Get(manyMembersManyGames), this.minimumTeamSize, TargetAmount) + Suffix;
    }
}
