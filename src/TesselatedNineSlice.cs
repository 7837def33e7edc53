/*
 * Draws a sprite in a UI Graphic as a nine-slice in which every slice is split into a grid of
 * smaller quads. Sectors roughly sets how many quads span the whole rect on each axis.
 * OnPopulateMesh computes the slice edges in position and UV, and AppendQuad splits each of the 9
 * cells. GenerateMesh then appends 4 vertices and 6 indices per sub-quad to lists shared by these
 * calls, and those lists are handed to the VertexHelper and cleared at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Sprites;

public class TesselatedNineSlice : Graphic  {
	[SerializeField]
	Sprite m_Sprite;
	public Sprite sprite
	{
		set
		{
			if (m_Sprite != value)
			{
				m_Sprite = value;
				// SetAllDirty makes the Graphic rebuild its layout, vertices and material so the
				// new sprite appears.
				SetAllDirty();
			}
		}

		get
		{
			return m_Sprite;
		}
	}

	public override Texture mainTexture
	{
		get
		{
			return sprite == null ? s_WhiteTexture : sprite.texture;
		}
	}

	public Vector2 Sectors = new Vector2(10, 2);

	List<UIVertex> vertices = new List<UIVertex>();
	List<int> indices = new List<int>();

	/// <summary>
	/// Corners are 0=(0,0), 1=(1,0), 2=(0,1) and 3=(1,1), matching the order in which
	/// GenerateMesh's loops add vertices.
	/// </summary>
	static readonly int[] _quadInds =
	{
		0, 1, 3, 0, 3, 2
	};

	Vector2[] vertScratch = new Vector2[4];

	Vector2[] uvScratch = new Vector2[4];

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		// Without a sprite the plain rect is drawn, as mainTexture gives the white texture.
		if (sprite == null)
		{
			base.OnPopulateMesh(vh);
			return;
		}
		vh.Clear();

		var uvOuter = DataUtility.GetOuterUV(sprite);
		var uvInner = DataUtility.GetInnerUV(sprite);
		var borders = sprite.border;

		var rect = GetPixelAdjustedRect();
		// Sprite border pixels are used directly as rect units, and are scaled down only when they
		// don't fit.
		borders = GetAdjustedBorders(borders, rect);

		vertScratch[0] = new Vector2(rect.xMin, rect.yMin);
		vertScratch[1] = new Vector2(rect.xMin + borders.x, rect.yMin + borders.y);
		vertScratch[2] = new Vector2(rect.xMax - borders.z, rect.yMax - borders.w);
		vertScratch[3] = new Vector2(rect.xMax, rect.yMax);

		uvScratch[0] = new Vector2(uvOuter.x, uvOuter.y);
		uvScratch[1] = new Vector2(uvInner.x, uvInner.y);
		uvScratch[2] = new Vector2(uvInner.z, uvInner.w);
		uvScratch[3] = new Vector2(uvOuter.z, uvOuter.w);

		for (int y = 0; y < 3; ++y)
		{
			for (int x = 0; x < 3; ++x)
			{
				AppendQuad(x, y);
			}
		}

		vh.AddUIVertexStream(vertices, indices);
		vertices.Clear();
		indices.Clear();
	}

	void AppendQuad(int gx, int gy)
	{
		// Calc required dimensions
		var v1 = new Vector2(vertScratch[gx].x, vertScratch[gy].y);
		var v2 = new Vector2(vertScratch[gx + 1].x, vertScratch[gy + 1].y);
		var uv1 = new Vector2(uvScratch[gx].x, uvScratch[gy].y);
		var uv2 = new Vector2(uvScratch[gx + 1].x, uvScratch[gy + 1].y);

		var vSize = vertScratch[3] - vertScratch[0];
		var vWidth = v2 - v1;

		// For example, with Sectors.x 10 and a rect 200 wide, a 20-wide border cell gives ceil(1)
		// = 1, which is raised to the minimum of 2, while a 160-wide centre gives 8.
		var w = Mathf.Max(Mathf.CeilToInt(Sectors.x * vWidth.x / vSize.x), 2);
		var h = Mathf.Max(Mathf.CeilToInt(Sectors.y * vWidth.y / vSize.y), 2);

		for (var yq = 0; yq < h; ++yq)
		{
			for (var xq = 0; xq < w; ++xq)
			{
				// Each sub-quad covers an equal fraction of the cell, and the UVs are divided the
				// same way, so the texture is stretched across the cell rather than repeated.
				var quad = Rect.MinMaxRect(Mathf.Lerp(v1.x, v2.x, (float)xq / w),	// v1.x over w
											Mathf.Lerp(v1.y, v2.y, (float)yq / h),	// v1.y over h
											Mathf.Lerp(v1.x, v2.x, (float)(xq + 1) / w),	// v2.x over w
											Mathf.Lerp(v1.y, v2.y, (float)(yq + 1) / h)); // v2.y over h

				var uvQuad = Rect.MinMaxRect(Mathf.Lerp(uv1.x, uv2.x, (float)xq / w),  // u1.x over w
											Mathf.Lerp(uv1.y, uv2.y, (float)yq / h),	// u1.y over h
											Mathf.Lerp(uv1.x, uv2.x, (float)(xq + 1) / w),	// u2.x over w
											Mathf.Lerp(uv1.y, uv2.y, (float)(yq + 1) / h)); // u2.y over h

				GenerateMesh(quad, uvQuad);
			}
		}
	}

	void GenerateMesh(Rect rect, Rect uvrect)
	{

		// indices
		for (int i = 0; i < _quadInds.Length; ++i)
		{
			// Indices are offset by the current vertex count so they point at the four vertices
			// appended just below.
			indices.Add(vertices.Count + _quadInds[i]);
		}

		// vertices
		for (float yq = 0; yq < 2; ++yq)
		{
			for (float xq = 0; xq < 2; ++xq)
			{
				var v = Lerp(rect, new Vector2(xq, yq));
				var uv = Lerp(uvrect, new Vector2(xq, yq));
				vertices.Add(new UIVertex() { position = v, color = this.color, uv0 = uv });
			}
		}
	}

	/// <summary>
	/// Maps normalized 0..1 coordinates into the rect; for example, (1,0) gives the bottom-right
	/// corner. LerpX and LerpY do the same for one axis.
	/// </summary>
	Vector2 Lerp(Rect rect, Vector2 lerp)
	{
		return new Vector2(
			rect.x + rect.width * lerp.x,
			rect.y + rect.height * lerp.y);
	}
	float LerpX(Rect rect, float lerp)
	{
		return rect.x + rect.width * lerp;
	}
	float LerpY(Rect rect, float lerp)
	{
		return rect.y + rect.height * lerp;
	}

	#region CODE_TAKEN_FROM_8.3

	Rect V4ToMinMaxRect(Vector4 vec4)
	{
		return Rect.MinMaxRect(vec4.x, vec4.y, vec4.z, vec4.w);
	}

	/// <summary>
	/// Axis 0 pairs x with z, and axis 1 pairs y with w; for example, a width of 30 with borders 20
	/// and 40 gives a ratio of 0.5, making the borders 10 and 20.
	/// </summary>
	Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
	{
		for (int axis = 0; axis <= 1; axis++)
		{
			// If the rect is smaller than the combined borders, then there's not room for them at all.
			// In order to avoid negative width or height sprites, scale the borders down.
			float combinedBorders = border[axis] + border[axis + 2];
			float borderScaleRatio;
			if (rect.size[axis] < combinedBorders && combinedBorders != 0)
			{
				borderScaleRatio = rect.size[axis] / combinedBorders;
				border[axis] *= borderScaleRatio;
				border[axis + 2] *= borderScaleRatio;
			}
		}

		return border;
	}

	#endregion
}
