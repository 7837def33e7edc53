/*
 * Gives the player a fixed number of drop spawns per activation. OnBegin refills dropCharges to
 * maxDropCount. Each Spawn call spends one charge to create either a copy of the override drop or
 * a chef hat drop from Play, then launches it at a position chosen by spawnMode. Ending through
 * IAssistManaged also clears the play menu's foreground dim.
 */
using UnityEngine;

public class SpawnAssist : BasicAssist<SpawnAssist.Level>, IAssistManaged, IAssistSpawn {
    public enum SpawnModes {
        Pivot,
        Fall,
        ReplaceDrop
    }

    [SerializeField]
    private SpawnModes spawnMode;
    [SerializeField]
    private int maxDropCount = 3;
    [SerializeField]
    private Drop dropTypeOverride;
    [SerializeField]
    private ParticleSystem firstTriggerEffect;

    /// <summary>
    /// Spawns left in the current activation, counting down from maxDropCount to zero.
    /// </summary>
    private int dropCharges;

    void IAssistManaged.End() {
        End();

        PlayMenu.Shared.RemoveForegroundDim(PlayMenu.Shared.foregroundDimInstance);
        PlayMenu.Shared.foregroundDimInstance = null;
    }

    public int MaxDropCount { get { return maxDropCount; } }
    public SpawnModes SpawnMode { get { return spawnMode; } }

    public override bool CanBlockPlayFinish {
        get { return true; }
    }

    protected override void OnBegin() {
        base.OnBegin();
        dropCharges = maxDropCount;
    }

    public void Spawn(Transform pivot) {
        // With no charges left the call is ignored. With maxDropCount 3, the fourth Spawn after a
        // begin does nothing.
        if (dropCharges == 0) {
            return;
        }

        // Charges still equal the maximum only before the first spawn since OnBegin, so the effect
        // plays once per activation.
        if (dropCharges == maxDropCount && firstTriggerEffect != null) {
            firstTriggerEffect.Play();
        }

        dropCharges--;

        Drop drop = null;
        // An override prefab is copied, parented under Play, registered and activated by hand.
        if (dropTypeOverride != null) {
            drop = Instantiate<Drop>(dropTypeOverride);
            Hierarchy.ChangeParent(drop, Play.Shared, false);
            Play.Shared.RegisterDrop(drop);
            drop.gameObject.SetActive(true);
        }
        else {
            drop = Play.Shared.CreateAssistChefHat();
        }
        Vector3 spawnPosition = Vector3.zero;

        switch (spawnMode) {
        case SpawnModes.Pivot:
            spawnPosition = pivot.position;
            break;
        case SpawnModes.Fall:
            spawnPosition = Play.Shared.GetRandomSpawnPosition();
            break;
        case SpawnModes.ReplaceDrop: {
                Drop targetDrop = null;
                // Tries up to ten random board drops, skipping any not eligible for matching and
                // any existing chef hat drop.
                for (int i = 0; i < 10; i++) {
                    var randomBoardDrop = Play.Shared.GetDrop(Random.Range(0, Play.Shared.DropCount));
                    if (!randomBoardDrop.IsEligibleForMatching) {
                        continue;
                    }
                    if (randomBoardDrop is ChefHatDrop) {
                        continue;
                    }
                    targetDrop = randomBoardDrop;
                    break;
                }

                // If all ten tries fail, the spawn position stays at the origin and no board drop
                // is released.
                if (targetDrop != null) {
                    spawnPosition = targetDrop.transform.position;
                    Play.Shared.ReleaseDrop(targetDrop);
                }
            }
            break;
        }

        // Every path launches the new drop, including a ReplaceDrop search that found nothing.
        Play.Shared.LaunchDrop(drop, spawnPosition);
    }

    [System.Serializable]
    public class Level : BasicAssistLevel {

    }
}
