/*
 * Animates a chef hat pop: the last drop, where ChefHatDrop puts itself, is scaled along
 * hatScaleCurve while the others pop in turn. Each drop the timeline reaches goes to
 * PlayParticles, which plays the shared particles at the hat or spawns a silent ChainPop for any
 * other drop. Release, collision and self-destruction come from DropConsumeEffect through
 * base.LateUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChefHatDropPop : DropConsumeEffect
{
    [SerializeField] private float hatSuckDuration = 0.3f;
    [SerializeField] private ParticleSystem[] popParticles;
    [SerializeField] private ChainPop chainPopPrefab;
    [SerializeField] private ChainPop chainPopSubstantialPrefab;
    [SerializeField] private AnimationCurve hatScaleCurve;
    [SerializeField] private AudioClip hatPopSound;
    [SerializeField] private AudioClip popSound;
    [SerializeField] private AudioClip[] celebrateSounds;
    private int animatedDrops;
    private Vector3 initialHatScale;

    public void Initialise(Drop[] chefHatDrops)
    {
        base.Initialise(chefHatDrops);
        // This puts back the array as passed, so the order here ignores reversePopOrder, while
        // delayRange was already computed by the base.
        this.drops = chefHatDrops;
        this.animatedDrops = 0;
        this.initialHatScale = Vector3.one;
        var drops = this.drops.ToList();
        for (int i = 0; i < drops.Count; i++)
        {
            if (drops[i] is ChefHatDrop)
            {
                Drop hat = drops[i];
                Drop first = drops[0];
                drops[0] = hat;
                drops[i] = first;
            }
        }
    }

    public void Initialise(Drop chefHatDrop)
    {
        this.animatedDrops = 0;
        this.initialHatScale = Vector3.one;
        base.Initialise(chefHatDrop);
        var drops = this.drops.ToList();
        for (int i = 0; i < drops.Count; i++)
        {
            if (drops[i] is ChefHatDrop)
            {
                Drop hat = drops[i];
                Drop first = drops[0];
                drops[0] = hat;
                drops[i] = first;
            }
        }
    }

    public void LateUpdate()
    {
        Drop drop1 = drops[drops.Length - 1];
        
        for(int i = 0;  i < drops.Length; i++)
        {
            Drop drop = drops[i];
            if (drop != null)
            {
                Transform visualsTransform = drop.GetVisualsTransform();
                // Only the last drop is scaled, over its pop delay plus duration. With delayBase
                // 0, delayRange 0.4 and duration 0.5 the curve runs over 0.9 s, so at 0.45 s it is
                // read at 0.5.
                if (i < drops.Length - 1)
                {
                    continue;
                }
				float popDuration = GetPopDelay(i) + duration;
                visualsTransform.localScale = initialHatScale * hatScaleCurve.Evaluate(Mathf.Clamp01(TimeSinceInitialise / popDuration));
            }
        }

        int count = GetTriggeredCount(PopEvents.PopDuring);
		// animatedDrops counts drops already started, so each drop begins once however many frames
		// pass, and several may start in one frame.
		while (animatedDrops < count)
        {
            Drop drop = drops[animatedDrops];
            drop.ChangeChainState(Doll.ChainStates.PopStarted);
            StartCoroutine(PlayParticles(drop));
			animatedDrops++;
        }
        // Unity calls this class's LateUpdate, which hides the base one, so the base must be
        // called here to freeze and release drops and destroy the effect.
        base.LateUpdate();
    }

    public void PlaySounds()
    {
        // Needs a non-empty celebrateSounds array.
        SoundPlayer.Play(hatPopSound);
        SoundPlayer.Play(popSound);
        SoundPlayer.Play(celebrateSounds[Random.Range(0, celebrateSounds.Length)]);
    }

    IEnumerator PlayParticles(Drop drop)
    {
        if (drop is ChefHatDrop)
        {
            for (int i = 0; i < popParticles.Length; i++)
            {
                // The serialized particle systems are moved and replayed, not copied.
                popParticles[i].transform.position = drop.transform.position;
                popParticles[i].Play();
            }

            drop.gameObject.SetActive(false);
        }
        else
        {
            yield return null; // wait to ensure drop has been released from chefHat before creating new chainPop
            var consumeEffect = Instantiate(chainPopPrefab);
            // Sound is off because PlaySounds covers the whole pop.
            consumeEffect.disableSound = true;
            consumeEffect.Initialise(drop);
            // The ChainPop takes the drop over: its slot here is cleared so only the ChainPop
            // releases it to the pool.
            drops[System.Array.IndexOf(drops, drop)] = null;
        }
    }
}
