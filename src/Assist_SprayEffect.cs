/*
 * Enables spray emission for sprayDuration seconds, starting triggerDelay seconds after the
 * SweepAssist begins running; emission is off from Awake, and triggerTime returns to -1 when the
 * assist stops.
 */
using UnityEngine;

public class Assist_SprayEffect : MonoBehaviour
{
	[ SerializeField ] SweepAssist assist;
	[ SerializeField ] float triggerDelay;

	[ SerializeField ] ParticleSystem[] sprayParticles;
	[ SerializeField ] float sprayDuration = 1f;
	
	float triggerTime = -1;

	public void Awake()
	{
		for ( int i = 0; i < sprayParticles.Length; i++ )
		{
			ParticleSystem particle = sprayParticles[i];
			var emission = particle.emission;
			emission.enabled = false;
		}
	}
	
	public void Update()
	{
		if ( assist.IsRunning )
		{
			// -1 means not armed, so the start time is set only once per run.
			if ( triggerTime == -1 )
			{
				triggerTime = Time.time + triggerDelay;
			}
		}
		else
		{
			if ( triggerTime >= 0 )
			{
				triggerTime = -1;
			}
		}

		for ( int i = 0; i < sprayParticles.Length; i++ )
		{
			ParticleSystem particle = sprayParticles[i];
			var emission = particle.emission;
			// Example: assist starts at 10 with triggerDelay 0.5 and sprayDuration 1, so emission
			// runs from 10.5 until just before 11.5.
			emission.enabled = (Time.time >= triggerTime && Time.time < triggerTime + sprayDuration);
		}
	}
}
