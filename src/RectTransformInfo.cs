/*
 * Captures a RectTransform's anchors, offsets and scale, and can blend a RectTransform back toward
 * those captured values.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public struct RectTransformInfo
{
	public Vector2 AnchorMin;
	public Vector2 AnchorMax;
	public Vector2 OffsetMin;
	public Vector2 OffsetMax;
	public Vector3 Scale;

	public RectTransformInfo(RectTransform rt)
	{
		AnchorMin = rt.anchorMin;
		AnchorMax = rt.anchorMax;
		OffsetMin = rt.offsetMin;
		OffsetMax = rt.offsetMax;
		Scale = rt.localScale;
	}

	/// <summary>
	/// amount is a Vector2.Lerp factor, which Unity clamps to 0..1: 1 copies the stored values, and
	/// 0.5 moves each one halfway from its current value.
	/// </summary>
	public void Apply(RectTransform rt, float amount = 1)
	{
		rt.anchorMin = Vector2.Lerp(rt.anchorMin, AnchorMin, amount);
		rt.anchorMax = Vector2.Lerp(rt.anchorMax, AnchorMax, amount);
		rt.offsetMin = Vector2.Lerp(rt.offsetMin, OffsetMin, amount);
		rt.offsetMax = Vector2.Lerp(rt.offsetMax, OffsetMax, amount);
	}
}
