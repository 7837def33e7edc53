/*
 * Tracks the player's account level as a 1-based number, starting at level 1.
 */
using UnityEngine;

public class ReachLevelQuest
  : Quest
{
    string MainlineReachLevel = "MainlineReachLevel";
    public override int GetInitialProgress()
    {
        return 1;
    }
    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
    {
        // Converts the 0-based account level index after the play into a level number, so index 4
        // gives progress 5.
        return playResult.After.AccountLevelIndex + 1;
    }
    public override string GetDescription()
    {
        return string.Format(I2.Loc.ScriptLocalization.Get(MainlineReachLevel), TargetAmount);
     }
}
