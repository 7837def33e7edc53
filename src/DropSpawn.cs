using System;
using UnityEngine;

public class DropSpawn : MonoBehaviour
{
	/// <summary>
	/// Hides Component.transform with a cached reference that is null until Awake.
	/// </summary>
	private Transform transform;

	[SerializeField]
	private Vector2 size;

	//
	//Initialisation
	//
	protected void Awake()
	{
		transform = GetComponent<Transform>();
	}

	/// <summary>
	/// Gets the next spawn position.
	/// </summary>
	/// <returns>The next spawn position.</returns>
	public Vector2 GetNextSpawnPosition()
	{
		// Picks a uniform point in a rectangle of the given size centred on the transform, then
		// converts it to world space.
		return transform.TransformPoint(-size * 0.5f + new Vector2(size.x * UnityEngine.Random.Range(0f, 1f), size.y * UnityEngine.Random.Range(0f, 1f)));
	}
	/// <summary>
	/// Gets the spawn position of a drop when count drops (indexed from zero) have been dropped already.
	/// </summary>
	/// <returns>The consistent spawn position.</returns>
	/// <param name="index">Index.</param>
	/// <param name="count">Count.</param>
	public Vector2 GetConsistentSpawnPosition(int index, int count)
	{
		// Spreads drops evenly from the left edge to the right edge; a single drop goes in the
		// middle, e.g. count 3 gives 0, 0.5 and 1.
		float percentageAlong = count > 1 ? (float)index / (count - 1) : 0.5f;
		float halfSizeX = size.x * 0.5f;
		return transform.TransformPoint(new Vector2(Mathf.Lerp(-halfSizeX, halfSizeX, percentageAlong), 0f));
	}

	//
	//Business
	//
	protected void OnDrawGizmos()
	{
		// Before Awake the cached transform is null, so nothing is drawn.
		if (transform == null)
		{
			return;
		}

		Matrix4x4 backup = Gizmos.matrix;
		Color colorBackup = Gizmos.color;
		try
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube(Vector3.zero, size);
		}
		catch(Exception) { }
		finally
		{
			Gizmos.matrix = backup;
			Gizmos.color = colorBackup;
		}
	}
}
