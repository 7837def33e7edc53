/*
 * Builds a nine-slice mesh for a sprite in the MeshFilter's shared mesh so that a MeshRenderer can
 * draw it. The mesh is a 4x4 vertex grid forming 9 quads. The mesh is rebuilt when the
 * RectTransform's dimensions change, and also from LateUpdate whenever the sum of the bounds and
 * sprite hashes changes. Awake copies the serialized sorting layer and order onto the renderer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Sprites;


[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(RectTransform))]
public class SpriteRenderer9Slice : UIBehaviour
{
	[SerializeField]
	Sprite sprite;

	[SerializeField]
	Rect bounds = new Rect(-50, -50, 100, 100);

	[SerializeField]
	string sortingLayerName;

	[SerializeField]
	int sortingOrder;

	/// <summary>
	/// Quad corners are numbered with column = i % 2 and row = i / 2, so 0 is bottom-left and 3 is
	/// top-right; the two triangles are 0,3,1 and 0,2,3.
	/// </summary>
	static readonly int[] _quadInds =
	{
		0, 3, 1, 0, 2, 3
	};

	Vector2[] vertScratch = new Vector2[4];

	Vector2[] uvScratch = new Vector2[4];

	/// <summary>
	/// This holds the last hash sum seen by LateUpdate, and any different sum triggers UpdateMesh.
	/// </summary>
	private int hash;

	public void Awake()
	{
		base.Awake();

		var mr = GetComponent<MeshRenderer>();
		mr.sortingLayerName = sortingLayerName;
		mr.sortingOrder = sortingOrder;
	}

	protected override void OnRectTransformDimensionsChange()
	{
		base.OnRectTransformDimensionsChange();

		UpdateMesh();
	}

	public void LateUpdate()
	{
		if (sprite == null)
		{
			return;
		}

		var currentHash = bounds.GetHashCode() + sprite.GetHashCode();
		if (currentHash != hash)
		{
			hash = currentHash;
			UpdateMesh();
		}

	}

	/// <summary>
	/// Gives the pivot's position between the inner border edges on each axis; for example, borders
	/// of 10 on a 100-pixel sprite with pivot 50 give (50-10)/(90-10) = 0.5. It reads sprite
	/// without a null check.
	/// </summary>
	public Vector2 GetInflationWeights()
	{
		var border = sprite.border;
		var pivot = sprite.pivot;
		var size = sprite.rect.size;
		return new Vector2(Mathf.InverseLerp(border.x, size.x - border.z, pivot.x),
			Mathf.InverseLerp(border.y, size.y - border.w, pivot.y));
	}

	[ContextMenu("Update mesh")]
	public void UpdateMesh()
	{
		if (sprite == null)
		{
			return;
		}

		var uvOuter = DataUtility.GetOuterUV(sprite);
		var uvInner = DataUtility.GetInnerUV(sprite);
		// Sprite borders are in pixels, so dividing by pixelsPerUnit converts them to mesh units.
		var borders = sprite.border / sprite.pixelsPerUnit;

		Rect meshRect;
		var rectTransform = transform as RectTransform;
		if (rectTransform != null)
		{
			meshRect = rectTransform.rect;
		}
		else
		{
			// When not using rect transform, we can only rely on bounds
			meshRect = bounds;

			// Offset the rect's position by the pivot point when not using a rect transform.
			meshRect.x -= OffsetByPivot(meshRect.width, sprite.rect.width, sprite.pivot.x, borders.x, borders.z);
			meshRect.y -= OffsetByPivot(meshRect.height, sprite.rect.height, sprite.pivot.y, borders.y, borders.w);

			meshRect.x /= sprite.pixelsPerUnit;
			meshRect.y /= sprite.pixelsPerUnit;
			meshRect.width /= sprite.pixelsPerUnit;
			meshRect.height /= sprite.pixelsPerUnit;
		}

		var meshFilter = GetComponent<MeshFilter>();

		if (meshFilter.sharedMesh == null)
		{
			meshFilter.sharedMesh = new Mesh { name = "Sprite 9-slice" };
		}

		var mesh = meshFilter.sharedMesh;

		// 16 vertices form the 4x4 grid, and 9 quads at 6 indices each give 54 indices.
		const int vertexCount = 16;
		int indexCount = 9 * _quadInds.Length;
		if (mesh.vertexCount != vertexCount)
		{
			mesh.Clear();
			mesh.vertices = new Vector3[vertexCount];
			mesh.uv = new Vector2[vertexCount];
		}

		if (mesh.triangles == null || mesh.triangles.Length != indexCount)
		{
			mesh.triangles = new int[indexCount];
		}

		// The four entries are the outer edge, the two inner border edges and the opposite outer
		// edge; uvScratch pairs each one with the matching outer or inner UV.
		vertScratch[0] = new Vector2(meshRect.xMin, meshRect.yMin);
		vertScratch[1] = new Vector2(meshRect.xMin + borders.x, meshRect.yMin + borders.y);
		vertScratch[2] = new Vector2(meshRect.xMax - borders.z, meshRect.yMax - borders.w);
		vertScratch[3] = new Vector2(meshRect.xMax, meshRect.yMax);

		uvScratch[0] = new Vector2(uvOuter.x, uvOuter.y);
		uvScratch[1] = new Vector2(uvInner.x, uvInner.y);
		uvScratch[2] = new Vector2(uvInner.z, uvInner.w);
		uvScratch[3] = new Vector2(uvOuter.z, uvOuter.w);

		var verts = mesh.vertices;
		var uvs = mesh.uv;
		var inds = mesh.triangles;

		// generate vertices & uvs
		for (var y = 0; y < 4; y++)
		{
			for (var x = 0; x < 4; x++)
			{
				var vertex = new Vector2(vertScratch[x].x, vertScratch[y].y);
				var uv = new Vector2(uvScratch[x].x, uvScratch[y].y);

				// Vertices are stored row by row starting at the bottom-left, so column x of row y
				// is at index x + y * 4.
				var vertexInd = x + y * 4;
				verts[vertexInd] = vertex;
				uvs[vertexInd] = uv;
			}
		}

		// generate indices
		for (var y = 0; y < 3; y++)
		{
			for (var x = 0; x < 3; x++)
			{
				for (var ti = 0; ti < _quadInds.Length; ti++)
				{
					var quadInd = _quadInds[ti];
					var quadCol = quadInd % 2;
					var quadRow = quadInd / 2;
					var indexInd = (x + y * 3) * 6 + ti;

					// For example, in cell x=1, y=0, corner 3 (column 1, row 1) maps to 1 + 1 + 4
					// = 6.
					inds[indexInd] = x + quadCol + ((y + quadRow) * 4);
				}
			}
		}

		// Mesh.vertices, uv and triangles return copies, so the filled arrays must be assigned
		// back for the mesh to change.
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = inds;
	}

	/// <summary>
	/// Sizes and pivot are in pixels, and only the centre span stretches with the pivot's relative
	/// position. For example, size 200, sprite 100, borders 10 and 10 and pivot 50 give pivotT 0.5,
	/// so 180*0.5 + 0 + 10 = 100, which centres the rect.
	/// </summary>
	float OffsetByPivot(float size, float spriteSize, float pivot, float border0, float border1)
	{
		var bordersMin = border0;
		var bordersMax = spriteSize - border1;
		var pivotT = Mathf.InverseLerp(bordersMin, bordersMax, pivot);

		return (size - border0 - border1) * pivotT + Mathf.Max(0, pivot - bordersMax) + Mathf.Clamp(pivot, 0, bordersMin);
	}
}
