/*
 * Rate prompt with three buttons, where the first click of a showing resolves it. Rate records the
 * player as rated, opens the store link for the current platform, reports it and hides the dialog
 * one second later. Decline hides it without recording anything. No records the player as rated
 * and hides it. isResolved resets when the menu begins and blocks further clicks and the back
 * action.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Menu))]
public class RateDialog : Singleton<RateDialog>, BasicButton.IClickHandler, IMenuListener
{
    [SerializeField]
    private BasicButton rateButton;
    [SerializeField]
    private BasicButton declineButton;
    [SerializeField]
    private BasicButton noButton;
    [SerializeField]
    private string appleAppStoreRateUrl;
    [SerializeField]
    private string googlePlayStoreRateUrl;
    [SerializeField]
    private string fallbackRateUrl;

    /// <summary>
    /// Set by the first handled click and cleared in OnBegan.
    /// </summary>
    private bool isResolved;

    /// <summary>
    /// Returns true for any of the three buttons, and for every click once resolved. Returns false
    /// only for an unrecognised source.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (isResolved)
        {
            return true;
        }

        if (source == rateButton)
        {
            Singleton<Player>.Shared.RecordRated();

            Application.OpenURL(RateUrl);
            isResolved = true;

            Analytics.ReportLoveItRatingReceived();

            // Started by name, so the coroutine must keep the name ResolveRoutine.
            StartCoroutine("ResolveRoutine");
            return true;
        }

        // Unlike Rate and No, Decline does not record the player as rated.
        if (source == declineButton)
        {
            isResolved = true;
			
            Singleton<MenuController>.Shared.Hide(this);

            Analytics.ReportAskMeLaterRatingReceived();
            return true;
        }

        if (source == noButton)
        {
            Singleton<Player>.Shared.RecordRated();

            isResolved = true;
			
            Singleton<MenuController>.Shared.Hide(this);

            Analytics.ReportNoRatingReceived();
            return true;
        }

        return false;
    }

    void IMenuListener.OnBegan()
    {
        isResolved = false;
    }

    void IMenuListener.OnEnded()
    {
    }

    void IMenuListener.OnSuspended()
    {
    }

    void IMenuListener.OnResumed()
    {
    }

    /// <summary>
    /// Ignored once resolved, so during the one-second wait after Rate the back action cannot close
    /// the dialog.
    /// </summary>
    void IMenuListener.OnBackClicked()
    {
        if (isResolved)
        {
            return;
        }

        Singleton<MenuController>.Shared.Hide(this);
    }

    /// <summary>
    /// iOS and Android get their store links; every other platform gets the fallback link.
    /// </summary>
    private string RateUrl
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return appleAppStoreRateUrl;

                case RuntimePlatform.Android:
                    return googlePlayStoreRateUrl;

                default:
                    return fallbackRateUrl;
            }
        }
    }

    protected void Awake()
    {
        Register();
    }

    private IEnumerator ResolveRoutine()
    {
        // One second via WaitForRealSeconds, then the dialog is hidden.
        yield return new WaitForRealSeconds(1f);
        Singleton<MenuController>.Shared.Hide(this);
    }
}
