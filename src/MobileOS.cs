/*
 * Creates a persistent MobileOS host before the first scene loads. ShowNativeDialog uses that host
 * to run the given callback one frame later, and VersionString returns the application version.
 */
using System.Collections;
using UnityEngine;

public class MobileOS : MonoBehaviour
{
	public delegate void OnNativeDialogFinishedDelegate();

	private static MobileOS shared;

	/// <summary>
	/// Runs before any scene loads, so shared exists before any scene code calls ShowNativeDialog;
	/// DontDestroyOnLoad keeps it across scene changes.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Init()
	{
		GameObject container = new GameObject("MobileOS");
		DontDestroyOnLoad(container);
		shared = container.AddComponent<MobileOS>();
	}

	public static void ShowNativeDialog(
		string title,
		string message,
		string confirmButtonLabel,
		OnNativeDialogFinishedDelegate callback)
	{
		shared.StartCoroutine(ShimCallback(callback));
	}
	
	protected void Start()
	{
	}

	private static IEnumerator ShimCallback(OnNativeDialogFinishedDelegate callback)
	{
		// Waiting one frame means the callback never runs before ShowNativeDialog returns. A null
		// callback is allowed.
		yield return null;

		if (callback != null)
		{
			callback();
		}
	}

	public static string VersionString
	{
		get
		{
			return Application.version;
		}
	}
}
