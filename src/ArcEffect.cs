/*
 * Bends a UI graphic's mesh into an arc around the Pivot transform. Each vertex's vertical
 * distance from the pivot becomes its radius, and its x position becomes an angle, so horizontal
 * rows wrap around the pivot. ModifyMesh reads the triangle stream into a reused list, rewrites
 * the positions in place and rebuilds the helper from that list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class ArcEffect : BaseMeshEffect
{
	List<UIVertex> vertexList = new List<UIVertex>();
	
	public Transform Pivot;

	public Vector2 Border = new Vector2(10, 10);

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!enabled || Pivot == null)
			return;

		RectTransform thisRect = (RectTransform)transform;
		Rect rect = thisRect.rect;

		vh.GetUIVertexStream(vertexList);

		Vector2 pivot = transform.InverseTransformPoint(Pivot.position);
		for (int i = 0; i < vertexList.Count; ++i)
		{
			UIVertex vertex = vertexList[i];
			Vector2 pos = vertex.position;

			float dist = Mathf.Abs(pos.y - pivot.y);

			// Border.x insets the left edge and Border.y insets the right edge. Any x beyond those
			// limits is kept in deltaPos and added along the tangent, so the ends run straight
			// instead of curving further.
			float clamped = Mathf.Clamp(pos.x, rect.xMin + Border.x, rect.xMax - Border.y);
			float deltaPos = pos.x - clamped;

			// The angle is the arc length divided by the pivot's distance from the local x axis;
			// for example, with x 50 past the pivot and pivot.y -100, the angle is 0.5 radians.
			float angle = (clamped - pivot.x) / Mathf.Abs(pivot.y);
			vertex.position = new Vector3(Mathf.Sin(angle) * dist + pivot.x + Mathf.Cos(angle) * deltaPos,
				Mathf.Cos(angle) * dist + pivot.y - Mathf.Sin(angle) * deltaPos);

			vertexList[i] = vertex;
		}

		vh.Clear();
		vh.AddUIVertexTriangleStream(vertexList);
	}
}
