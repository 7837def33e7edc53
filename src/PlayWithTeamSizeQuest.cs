using UnityEngine;

[CreateAssetMenu(fileName="PlayWithTeamSizeQuest", menuName="Chef Club/Quest/Play With Team Size Quest",order=1100)]
public class PlayWithTeamSizeQuest : Quest
{
    [SerializeField] private int minimumTeamSize;

    /// <summary>
    /// Scores 1 if the team size before the play reached the minimum, otherwise 0.
    /// </summary>
    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
	{
        return playResult.Before.TeamExperiences.Length >= this.minimumTeamSize ? 1 : 0;
    }
    public override string GetDescription()
	{
        string one  = "MainlineTeamSizeOneSingleGame";
        string two  = "MainlineTeamSizeMultiOneGame";
        string three= "MainlineTeamSizeOneMultiGame";
        string four = "MainlineTeamSizeMultiMultiGame";
        
        // There are four texts, one for each mix of team size and target being 1 or more than 1.
        // Only the last one takes both numbers, size first.
        if (this.minimumTeamSize == 1 && TargetAmount == 1)
        {
            return string.Format(I2.Loc.ScriptLocalization.Get(one)) + Suffix;
        } else if (this.minimumTeamSize != 1 && TargetAmount == 1) {
            return string.Format(I2.Loc.ScriptLocalization.Get(two), this.minimumTeamSize) + Suffix;
        } else if (this.minimumTeamSize == 1 && TargetAmount != 1) {
            return string.Format(I2.Loc.ScriptLocalization.Get(three), TargetAmount) + Suffix;
        } else
            return string.Format(I2.Loc.ScriptLocalization.Get(four), this.minimumTeamSize, TargetAmount) + Suffix;
    }
}
