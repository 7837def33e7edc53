/*
 * Gives 1 progress for a play in which the time was extended and 0 otherwise, and describes the
 * quest with a single or multiple text chosen by the target.
 */
using UnityEngine;

public class TimeExtendQuest
  : Quest
{
  string MainlineTimeExtendSingle = "MainlineTimeExtendSingle";
  string MainlineTimeExtendMulti = "MainlineTimeExtendMulti";


    protected override int? GetProgressByPlay(PlayRecord playRecord, PlayResult playResult)
    {
        // A play earns at most 1, however many extensions happened in it.
        return playRecord.DidExtendTime ? 1 : 0;
    }

    public override string GetDescription()
    {
        if (TargetAmount == 1)
        {
            return I2.Loc.ScriptLocalization.Get(MainlineTimeExtendSingle);
        } else
            return string.Format(I2.Loc.ScriptLocalization.Get(MainlineTimeExtendMulti), TargetAmount);
    }
}
