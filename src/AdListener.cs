using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adapts HyprMediate listener callbacks to the actions passed in; every action is invoked without
/// a null check, so all five must be non-null.
/// </summary>
public class AdListener : HyprMediateListener{

	UnityEngine.Events.UnityAction successAction;
	UnityEngine.Events.UnityAction failureAction;
	UnityEngine.Events.UnityAction completeAction;
	UnityEngine.Events.UnityAction adStartedAction;
	UnityEngine.Events.UnityAction fetchFailedAction;
	
	public AdListener( UnityEngine.Events.UnityAction onSuccess,  UnityEngine.Events.UnityAction onFailure,  UnityEngine.Events.UnityAction onComplete,  UnityEngine.Events.UnityAction onFetchFailed,  UnityEngine.Events.UnityAction onAdStarted ){
		 successAction = onSuccess;
		 failureAction = onFailure;
		 completeAction = onComplete;
		 fetchFailedAction = onFetchFailed;
		 adStartedAction = onAdStarted; 
	}

	public bool AdAvailable { get; protected set; } // We are getting rewarded ad from hypr mediate.

	/// <summary>
	/// No action is invoked here, so onComplete is never called by this class.
	/// </summary>
	public void HyprMediateAdFinished()
	{
		// Player has finished the ad experience.
	}

	public void HyprMediateAdStarted()
	{
		 adStartedAction.Invoke(); // Player has started the ad experience.
	}

	/// <summary>
	/// A false value doubles as a fetch failure, so the owner can schedule a retry.
	/// </summary>
	public void HyprMediateCanShowAd( bool canShowAd )
	{
		AdAvailable = canShowAd;

		if ( !canShowAd )
		{
			fetchFailedAction.Invoke();
		}
	}

	public void HyprMediateErrorOccurred( HyprMediateError error )
	{
		Debug.LogError( "Hypermediate failed with " + error.errorTitle + "\n" + error.errorDescription );
		
		// Fetch failures take the retry path rather than the general failure action; the match is
		// an exact string compare on the title.
		if ( error.errorTitle == "fetch_failure" )
		{
			fetchFailedAction.Invoke();
		}
		else
		{
			failureAction.Invoke();	// Handle error. Possibly trigger fallback or message to user.
		}
	}

	public void HyprMediateRewardDelivered( HyprMediateReward result )
	{
		successAction.Invoke();	// Ad experience is completed, reward the player.
	}
}
