using UnityEngine;

/// Basic class that handles consuming some drops, the traditional case of an assist
public class ConsumeSomeAssist : BasicAssist<ConsumeSomeAssist.Level> {
    /// The effect to use to remove drops after choosing them. 
    [SerializeField]
    private AssistPop dropPopEffectPrefab;

    /// This assist can always block the play from finishing.
    public override bool CanBlockPlayFinish {
        get {
            return true;
        }
    }

    protected override void OnBegin() {
        Play play = Play.Shared;
        // The count comes from the current level's DropCount.
        Drop[] drops = Assist.SelectRandomDrops(CurrentLevel.DropCount);

        // With a pop effect prefab, drops are kept so the effect can shrink and pop them before
        // they go.
        play.ConsumeDrops(drops,
                          new Play.ConsumeDropsInfo() {
                              IsAssisted = true,
                              DontReleaseDrops = dropPopEffectPrefab != null
                          },
                          UserScoreChainEvent.ProviderTypes.Assist);

        // Skips the effect when no drops were picked.
        if (dropPopEffectPrefab != null && drops.Length > 0) {
            AssistPop assistPopInstance = Instantiate(dropPopEffectPrefab);
            assistPopInstance.Initialise(drops);
        }

        // Ends at once; the pop animation outlives the assist.
        End();
    }

    [System.Serializable]
    public class Level : BasicAssistLevel {
        public int DropCount;
    }
}
