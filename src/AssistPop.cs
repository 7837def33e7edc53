using UnityEngine;

/// Pops the drops underneath
public class AssistPop : DropConsumeEffect {
    /// Effect played on pop.
    [SerializeField]
    private ParticleSystem[] popParticles;
    /// Sound played on pop.
    [SerializeField]
    private AudioClip popSound;
    /// Sound played on last drop.
    [SerializeField]
    private AudioClip[] celebrateSounds;
    /// The number of drop that have been "animated"
    private int animatedDrops;

    /// Initalises the component with an array of drops.
    public void Initialise(Drop[] _drops) {
        base.Initialise(_drops);
        animatedDrops = 0;
    }

    public void Initialise(Drop drop) {
        base.Initialise(drop);
        animatedDrops = 0;
    }

    public void LateUpdate() {
        // prevT is the time at the start of this frame, so the lerp below covers only the slice of
        // the curve that elapsed this frame.
        float prevT = TimeSinceInitialise - Time.deltaTime;
        float t = TimeSinceInitialise;

        //animate all sized drops
        for (int i = 0; i < drops.Length; i++) {
            Drop drop = drops[i];

            if (drop == null) {
                continue;
            }

            Transform visualsTransform = drop.GetVisualsTransform();

            float prevPowerInLerpSize = GetLerp_PowerIn(prevT, t, GetPopDelay(i), duration, 2f);

            // Lerping from the current scale rather than a stored start makes each frame's step
            // compound, shrinking toward zero without keeping the original size.
            visualsTransform.localScale = Vector3.Lerp(visualsTransform.localScale, Vector3.zero, prevPowerInLerpSize);
        }

        //animate all popped drops
        int animeEventCount = GetTriggeredCount(PopEvents.PopDuring);
        // animatedDrops persists across frames, so each pop event fires once even when several
        // trigger in one frame.
        for (; animatedDrops < animeEventCount; animatedDrops++) {
            Drop drop = drops[animatedDrops];

            if (drop != null) {
                drop.ChangeChainState(Doll.ChainStates.PopStarted);
                SoundPlayer.Play(popSound, 1);

                for (int i = 0; i < popParticles.Length; i++) {
                    popParticles[i].transform.position = drop.transform.position;
                    popParticles[i].Play();
                }
            }

            // Only the last drop in the array turns gravity back on, stops the particles and plays
            // a celebration sound, even if that slot is null.
            if (animatedDrops == drops.Length - 1) {
                Play.Shared.GravityOn();
                consumeDelay = 0.03f;

                for (int i = 0; i < popParticles.Length; i++) {
                    popParticles[i].Stop();
                }
                SoundPlayer.Play(celebrateSounds[Random.Range(0, celebrateSounds.Length)], 1);
            }
        }
        // Runs after the per-drop work so the base class sees this frame's state changes.
        base.LateUpdate();
    }
}
