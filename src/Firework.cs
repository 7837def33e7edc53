/*
 * Rebuilds a procedural firework mesh every frame, also in the editor. Count streaks, spread
 * evenly around a circle, fly out from the origin under a dampened speed and a constant force,
 * timed by Time.time. UpdateMesh sizes a MeshData buffer over the shared mesh and appends indices
 * and vertices per streak, and Apply writes the arrays back.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class Firework : MonoBehaviour
{
	public int Count = 100;
	public Vector2 Size = new Vector2(1, 1);
	public float Stretch = 0.2f;
	public float SpeedMin = 3;
	public float SpeedMax = 6;
	public float Dampen = 0.1f;
	public Vector2 Force = new Vector2(0, -5);

	private static Vector2[] points = new Vector2[3];

	public void Update()
	{
		UpdateMesh();
	}

	private void UpdateMesh()
	{
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf.sharedMesh == null)
		{
			mf.sharedMesh = new Mesh() { name = "Fireworks" };
		}
		Mesh mesh = mf.sharedMesh;
		MeshData batch = new MeshData(mesh);
		// Each streak uses 6 vertices and 12 indices, so this capacity is never exceeded; with
		// discard, old mesh contents are dropped when reallocating.
		batch.RequireSize(Count * 4 * 2, Count * 6 * 2, true);

		// Fixed seed, so every frame draws the same speed for each streak and the streaks move
		// smoothly instead of jumping.
		System.Random random = new System.Random(0);
		float currentTime = Time.time;

		for (int i = 0; i < Count; i++)
		{
			float angle = Mathf.PI * 2 * i / Count;
			Vector2 pos = Vector2.zero; // initial position
			float speed = Mathf.Lerp(SpeedMin, SpeedMax, (float)random.NextDouble());
			Vector2 vel = speed * new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)); // initial velocity

			// length of streak
			Vector2 currentVel = GetVelocity(pos, vel, currentTime);
			Vector2 velDir = currentVel.normalized;
			// The tail point is sampled Stretch seconds back in time, so faster streaks are
			// longer; GetPosition clamps negative times, which keeps the tail at the origin early
			// on.
			points[0] = GetPosition(pos, vel, currentTime - Stretch * 1) - velDir * Size.x / 2;
			points[1] = GetPosition(pos, vel, currentTime - Stretch * 0) - velDir * Size.x / 3;
			points[2] = GetPosition(pos, vel, currentTime - Stretch * 0) + velDir * Size.x / 2;

			// indices
			for (int q = 0; q < 2; q++)
			{
				for (int j = 0; j < MeshData._QuadIndices.Length; j++)
				{
					// The two quads of a streak share the middle vertex pair: quad 0 uses vertices
					// 0 to 3 and quad 1 uses 2 to 5 of the six appended below, forming one strip.
					batch.Indices[batch.IID++] = batch.VID + q * 2 + MeshData._QuadIndices[j];
				}
			}

			// vertices
			Vector3 p = new Vector3(pos.x, pos.y, 0);
			for (int j = 0; j < 3; j++)
			{
				// UV x runs 0, 0.5, 1 along the streak; UV y is 1 and 0 across it.
				batch.AppendVertex(p, vel, new Vector2(j / 2f, 1));
				batch.AppendVertex(p, vel, new Vector2(j / 2f, 0));
			}
		}

		batch.Apply();
	}

	private Vector2 GetPosition(Vector2 initialPos, Vector2 initialVel, float time)
	{
		if (time < 0)
		{
			time = 0;
		}
		return initialPos + (initialVel * Mathf.Pow(time, Dampen) + Force * time * time);
	}

	private Vector2 GetVelocity(Vector2 initialPos, Vector2 initialVel, float time)
	{
		return initialVel * Mathf.Pow(Dampen, time) + Force * time * 2;
	}

	private Vector2 NextVec2(System.Random rand)
	{
		return new Vector2((float)rand.NextDouble() * 2 - 1, (float)rand.NextDouble() * 2 - 1);
	}

	private struct MeshData
	{
		public readonly Mesh Mesh;
		public Vector3[] Vertices;
		public Vector3[] Normals;
		public Vector2[] TexCoords;
		public int[] Indices;
		public int VID;
		public int IID;

		public MeshData(Mesh mesh)
		{
			Mesh = mesh;
			Vertices = mesh.vertices;
			Normals = mesh.normals;
			TexCoords = mesh.uv;
			Indices = mesh.triangles;

			VID = 0;
			IID = 0;
		}

		/// <summary>
		/// Two triangles over four vertices ordered as pairs, 0 with 1 and 2 with 3, as AppendQuad
		/// writes them.
		/// </summary>
		public static int[] _QuadIndices = { 0, 3, 1, 0, 2, 3 };

		public void RequireSize(int vcount, int icount, bool discard = true)
		{
			// check space
			if (Vertices != null && Vertices.Length >= vcount &&
				Indices != null && Indices.Length >= icount)
			{
				return;
			}

			// new space
			Vector3[] verts = Vertices;
			Vector3[] normals = Normals;
			Vector2[] texCoords = TexCoords;
			int[] indices = Indices;
			Vertices = new Vector3[vcount];
			Normals = new Vector3[vcount];
			TexCoords = new Vector2[vcount];
			Indices = new int[icount];

			if (!discard)
			{
				// copy
				if (verts != null)
				{
					for (int i = 0; i < verts.Length; i++)
					{
						Vertices[i] = verts[i];
					}
				}
				if (normals != null)
				{
					for (int i = 0; i < normals.Length; i++)
					{
						Normals[i] = normals[i];
					}
				}
				if (texCoords != null)
				{
					for (int i = 0; i < texCoords.Length; i++)
					{
						TexCoords[i] = texCoords[i];
					}
				}
				if (indices != null)
				{
					for (int i = 0; i < indices.Length; i++)
					{
						Indices[i] = indices[i];
					}
				}
			}
		}

		public void AppendQuad(Vector3 pos, Vector3 fwd)
		{
			AppendQuad(pos, fwd, Vector3.Cross(fwd, Vector3.forward));
		}

		public void AppendQuad(Vector3 pos, Vector3 fwd, Vector3 right)
		{
			// indices
			for (int j = 0; j < _QuadIndices.Length; j++)
			{
				Indices[IID++] = VID + _QuadIndices[j];
			}

			// vertices
			for (int x = 0; x <= 1; x++)
			{
				for (int y = 0; y <= 1; y++)
				{
					AppendVertex(pos + right * (y - 0.5f) + fwd * (x - 0.5f), Vector3.zero, new Vector2(y, x));
				}
			}
		}

		public int AppendVertex(Vector3 pos, Vector3 nrm, Vector2 uv)
		{
			TexCoords[VID] = uv;
			Normals[VID] = nrm;
			Vertices[VID] = pos;
			// Returns the index used; as MeshData is a struct, VID and IID advance only on the
			// copy this is called on.
			return VID++;
		}

		public void Apply()
		{
			// 0 down extra indecies
			for (int i = IID; i < Indices.Length; i++)
			{
				// Unused index slots become degenerate triangles on vertex 0, so stale geometry
				// from earlier frames is not drawn.
				Indices[i] = 0;
			}

			// set mesh
			Mesh.vertices = Vertices;
			Mesh.normals = Normals;
			Mesh.uv = TexCoords;
			Mesh.triangles = Indices;
		}
	}

	public struct Instance
	{
		public float InvokeTime;
		public int Count;
	}
}
