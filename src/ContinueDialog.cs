/*
 * Runs a timed offer to extend the current play session, paid with gems or an ad. OnBegan resets
 * the countdown and shows the ad button only when an ad is ready. Update drains the timer while
 * this menu is the key menu, and OnClicked settles the offer through one of the two buttons. The
 * isResolved flag is shared by every path: once it is set, clicks, back presses and the countdown
 * stop acting.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Menu))]
public class ContinueDialog : Singleton<ContinueDialog>, BasicButton.IClickHandler, IMenuListener {
	private Menu menu;

	[SerializeField] Image timerForeground;
	[SerializeField] TextMeshProUGUI timerText;
	[SerializeField] TextMeshProUGUI timeExtGemCostText;
	[SerializeField] BasicButton useGemsButton;
	[SerializeField] BasicButton watchAdButton;

	[SerializeField] float duration;
    private float timer;
	[SerializeField] private int gemCost;
	[SerializeField] float extendTimeGems;
	[SerializeField] float extendTimeAd;

	private bool isResolved;

	/// <summary>
	/// These counters only feed the debug log lines in the ad path; nothing resets them, so they
	/// count across every showing.
	/// </summary>
	private int adWatchAttemptCount = 0;
	private int adResolveAttemptCount = 0;

	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if(isResolved == true) {
			return true;
		}
		Singleton<Play>.Shared.scoreCounter.ManualDestroyTMP();
		if(source == this.useGemsButton) {
			if(isResolved == false) {
				using(Persistence.ISave save = Persistence.BeginSave()) {
					if(Singleton<Player>.Shared.TrySpendGems(gemCost, save)) {
						isResolved = true;

						Analytics.ReportExtendRoundTimeBought(this.gemCost);

						Singleton<Play>.Shared.OnExtendedPlaySession(this.extendTimeGems);

						Singleton<MenuController>.Shared.AnimateEconomyUpdate().DidEnd(() => {
							Singleton<MenuController>.Shared.Hide(this);
						});
					}
					else {
						// When spending fails, isResolved stays false, so the player can retry.
						// While the buy dialog is the key menu, Update stops the countdown, and
						// OnResumed refills it on return.
						Singleton<MenuController>.Shared.GemCounter.Warn();
						Singleton<BuyDialog>.Shared.Show(BuyDialog.Pages.Gems);
					}
				}
			}
			return true;
		}
		else if(source == this.watchAdButton) {
			if(isResolved == false) {
				// Set before the ad plays so extra taps, the back button and the timeout cannot
				// hide the dialog while the ad runs; both ad outcomes hide it in the callback.
				isResolved = true;
				Debug.Log("AdWatchAttemptCount " + (++adWatchAttemptCount));
				Singleton<Ads>.Shared.Play(Ads.AdWatchReasons.ExtendTime).DidResolve((adWatchSuccess) => {
					Debug.Log("AdResolveAttemptCount " + (++adResolveAttemptCount));
					if (adWatchSuccess){
						Singleton<PlayMenu>.Shared.ClearVignette(false);
						Singleton<Play>.Shared.OnExtendedPlaySession(extendTimeAd);
					}
					else{
						if (Debug.isDebugBuild){
							Debug.Log("Ad Watch Failed - Continue Dialog");
						}
						// A failed ad still calls OnExtendedPlaySession, with zero extra time.
						Singleton<Play>.Shared.OnExtendedPlaySession(0);
					}
					Singleton<MenuController>.Shared.Hide(this);
				});
			}
			return true;
		}
		return false;
    }
	void IMenuListener.OnBegan() {
		timer = duration;
		isResolved = false;
		UpdateTimerVisuals();

		bool adsAreReady = Singleton<Ads>.Shared.IsReadyToPlay;
		watchAdButton.gameObject.SetActive(adsAreReady);

		if(adsAreReady == true) {
			Analytics.ReportAdPresented(Ads.AdWatchReasons.ExtendTime);
		}
	}
    void IMenuListener.OnEnded() { }
    void IMenuListener.OnSuspended() { }
    void IMenuListener.OnResumed() {
		timer = duration;
		UpdateTimerVisuals();
	}
    void IMenuListener.OnBackClicked() {
        if (this.isResolved) {
            return;
        }
        Singleton<MenuController>.Shared.Hide(this);
    }

    public Menu Menu {
        get {
            return menu;
        }
    }

    protected void Awake() {
		menu = GetComponent<Menu>();
        Register();
    }

	private void Start(){
		timeExtGemCostText.text = gemCost.ToString();
	}

    public bool ShowIfReady() {
        Singleton<MenuController>.Shared.Show(this);
        return true;
    }

    protected void Update() {
		if(this.isResolved == false && Singleton<MenuController>.Shared.KeyMenu.gameObject == this.gameObject) {
			// Unscaled time keeps the countdown running even when Time.timeScale is zero.
			this.timer -= Time.unscaledDeltaTime;
			this.UpdateTimerVisuals();
			// Hiding waits while either button is held, so a press begun just before zero can
			// still complete.
			if(this.timer < 0.0f && this.useGemsButton.IsPressInProgress == false && this.watchAdButton.IsPressInProgress == false) {
				Singleton<MenuController>.Shared.Hide(this);
				this.isResolved = true;
			}
		}
    }

	private void UpdateTimerVisuals() {
		this.timerForeground.fillAmount = Mathf.Clamp01(timer / duration);
		// Shows whole seconds rounded up and never below 1. With timer 4.3 the label reads 5, and
		// at 0.2 it reads 1. At -0.1, FloorToInt gives -1, which is clamped to 0, so the label
		// still reads 1.
		timerText.text = (1 + Mathf.Max(Mathf.FloorToInt(timer), 0)).ToString();
	}
}
