/*
 * A tappable drop that consumes itself together with every eligible drop under its hat circle. It
 * hands those drops to a ChefHatDropPop for the pop animation and swaps the highlight material
 * onto drops within explosionRadius. LateUpdate spins its flare sprites at their own rates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChefHatDrop : Drop, IDropTapAction
{

	[SerializeField] private float[] radialRotationWithTime = { 90 };
	[SerializeField] private CircleCollider2D hatCollider;
	[SerializeField] private ChefHatDropPop consumeEffect;
	[SerializeField] private SpriteRenderer[] radialFlares;
	[SerializeField] float explosionRadius;
    [SerializeField] float explosionForce;
	[SerializeField] private Material highlightDollMaterial;	
	private bool hasBeenTapped;
	public MeshRenderer chefHatBase;
	public MeshRenderer chefHatBubble;

	public override bool IsEligibleForMatching => false;

	public override void WillRecycle()
	{
		base.WillRecycle();
		hasBeenTapped = false;
	}

	public bool AttemptInvoke()
	{
		// Only the first tap after a recycle acts; WillRecycle clears the flag so a pooled hat
		// works again.
		if (hasBeenTapped)
		{
			return false;
		}
		// The collider's offset and radius are local, so both are mapped to world space; the
		// radius follows the transform's x-axis scale.
		Vector2 point = transform.TransformPoint(hatCollider.offset);
		float radius = transform.TransformVector(new Vector3(hatCollider.radius, 0)).magnitude;
		Collider2D[] colliders = Physics2D.OverlapCircleAll(point, radius);
		List<Drop> drops = new List<Drop>();
		PlayUtility.AppendEligibleDropsFromColliders(colliders, drops);
		drops.Add(this);
		if (drops.Count == 0)
		{
			return false;
		}
		var dropArray = drops.ToArray();
		if (consumeEffect != null)
		{
			var consumeEffect = Instantiate(this.consumeEffect);
			consumeEffect.Initialise(dropArray);
			consumeEffect.PlaySounds();
		}

		// DontReleaseDrops is set only when an effect was created; that effect's base class then
		// hands each drop back through ReleaseDrop as its timing allows.
		Play.Shared.ConsumeDrops(dropArray, new Play.ConsumeDropsInfo() { DontReleaseDrops = consumeEffect != null },  2);

        var highlightedDrops = new List<Drop>();
        if (explosionRadius > Mathf.Epsilon && Mathf.Abs(explosionForce) >= Mathf.Epsilon)
        {
            Collider2D[] explosionColliders = Physics2D.OverlapCircleAll(transform.position, explosionRadius);
            for(int i = 0; i < explosionColliders.Length; i++)
            {
				Drop nearbyDrop = explosionColliders[i].GetComponent<Drop>();
                if(nearbyDrop == null)
                {
                    continue;
                }
                else
                {
                    // A drop can own several circle colliders, so it may be hit more than once;
                    // the list limits each drop to a single material swap.
                    if (highlightedDrops.Contains(nearbyDrop))
                    {
                        continue;
                    }
                    highlightedDrops.Add(nearbyDrop);
                    nearbyDrop.Doll.ChangeAllMaterials(highlightDollMaterial);
                }
				var target = nearbyDrop.Body.worldCenterOfMass;
                Vector2 direction = (target - (Vector2)transform.position).normalized;
            }
        }
        Play.Shared.PlayRecord.NotifyBubblePopped();
		hasBeenTapped = true;

		return true;
	}

    public void LateUpdate()
    {
		// radialRotationWithTime needs at least as many entries as radialFlares; each angle is
		// rate times Time.time, in degrees.
		for (int i = 0; i < radialFlares.Length; i++)
		{
			radialFlares[i].transform.rotation = Quaternion.AngleAxis(radialRotationWithTime[i] * Time.time, Vector3.forward);
		}
	}

}
