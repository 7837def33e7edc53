using UnityEngine;

/// <summary>
/// Animator identifier hashes for use with environment animators.
/// </summary>
public static class EnvironmentAnimatorIDs
{
	public static int ClearId { get; private set; }
	public static int BowlDropId { get; private set; }

	/// <summary>
	/// Initialise the animator ids
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		ClearId = Animator.StringToHash("Clear");
		BowlDropId = Animator.StringToHash("BowlDrop");
	}
}
