/*
 * Dialog offered when the player wants more lives. Show opens it and returns a promise. OnBegan
 * picks the prompt and decides whether the watch-ad button is visible. The buttons either buy
 * lives with gems or play an ad. Finish hides the dialog and resolves the promise with whether a
 * life was gained. The isResolved flag stops back, gem and ad actions from finishing the same
 * showing twice.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NoLivesDialog: Singleton<NoLivesDialog>, BasicButton.IClickHandler, IMenuListener
{
    [SerializeField]
    private BasicButton useGemsButton;

    [SerializeField]
    private TextMeshProUGUI lifeGain;

    [SerializeField]
    private TextMeshProUGUI gemCost;

    [SerializeField]
    private BasicButton watchAdButton;

    [SerializeField]
    private TextMeshProUGUI prompt;

    [SerializeField]
    private string noLivesPromptText;

    [SerializeField]
    private string moreLivesPromptText;

    /// <summary>
    /// The market's first life buy option, read in Start and used both for the labels and for
    /// AttemptBuy.
    /// </summary>
    private Market.LifeBuyOption option;
    private ResolvePromise.Invokable endPromise;
    private bool isResolved;

    [SerializeField]
    private Sprite gemPromptGemsSprite;
        
    void IMenuListener.OnBegan()
    {
        isResolved = false;
        prompt.text = ScriptLocalization.Get(Singleton<Player>.Shared.Lives > 0 ? moreLivesPromptText : noLivesPromptText);

        // The ad button shows only when the player has zero lives, has not watched an ad since
        // last gaining a life, and an ad is ready to play.
        if (Singleton<Player>.Shared.HasWatchedAdSinceLastLifeGained || Singleton<Player>.Shared.Lives > 0 || !Singleton<Ads>.Shared.IsReadyToPlay)
        {
            watchAdButton.gameObject.SetActive(false);
        }
        else
        {
            // The presentation is reported only when the button is actually made visible.
            Analytics.ReportAdPresented(Ads.AdWatchReasons.ExtraLife);
            watchAdButton.gameObject.SetActive(true);
        }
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

    void IMenuListener.OnBackClicked()
    {
        if (!isResolved)
        {
            isResolved = true;
            Finish(false);
        }
    }

    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (source == useGemsButton)
        {
            if (!isResolved)
            {
                var buyResult = Singleton<Market>.Shared.AttemptBuy(option);
                if (buyResult.WasSuccessful)
                {
                    isResolved = true;

                    // Finish waits until the economy update animation ends, so the dialog closes
                    // after the counters change on screen.
                    Singleton<MenuController>.Shared.AnimateEconomyUpdate().DidEnd(
                        () =>
                        {
                            Finish(true);
                        }
                    );
                }
                else
                {
                    // A failed purchase leaves isResolved false, so the player can still buy gems
                    // and retry, or back out.
                    Singleton<MenuController>.Shared.GemCounter.Warn();

                    // Play insufficient funds yes/no message
                    string title = ScriptLocalization.Get("NotEnoughGemsTitle");
                    string message = ScriptLocalization.Get("NotEnoughGemsText");
                    Singleton<MenuController>.Shared.ShowYesNoMessage(title, message, (bool accepted) =>
                    {
                        if (accepted)
                            Singleton<BuyDialog>.Shared.Show(BuyDialog.Pages.Gems);
                    }, gemPromptGemsSprite, string.Empty, string.Empty);
                }
            }

            return true;
        }
        else if (source == watchAdButton)
        {
            if (!isResolved)
            {
                // Set before the ad starts, so repeated taps cannot start a second ad or a second
                // Finish.
                isResolved = true;

                Singleton<Ads>.Shared.Play(Ads.AdWatchReasons.ExtraLife).DidResolve((adWatchSuccess) =>
                {
                    using (var save = Persistence.BeginSave())
                    {
                        Singleton<Player>.Shared.GainLives(1, Player.EconomyEvents.AdWatch, save);
                    }
                    Finish(true);
                });
            }

            return true;
        }

        return false;
    }

    protected void Awake()
    {
        Register();
    }

    protected void Start()
    {
        option = Singleton<Market>.Shared.LifeBuyOptions[0];

        // The label's authored text serves as the format string and is filled with the lives
        // gained from the option.
        lifeGain.text = string.Format(lifeGain.text, option.LivesGained);
        gemCost.text = option.GemCost.ToString();
    }

    public ResolvePromise Show()
    {
        // A pending promise is reused if Show is called again before Finish, so every caller waits
        // on the same result.
        if (endPromise == null)
        {
            endPromise = new ResolvePromise.Invokable();
        }
        
        Singleton<MenuController>.Shared.Show(this);
        
        return endPromise;
    }

    private void Finish(bool didGainLife)
    {
        Singleton<MenuController>.Shared.Hide(this);

        // The field is cleared before resolving, so a handler that calls Show again gets a fresh
        // promise.
        var endPromise = this.endPromise;
        this.endPromise = null;
        if (endPromise != null)
            endPromise.RaiseDidResolve(didGainLife);
    }
}
