/*
 * An assist with a serialized cooldown that never blocks play from finishing. On begin it clears
 * the play menu's foreground dim and ends at once.
 */
using UnityEngine;

public class DoNothingAssist : Assist {
    [SerializeField]
    private float cooldownDuration;

    public override bool CanBlockPlayFinish {
        get { return false; }
    }

    public override float CooldownDuration {
        get { return cooldownDuration; }
    }
    protected override void OnBegin() {
        PlayMenu.Shared.RemoveForegroundDim(PlayMenu.Shared.foregroundDimInstance);
        PlayMenu.Shared.foregroundDimInstance = null;
        End();
    }
}
