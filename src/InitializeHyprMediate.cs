using System;

using UnityEngine;

/// <summary>
/// Standalone listener that survives scene loads and shows an ad as soon as inventory reports one
/// available.
/// </summary>
public class InitializeHyprMediate : MonoBehaviour, HyprMediateListener
{
    private void Awake()
    {
        // Kept across scenes so the listener passed to Initialize stays alive.
        DontDestroyOnLoad( gameObject );
    }
    private void Start()
    {
		StartHyprMediate();
    }
	
	public void StartHyprMediate() {
		var gameID = String.Empty;
		
		gameID = "YOUR_HYPRMEDIATE_APP_ID";	// Beta

		var userID = GetUniqueUserID();
		HyprMediate.Initialize( gameID, userID, this );
	}

	private string GetUniqueUserID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
	
	public void CheckInventory()
	{
        HyprMediate.CheckInventory();
	}

	public void HyprMediateCanShowAd( bool canShowAd )
	{
		// Hypr Mediate will send this callback when an ad is available.
		// Check that canShowAd is TRUE and then Call ShowAd on HyprMediate
		if( canShowAd )
		{
			// CAN SHOW REWARD ADS
			HyprMediate.ShowAd();
		}
	}

	public void HyprMediateAdStarted()
	{
		// Player has started the ad experience.
	}

	public void HyprMediateAdFinished()
	{
		// Player has finished the ad experience.
	}

	public void HyprMediateRewardDelivered( HyprMediateReward reward )
	{
		Debug.Log( "Ad complete. Reward earned. Reward: " + reward.virtualCurrencyAmount + " " + reward.virtualCurrencyName );
	}

	public void HyprMediateErrorOccurred( HyprMediateError error )
	{
		Debug.Log( "HyprMediate error:\n" + error.errorType + "\n" + error.errorTitle + "\n" + error.errorDescription );
	}
}
