/*
 * Gives the quest progress equal to a play's score, and describes it with the target score and the
 * timeline suffix.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ScoreQuest", menuName = "Chef Club/Quest/Score Quest", order = 1100)]
public class ScoreQuest : Quest
{
    
    string MainlineScorePoints = "MainlineScorePoints";

    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
    {
        return playRecord.Score;
    }

    public override string GetDescription()
    {
        return string.Format(I2.Loc.ScriptLocalization.Get(MainlineScorePoints), TargetAmount) + Suffix;
    }
}
