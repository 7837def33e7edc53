/*
 * A timed assist that asks Play for a drop type override at begin and removes it at end, without
 * pausing time or blocking play from finishing. OnUpdate counts the configured duration down in
 * frame time and ends the assist at zero. Trigger only shows the buff timer and clears the
 * foreground dim.
 */
using UnityEngine;

public class DropModifierAssist : BasicAssist<HighlightAssist.Level>, IAssistManaged, IAssistTrigger {
    [SerializeField]
    private int overrideTypeId = -1;
    [SerializeField]
    private float duration = 10f;
    [SerializeField]
    private Color tintColor = Color.red;
    [SerializeField]
    private float tintInDuration = 0.5f;
    [SerializeField]
    private float tintOutDuration = 0.5f;

    public float Duration { get { return duration; } }

    private float durationRemaining;
    private int typeId = -1;
    private ColorStack.Instance tintInstance;

    /// <summary>
    /// Ending through IAssistManaged has no effect; only the countdown in OnUpdate ends this
    /// assist.
    /// </summary>
    void IAssistManaged.End() {

    }

    public override bool CanBlockPlayFinish {
        get { return false; }
    }
    public override bool PausesTime {
        get {
            return false;
        }
    }

    protected override void OnBegin() {
        typeId = Play.Shared.CreateDropTypeOverride(overrideTypeId);
        // The countdown is reset on each begin, so a restarted assist runs its full duration.
        durationRemaining = duration;
        base.OnBegin();

    }

    protected override void OnUpdate() {
        durationRemaining -= Time.deltaTime;
        if (durationRemaining <= 0) {
            End();
        }
        base.OnUpdate();
    }

    protected override void OnEnd() {
        // typeId is passed by reference, so the removal call can update the stored id.
        Play.Shared.RemoveDropTypeOverride(ref typeId);
        tintInstance = null;
        base.OnEnd();
    }

    public void Trigger(Transform pivot) {
        PlayMenu.Shared.ShowBuffTimer(duration, TimerViewBuff.BuffIcon.rainbow);

        PlayMenu.Shared.RemoveForegroundDim(PlayMenu.Shared.foregroundDimInstance);
        PlayMenu.Shared.foregroundDimInstance = null;
    }


    [System.Serializable]
    public class Level : BasicAssistLevel {

    }
}
