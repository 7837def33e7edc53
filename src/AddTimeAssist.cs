using UnityEngine;

public class AddTimeAssist : BasicAssist<HighlightAssist.Level>, IAssistManaged, IAssistTrigger {
    /// Override sorting layer of doll.  Do this to make the doll appear on top or below certain things.
    /// If this string is empty, nothing will be done to the doll.
    [SerializeField]
    private string dollSortLayerOverride;
    [SerializeField]
    private float bonusDuration = 5f;

    public float BonusDuration { get { return bonusDuration; } }

    private bool waitingForTrigger;

    void IAssistManaged.End() {
        End();
    }
    public override bool CanBlockPlayFinish {
        get { return true; }
    }
    public override float CooldownDuration {
        get {
            return 15f;
        }
    }

    protected override void OnBegin() {
        base.OnBegin();

        //override sorting layer of doll
        if (!string.IsNullOrEmpty(dollSortLayerOverride)) {
            var layerID = SortingLayer.NameToID(dollSortLayerOverride); //getting the layer ID based on sprite's sorting layer name

            ChangeDollSortLayer(layerID);
        }

        // The time bonus is only applied when Trigger is called, not at begin.
        waitingForTrigger = true;
        // The view shows the bonus rounded to whole seconds, e.g. 5.4 shows 5.
        PlayMenu.Shared.ShowAddTimeView(Mathf.RoundToInt(bonusDuration));
    }

    protected override void OnUpdate() {
        base.OnUpdate();
    }

    public void Trigger(Transform pivot) {
        Play.Shared.IncreaseTimer(bonusDuration);
        waitingForTrigger = false;
    }

    protected override void OnEnd() {
        base.OnEnd();

        // Clears the shared dim reference so it is not removed again.
        PlayMenu.Shared.RemoveForegroundDim(PlayMenu.Shared.foregroundDimInstance);
        PlayMenu.Shared.foregroundDimInstance = null;
    }

    [System.Serializable]
    public class Level : BasicAssistLevel {

    }
}
