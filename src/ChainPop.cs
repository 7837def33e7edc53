/*
 * Pops drops with sound and particles on top of the timing, collision and release handling
 * inherited from DropConsumeEffect. Each Initialise starts a coroutine that, after a delay, marks
 * drops as popping, spawns particle copies at each one and hides it; the base class later returns
 * the hidden drops to play.
 */
using System.Collections;
using UnityEngine;

public class ChainPop : DropConsumeEffect
{

	[SerializeField] private AudioClip popSound;
	[SerializeField] private AudioClip[] celebrateSounds;
	[SerializeField] private AudioClip[] linkSounds;
	public ParticleSystem[] popParticles;

	private int animatedDrops;	
	public bool disableSound;
	public void Initialise(Drop _drop)
	{
		base.Initialise(_drop);
		animatedDrops = 0;
		StartCoroutine(PlayParticles(_drop, delay));
		// Each further single-drop call on the same instance starts 0.125 s after the one before:
		// 0, then 0.125, then 0.25.
		delay += 0.125f;
	}

	public void Initialise(Drop[] _drops)
	{
		base.Initialise(_drops);
		animatedDrops = 0;
		StartCoroutine(PlayParticles(_drops, delay));
	}

	IEnumerator PlayParticles(Drop drop, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (drop != null)
		{
			drop.ChangeChainState(Doll.ChainStates.PopStarted);
			if (!disableSound)
			{
				SoundPlayer.Play(popSound);
			}
			for (int i = 0; i < popParticles.Length; i++)
			{
				var particles = Instantiate(popParticles[i]);
				particles.gameObject.transform.position = drop.transform.position;
				particles.Play();
				// Each copy is destroyed 0.1 s before its particle system's duration ends.
				Destroy(particles.gameObject, particles.duration - 0.1f);
			}
			// animatedDrops is reset to 0 in Initialise, so for a one-drop effect this is 0 == 0
			// and the celebrate sound plays.
			if (animatedDrops == drops.Length - 1)
			{
                if (!disableSound)
				    SoundPlayer.Play(celebrateSounds[Random.Range(0, celebrateSounds.Length)]);
			}
			drop.gameObject.SetActive(false);
		}
	}


    IEnumerator PlayParticles(Drop[] drops, float delay)
	{
		yield return new WaitForSeconds(delay);
        // idx also counts null slots, so the celebrate sound goes with the last array slot.
        int idx = 0;
		foreach (var drop in drops)
		{
			if (drop != null)
			{
				drop.ChangeChainState(Doll.ChainStates.PopStarted);
				if (!disableSound)
				{
					SoundPlayer.Play(popSound);
				}

				for (int i = 0; i < popParticles.Length; i++)
				{
					var particles = Instantiate(popParticles[i]);
					particles.gameObject.transform.position = drop.transform.position;
					particles.Play();
					Destroy(particles.gameObject, particles.duration - 0.1f);
				}
				if (idx == drops.Length - 1)
				{
                    if (!disableSound)
                        SoundPlayer.Play(celebrateSounds[Random.Range(0, celebrateSounds.Length)]);
				}

                drop.gameObject.SetActive(false);   
			}
            idx++;
                
        }
    } 

	protected override void ReleaseDrop(Drop drop)
	{
		base.ReleaseDrop(drop);
    }

	private void PlayLinkSound(int linkIndex)
	{

		if (linkSounds.Length == 0)
		{
			SoundPlayer.Play(popSound);
			return;
		}
		// Link sounds cycle: with three clips, link 4 uses clip 1.
		int index = linkIndex % linkSounds.Length;
		if (linkSounds.Length >= 0)
		{
			SoundPlayer.Play(linkSounds[index]);
		}
	}
}
