/*
 * Starts the chain highlighter's search at begin. Once the highlighter reports it is no longer
 * active, it clears the foreground dim and ends.
 */
using UnityEngine;

public class HighlightAssist : BasicAssist<HighlightAssist.Level> {
    [SerializeField]
    private ChainHighlighter highlighter;

    public override bool CanBlockPlayFinish {
        get { return true; }
    }

    protected override void OnBegin() {
        highlighter.BeginSearching();
        base.OnBegin();
    }

    protected override void OnUpdate() {
        base.OnUpdate();

        // Checked on every update after the base step, so the assist lasts exactly as long as the
        // highlighter's search.
        if (!highlighter.IsActive) {
            PlayMenu.Shared.RemoveForegroundDim(PlayMenu.Shared.foregroundDimInstance);
            PlayMenu.Shared.foregroundDimInstance = null;
            End();
        }
    }

    [System.Serializable]
    public class Level : BasicAssistLevel {

    }
}
