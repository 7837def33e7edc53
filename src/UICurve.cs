/*
 * Holds a curve center in this object's local space and the effects that bend around it. Changing
 * Center marks every registered effect dirty, so their meshes are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UICurve: MonoBehaviour
{
	[SerializeField]
	private Vector2 center;
	private List<UICurveEffect> effects;

	public Vector2 Center
	{
		get { return center; }
		set
		{
			center = value;
			SetEffectsDirty();
		}
	}

	public void AddEffect(UICurveEffect effect)
	{
		// The list is created lazily on the first registration.
		if (effects == null)
			effects = new List<UICurveEffect>();
		
		effects.Add(effect);
	}

	public void RemoveEffect(UICurveEffect effect)
	{
		if (effects != null)
			effects.Remove(effect);
	}

	private void SetEffectsDirty()
	{
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; ++i)
			{
				UICurveEffect effect = effects[i];
				effect.SetDirty();
			}
		}
	}
}
