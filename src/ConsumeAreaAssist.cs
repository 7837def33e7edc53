/*
 * Consumes every drop that Assist.GetDropsInArea finds in the configured area, at the size set by
 * the current level, as an assisted score event. The assist then ends within the same call.
 */
using UnityEngine;

public class ConsumeAreaAssist : BasicAssist<ConsumeAreaAssist.Level> {
    [SerializeField]
    private AssistPop dropPopEffectPrefab;
    [SerializeField]
    private PlayEnvironment.Areas area;

    public override bool CanBlockPlayFinish {
        get {
            return true;
        }
    }

    protected override void OnBegin() {
        Play play = Play.Shared;
        Drop[] drops = Assist.GetDropsInArea(area, CurrentLevel.Sizes);
        play.ConsumeDrops(drops, new Play.ConsumeDropsInfo() {
            IsAssisted = true,
            DontReleaseDrops = dropPopEffectPrefab != null
        }, UserScoreChainEvent.ProviderTypes.Assist);

        // Drops are flagged not to be released exactly when a pop effect prefab is set. The effect
        // is created only for a non-empty selection and animates those drops.
        if (dropPopEffectPrefab != null && drops.Length > 0) {
            AssistPop assistPopInstance = Instantiate(dropPopEffectPrefab);
            assistPopInstance.Initialise(drops);
        }

        End();
    }

    [System.Serializable]
    public class Level : BasicAssistLevel {
        /// <summary>
        /// The area size used at this level.
        /// </summary>
        public PlayEnvironment.AreaSizes Sizes;
    }
}
