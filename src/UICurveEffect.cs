/*
 * Mesh effect that bends a UI graphic's vertices around the center of a linked UICurve. While
 * enabled, the effect registers with that curve so center changes re-dirty it. ModifyMesh maps
 * straight rows onto circular arcs whose radius is the distance from the center to the surface
 * point.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class UICurveEffect: BaseMeshEffect
{
	[SerializeField]
	private Vector2 surface;

	[SerializeField]
	private UICurve curve;

	public Vector2 Surface
	{
		get { return surface; }
		set
		{
			// Equal values return early, which avoids a needless mesh rebuild.
			if (surface == value)
				return;
			
			surface = value;
			SetDirty();
		}
	}


	public UICurve Curve
	{
		get { return curve; }
		set
		{
			if (curve == value)
				return;

			// Registration moves only while active, which matches what OnEnable and OnDisable do
			// in the other case.
			if (isActiveAndEnabled && curve)
				curve.RemoveEffect(this);

			curve = value;

			if (isActiveAndEnabled && curve)
				curve.AddEffect(this);

			SetDirty();
		}
	}
	

	protected override void OnEnable()
	{
		base.OnEnable();

		if (curve)
			curve.AddEffect(this);
	}

	protected override void OnDisable()
	{
		if (curve)
			curve.RemoveEffect(this);

		base.OnDisable();
	}
	
	public override void ModifyMesh(VertexHelper vh)
	{
		if (!curve)
			return;

		RectTransform rt = GetComponent<RectTransform>();
		if (!rt)
			return;
		
		RectTransform rtCurve = curve.GetComponent<RectTransform>();
		if (!rtCurve)
			return;
		
		// The curve center is converted into this graphic's local space, so all vertex math below
		// happens there.
		Vector2 localCenter = rt.InverseTransformPoint(rtCurve.TransformPoint(curve.Center));
		if (localCenter == surface)
			return;

		Vector2 difference = surface - localCenter;
		float radius = difference.magnitude;
		// A surface on the center gives no axis to bend around, so the mesh is left unchanged.
		if (Mathf.Approximately(radius, 0.0f))
			return;

		difference /= radius;
		Vector2 differencePerp = new Vector2(-difference.y, difference.x);

		for (int i = 0; i < vh.currentVertCount; ++i)
		{
			UIVertex vertex = new UIVertex();
			vh.PopulateUIVertex(ref vertex, i);
		
			// Each vertex is split into a distance along the center-to-surface axis and a sideways
			// distance from that axis.
			Vector2 offset = vertex.position - (Vector3)localCenter;
		
			float radialDistance = Vector2.Dot(offset, difference);
			float horizontalDistance = Vector2.Dot(offset, differencePerp);

			// The sideways distance divided by the full distance gives an arc angle in radians.
			// With radius 100, a vertex 50 units to the side turns 0.5 rad about the centre.
			Vector2 curveOffset = Rotate(difference * radialDistance, (horizontalDistance / radius));

			// Each vertex keeps its axis distance as its distance from the center. So the row at
			// distance 100 becomes an arc of radius 100, while a row at 80 becomes an arc of
			// radius 80.
			vertex.position = localCenter + curveOffset;
			
			vh.SetUIVertex(vertex, i);
		}
	}

	/// <summary>
	/// A Graphic component on this object is required here.
	/// </summary>
	public void SetDirty()
	{
		var graphic = GetComponent<Graphic>();
		graphic.SetVerticesDirty();
	}

	/// <summary>
	/// Standard counter-clockwise 2D rotation by the given angle.
	/// </summary>
	private static Vector2 Rotate(Vector2 vector, float radians)
	{
		float sine = Mathf.Sin(radians);
		float cosine = Mathf.Cos(radians);
		float tx = vector.x;
		float ty = vector.y;
		return new Vector2((cosine * tx) - (sine * ty), (sine * tx) + (cosine * ty));
	}
}
