/*
 * Creates one hidden CameraPermissions object that survives scene loads before the first scene
 * loads, and reports the state as Allowed. A permission request is answered half a second later by
 * a shim that passes a granted result to every queued callback, then clears them.
 */
using UnityEngine;

public class CameraPermissions : MonoBehaviour
{
	public enum CameraPermissionStates
	{
		Unknown = 0,
		Denied,
		Restricted,
		NotDetermined,
		Allowed
	}

	public delegate void ShowPermissionDialogDelegate( bool wasGranted );
	
	private static CameraPermissions instance;
	private static ShowPermissionDialogDelegate showPermissionDialogCallback;


	[ RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.BeforeSceneLoad ) ]
	private static void Init()
	{
		var go = new GameObject( "CameraPermissions" );
		DontDestroyOnLoad( go );

		instance = go.AddComponent< CameraPermissions >();
	}

	public static CameraPermissionStates State
	{
		get
		{
			return CameraPermissionStates.Allowed; // Scan app uses a different system, this will always be true.
		}
	}
	
	public static void ShowPermissionDialog( ShowPermissionDialogDelegate callback )
	{
		// Requests made before a completion are combined, so a single completion calls each of
		// them; later completions with no queued callback do nothing.
		showPermissionDialogCallback += callback;

		instance.Invoke( "ShimOnPermissionDialogComplete", 0.5f ); // always allow
	}
	
	[UnityEngine.Scripting.Preserve] // Called via iOS marshal - Don't strip out
	public void OnPermissionDialogComplete( string payload )
	{
		bool granted;

		// A payload bool.TryParse cannot read counts as denied; it accepts "True" or "true".
		if ( !bool.TryParse( payload, out granted ) )
			granted = false;

		// Copying and clearing first means a callback that asks again is queued for the next
		// completion, not this one.
		var callback = showPermissionDialogCallback;
		showPermissionDialogCallback = null;
		
		if ( callback != null )
			callback( granted );
	}

	[UnityEngine.Scripting.Preserve] // Called from .Invoke - Don't strip out
	void ShimOnPermissionDialogComplete()
	{
		OnPermissionDialogComplete( true.ToString() );
	}
}
