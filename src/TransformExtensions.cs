/*
 * Sets a transform's local x and y while keeping its local z.
 */
using UnityEngine;

public static class TransformExtensions
{
	public static void SetLocalXY(this Transform transform, Vector2 xy)
	{
		var v = transform.localPosition;
		v.x = xy.x;
		v.y = xy.y;
		transform.localPosition = v;
	}
}
