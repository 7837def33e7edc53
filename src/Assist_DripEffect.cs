/*
 * Animates drips tied to a SweepAssist: while the assist runs, a stage machine moves from Waiting
 * through Splating to Dripping, and returns to None when it stops. SetStage shows or hides the
 * nine-slice sprites, hands their colliders to the assist only during Dripping, and bursts splat
 * particles on entering Dripping. Update resizes each drip's RectTransform every frame from its
 * stored rest layout, first scaling it in during the splat time and then stretching it by
 * SizeDelta.
 */
using System;

using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class Assist_DripEffect : MonoBehaviour
{
	[ Serializable ]
	public struct DripData
	{
		public SpriteRenderer9Slice NineSlice;
		public Collider2D[] Colliders;
		public float Delay;
		public float Duration;
		public Vector2 SizeDelta;

		/// <summary>
		/// Rest layout captured in Awake; every frame's offsets are built from it rather than from
		/// the current values, so the changes never accumulate.
		/// </summary>
		[ HideInInspector ] public RectTransformInfo RTInfo;
	}
	
	enum Stages
	{
		None,
		Waiting,
		Splating,
		Dripping,
	}
	
	[ SerializeField ] SweepAssist assist;
	[ SerializeField ] DripData[] drips;
	[ SerializeField ] float triggerDelay;
	
	[ SerializeField ] ParticleSystem[] splatParticles;
	[ SerializeField ] Vector2 splatSwing = new Vector2( 0f, 1f );
	[ SerializeField ] float splatDuration = 0.3f;
	
	Stages stage;
	float triggerTime = -1;

	public void Awake()
	{
		for (int i=0;i<drips.Length;i++) {
			drips[i].RTInfo = new RectTransformInfo( (RectTransform)drips[i].NineSlice.transform );
		}

		// Both old and new stage are None here, so this only hides every drip; the collider branch
		// is skipped.
		SetStage( Stages.None ); 
	}

	bool IsColliders( Stages stage ) // Should colliders be added?
	{
		return stage == Stages.Dripping;
	}

	bool IsEnabled( Stages stage ) // Is the game object enabled?
	{
		return stage != Stages.None && stage != Stages.Waiting;
	}

	void SetStage( Stages newStage )
	{
		// Decide whether to apply the changes downstream first
		bool wasColliders = IsColliders(stage);
		bool wasEnabled = IsEnabled(stage);
		stage = newStage;
		bool isColliders = IsColliders(stage);
		bool isEnabled = IsEnabled(stage);

		// Set transform enablement
		for ( int i = 0; i < drips.Length; i++ ) {
			DripData drip = drips[i];
			
			drip.NineSlice.gameObject.SetActive( isEnabled );
		}

		// Set collider state
		if ( wasColliders != IsColliders( stage ) ) {
			for ( int i = 0; i < drips.Length; i++ ) {
				DripData drip = drips[i];
				
				for ( int j=0;j<drip.Colliders.Length;j++ ) {
					if ( isColliders ) {
						assist.BeginMarking( drip.Colliders[j].transform, drip.Colliders[j] );
					} else {
						assist.EndMarking( drip.Colliders[j].transform );
					}
				}
			}
		}

		switch ( stage ) {
			case Stages.Dripping: {
				for ( int i = 0; i < drips.Length; i++ ) {
					DripData drip = drips[i];

					// Every splat system is moved half a unit below each drip in turn and emits 4
					// particles there.
					for ( int j=0;j< splatParticles.Length;j++ ) {
						splatParticles[j].transform.position = drip.NineSlice.transform.position + ( Vector3.down * 0.5f );
						splatParticles[j].Emit(4);
					}
				}
				break;
			}
		}
	}
	
	public void Update()
	{
		if ( assist.IsRunning )
		{
			if ( stage == Stages.None ) 
			{
				// The trigger time is fixed once per assist run and drives both the stage changes
				// and the geometry below.
				triggerTime = Time.time + triggerDelay;
				SetStage( Stages.Waiting );
			}
		}
		else
		{
			if ( stage != Stages.None )
			{
				SetStage( Stages.None );
				triggerTime = -1;
			}
		}

		if ( stage == Stages.Waiting && Time.time >= triggerTime )
		{
			SetStage( Stages.Splating );
		}

		// With a splatDuration of zero, Waiting can pass through Splating to Dripping within one
		// frame.
		if ( stage == Stages.Splating && Time.time >= triggerTime + splatDuration )
		{
			SetStage( Stages.Dripping );
		}
		
		// The geometry runs whenever a trigger time is set and reached, whatever the stage, until
		// the assist stops and resets it to -1.
		if ( triggerTime >= 0 && Time.time >= triggerTime )
		{
			for ( int i = 0; i < drips.Length; i++ )
			{
				DripData drip = drips[i];

				RectTransform rt = (RectTransform)drip.NineSlice.transform;

				// Example: trigger at 10, Delay 0.2, now 10.35, splatDuration 0.3 gives factor
				// 0.15, growFactor 0.5 and dripFactor 0; dripFactor reaches 1 when factor equals
				// Duration.
				float factor = Time.time - (triggerTime + drip.Delay);
				float growFactor = Mathf.InverseLerp(0, splatDuration, factor);
				float dripFactor = Mathf.InverseLerp(splatDuration, drip.Duration, factor);

				Vector2 size = drip.SizeDelta * Easing.PowerIn( 0f, 1f, 2, dripFactor );
				Vector2 inflationWeight = drip.NineSlice.GetInflationWeights();

				Vector2 offsetMin = drip.RTInfo.OffsetMin;
				Vector2 offsetMax = drip.RTInfo.OffsetMax;
				
				// The weights split the growth between the two sides: size.x 4 with weight 0.25
				// moves the left edge 1 out and the right edge 3 out.
				offsetMin -= Vector2.Scale( size, inflationWeight );
				offsetMax += Vector2.Scale( size, new Vector2(1.0f - inflationWeight.x, 1.0f - inflationWeight.y) );

				// While growing, the rect's center is pulled from the origin to its real place and
				// pushed by splatSwing times g(1-g), which peaks at g 0.5 as a quarter of
				// splatSwing.
				if ( growFactor < 1f ) {
					Vector2 center = (offsetMin + offsetMax) / 2f;

					Vector2 newCenter = Vector2.Lerp( Vector2.zero, center, growFactor );
					newCenter += splatSwing * growFactor * (1f-growFactor);
					offsetMin += newCenter - center;
					offsetMax += newCenter - center;
				}

				rt.offsetMin = offsetMin;
				rt.offsetMax = offsetMax;
				rt.localScale = drip.RTInfo.Scale * Easing.PowerIn( 0, 1, 1, growFactor );
			}
		}
	}
}
