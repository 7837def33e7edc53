/*
 * Helpers for 2D physics queries over drops: Overlap turns a circle or box collider into a
 * world-space overlap query, and AppendEligibleDropsFromColliders filters the colliders it hits
 * into a list of distinct drops eligible for matching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PlayUtility 
{
    /// <summary>
    /// Find all eligible Drops from the passed colliders.
    /// </summary>
    public static void AppendEligibleDropsFromColliders(Collider2D[] colliders, List<Drop> results)
    {
        for (int i = 0; i < colliders.Length; ++i)
        {
            Drop drop = colliders[i].GetComponent<Drop>();
            if (!drop) continue;

            // Drops already in results are skipped, so repeated calls into one list keep it free
            // of duplicates.
            if (results.Contains(drop)) continue;
            if (!drop.IsEligibleForMatching) continue;

            results.Add(drop);
        }
    }

    public static Collider2D[] Overlap(Collider2D collider, Transform pivot = null)
    {
        // The pivot maps the collider's local offset into world space, so the shape can be tested
        // as if placed at another transform.
        if (pivot == null) pivot = collider.transform;

        CircleCollider2D circleCollider = collider as CircleCollider2D;
        if (circleCollider != null)
        {
            Vector2 center = pivot.TransformPoint(circleCollider.offset);
            return Physics2D.OverlapCircleAll(center, circleCollider.radius);
        }
        BoxCollider2D boxCollider = collider as BoxCollider2D;
        if (boxCollider != null)
        {
            // Corners are the offset minus and plus half the size, mapped through the pivot; the
            // query area itself stays axis-aligned.
            Vector2 locationA = pivot.TransformPoint(boxCollider.offset - boxCollider.size / 2);
            Vector2 locationB = pivot.TransformPoint(boxCollider.offset + boxCollider.size / 2);
            return Physics2D.OverlapAreaAll(locationA, locationB);
        }

        // Any other collider type throws.
        throw new NotSupportedException();
    }
}
