/*
 * Wraps the ad SDK as a singleton: Start builds an AdListener whose callbacks point back into this
 * object, initializes the SDK with the device identifier and asks for inventory. Play hands out a
 * promise that the listener's success or failure callback later resolves, and a failed fetch
 * schedules another check 30 seconds later.
 */
using System.Collections;
using UnityEngine;

public class Ads : Singleton< Ads > {
	
	public enum AdWatchReasons
	{
		ExtraLife = 0,
		ExtendTime = 1,
	}
	
	[ SerializeField ] protected bool isAdReadyForTesting;
	[ SerializeField ] protected bool adWillSucceedForTesting;
	[ SerializeField ] protected bool adWillBeWatchedForTesting;
	
	ResolvePromise.Invokable currentPromise = null;
	
	protected void Awake()
	{
		Register();
	}

	private AdListener adListener;

	protected void Start () {
		string gameID = string.Empty;
		
		gameID = "YOUR_HYPRMEDIATE_APP_ID";	// Beta
		
		var userID = GetUniqueUserID();

		// We need to initialize before coming to case. Plugin will take care of fetching inventory once not already fetched on initialize.
		// adListener has all sub HyprMediateListener initialized.
		// SystemInfo.deviceUniqueIdentifier gives back on Unity generated user-id
		
		adListener = new AdListener( AdShowSuccess, AdShowFailed, AdShowComplete, FetchFailed, AdShowStart );
		// The listener must exist before Initialize and before FetchAd, which reads its
		// AdAvailable flag.
		HyprMediate.Initialize( gameID, userID, adListener );

		FetchAd();
	}

	private string GetUniqueUserID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
	
	
	private void FetchAd()
	{
		// Inventory is requested only while no ad is reported available; the answer comes back
		// through the listener's HyprMediateCanShowAd.
		if(!adListener.AdAvailable)
		{
			HyprMediate.CheckInventory();
		}
	}

	/// <summary>
	/// Each fetch failure starts its own coroutine, so two failures within 30 seconds lead to two
	/// later checks.
	/// </summary>
	private IEnumerator DelayFetch()
	{
		yield return new WaitForSeconds(30);
		
		FetchAd();
	}
	
	public bool IsReadyToPlay
	{
		get
		{
			Debug.Log("Ad Available?: " + adListener.AdAvailable);
			if( !Player.Shared.AdsEnabled )
				return false;

			return adListener.AdAvailable;
		}
	}
	
	public ResolvePromise Play( AdWatchReasons reason )
	{
		// A second Play replaces the stored promise, so only the newest one can be resolved by the
		// listener callbacks.
		currentPromise = new ResolvePromise.Invokable();
		currentPromise.DidResolve( (isSuccess) => {
			if ( isSuccess )
			{
				Debug.LogFormat( this, "Ad watch succeeded" );
				Analytics.ReportAdWatched( reason );
			}
			else
			{
				Debug.LogWarningFormat( this, "Ad watch failed - promise" );
			}
		});
		
	    HyprMediate.ShowAd();
		return currentPromise;
	}
	
	protected IEnumerator TestingAdWatchRoutine()
	{
		yield return null;
		
		if ( currentPromise != null )
		{
			// Success needs both testing flags set; either one false resolves the promise as
			// failed.
			currentPromise.RaiseDidResolve( adWillSucceedForTesting && adWillBeWatchedForTesting );
			if ( adWillBeWatchedForTesting )
			{
				Debug.Log( "Ad Watch Complete" );
			}
			else
			{
				Debug.Log( "Ad Watch Incomplete" );
			}
		}
	}

	void FetchFailed()
	{
		StartCoroutine(DelayFetch());
	}

	void AdShowStart()
	{

	}

	void AdShowComplete()
	{

	}

	void AdShowFailed()
	{
		ResolveCurrentPromise(false);
	}

	void AdShowSuccess()
	{
		ResolveCurrentPromise(true);
	}

	/// <summary>
	/// The listener's outcome reaches the caller of Play once.
	/// </summary>
	void ResolveCurrentPromise(bool isSuccess)
	{
		// Clearing the field before raising lets a handler call Play again without its new promise
		// being wiped afterwards.
		var promise = currentPromise;
		currentPromise = null;
		if (promise != null)
			promise.RaiseDidResolve(isSuccess);
	}
}
