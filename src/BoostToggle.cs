/*
 * Drives one boost's toggle card in a menu by showing whether the boost is available and on, and
 * by switching it when its button is clicked. Awake captures the off-state sprite, text colour,
 * cost material and locked-text format from the scene so that later state changes can restore
 * them. Start fills in the localized description and the coin cost, then subscribes to the shared
 * Boosts change event so the card stays in step with the boost; OnDestroy unsubscribes. Enabling
 * succeeds only when the player's coins cover Boosts.TotalCost plus this boost's cost. Otherwise
 * the failure goes through the hierarchy to an IBoostEnableFailedHandler.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BoostToggle : MonoBehaviour, BasicButton.IClickHandler {
	[SerializeField] BoostNames boostName;

	[SerializeField] BasicButton button;
	[SerializeField] Image       backgroundImage;
	Sprite offSprite;
	[SerializeField] Sprite      onSprite;

	[SerializeField] Image                lockedOverlay;
	[SerializeField] TextMeshProUGUI      lockedDescription;
	/// <summary>
	/// Read from the locked label in Awake; its placeholder receives the one-based required level.
	/// </summary>
	string lockedDescriptionFormat;

	[SerializeField] TextMeshProUGUI descriptionText;
	Color offDescriptionColor;
	[SerializeField] Color onDescriptionColor;

	[SerializeField] TextMeshProUGUI costText;
	Material offCostMaterial;
	[SerializeField] Material onCostMaterial;
	Color costBaseColor;

	[SerializeField] int    warnPulses;
	[SerializeField] float  warnFlashDuration;
	[SerializeField] Color  warnFlashColor;

	[SerializeField] ParticleStorm coinStormPrefab;
	[SerializeField] float         coinStormDuration;
	CancelablePromise  coinStorm;

	[SerializeField] AudioClip enableSound;
	[SerializeField] AudioClip disableSound;

	[SerializeField] bool          isNew;
	[SerializeField] GameObject    badge;
	[SerializeField] TextMeshProUGUI textObject;

	/// <summary>
	/// Reached through Hierarchy.HandleEvent when a click cannot enable the boost because the coins
	/// fall short.
	/// </summary>
	public interface IBoostEnableFailedHandler {
		bool OnBoostEnableFailed(BoostNames boostName);
	}

	protected void Awake() {
		offSprite = backgroundImage.sprite;

		offDescriptionColor = descriptionText.color;

		offCostMaterial = costText.fontMaterial;
		costBaseColor = costText.color;

		lockedDescriptionFormat = lockedDescription.text;
	}
	protected void OnEnable() {
		// Skips the refresh when the Boosts singleton does not exist yet.
		if (Singleton<Boosts>.Shared != null) {
			ChangeVisuals(Singleton<Boosts>.Shared.IsAvailable(boostName), Singleton<Boosts>.Shared.GetState(boostName));
		}
	}
	protected void OnDisable() {
		costText.color = costBaseColor;
		// The colour is reset on the line above because a stopped WarnRoutine never reaches its
		// own reset.
		StopCoroutine("WarnRoutine");
		if (coinStorm != null) {
			coinStorm.Cancel();
		}
	}
	protected void Start() {
		descriptionText.text = I2.Loc.ScriptLocalization.Get(Singleton<Boosts>.Shared.GetDescription(boostName));

		if (isNew) {
			textObject.GetComponent<Canvas>().sortingLayerName = "UI";
		}

		costText.text = Singleton<Boosts>.Shared.GetCoinCost(boostName).ToString();

		Singleton<Boosts>.Shared.BoostDidChangeState += OnBoostDidChangeState;
	}

	protected void OnDestroy() {
		Singleton<Boosts>.Shared.BoostDidChangeState -= OnBoostDidChangeState;
	}

	void OnBoostDidChangeState(BoostNames name, bool state) {
		if (name != boostName) { return; }

		ChangeVisuals(Singleton<Boosts>.Shared.IsAvailable(boostName), state);
	}
	/// <summary>
	/// The background sprite and cost material follow the state read from Boosts, while isEnabled
	/// controls button interactivity and the locked overlay.
	/// </summary>
	void ChangeVisuals(bool isEnabled, bool visualState) {
		button.enabled = isEnabled;

		var state = Singleton<Boosts>.Shared.GetState(boostName);
		backgroundImage.sprite = state ? onSprite : offSprite;

		costText.fontMaterial = state ? onCostMaterial : offCostMaterial;
		costText.color = costBaseColor;
	
		lockedOverlay.gameObject.SetActive(!isEnabled);
		if (!isEnabled) {
			// The level index is zero-based, so index 2 shows as level 3.
			lockedDescription.text = string.Format(lockedDescriptionFormat, Singleton<Boosts>.Shared.GetRequiredLevelIndex(boostName) + 1);
		}

		StopCoroutine("WarnRoutine");
	}

	public bool OnClicked(BasicButton source) {
		if (source == button) {
			// While any tutorial navigation mode is active, the click is consumed but changes
			// nothing.
			if (Tutorial.State.NavigationMode != Tutorial.NavigationModes.None) {
				return true;
			}
			var wasOn = Singleton<Boosts>.Shared.GetState(boostName);
			if (wasOn) {
				Singleton<Boosts>.Shared.ChangeState(boostName, false);

				Singleton<MenuController>.Shared.CoinCounter.MakeLive();
				if (disableSound != null) {
					SoundPlayer.Play(disableSound);
				}
			}
			else {
				var boostCost = Singleton<Boosts>.Shared.GetCoinCost(boostName);
				// For example, with TotalCost 300 and a cost of 250, a balance of 500 coins is
				// below 550, so enabling fails.
				if (Singleton<Player>.Shared.Coins >= Singleton<Boosts>.Shared.TotalCost + boostCost) {
					Singleton<Boosts>.Shared.ChangeState(boostName, true);

					// Cancels the previous coin animation so that only one storm runs per card.
					if (coinStorm != null) { coinStorm.Cancel(); }
					coinStorm = coinStormPrefab.CreateAndPlay(Singleton<MenuController>.Shared.CoinCounter.CenterPivot, transform, coinStormDuration, boostCost);

					Singleton<MenuController>.Shared.CoinCounter.MakeLive();
					if (enableSound != null) {
						SoundPlayer.Play(enableSound);
					}
				}
				else {
					Hierarchy.HandleEvent<IBoostEnableFailedHandler>(this, x => x.OnBoostEnableFailed(boostName) );
				}
			}

			return true;
		}

		return false;
	}

	public void Warn() {
		StartCoroutine("WarnRoutine");
	}
	/// <summary>
	/// Plays warnPulses flashes back to back by stepping each Flash enumerator inside this
	/// coroutine.
	/// </summary>
	protected IEnumerator WarnRoutine() {
		for (int i = 0; i < warnPulses; ++i) {
			var pulse = Flash(warnFlashColor, warnFlashDuration);
			while (pulse.MoveNext()) { yield return pulse.Current; }
		}

		costText.color = costBaseColor;
	}
	/// <summary>
	/// Fades the cost text from the given colour back to the base colour using unscaled time, so it
	/// still animates when timeScale is zero.
	/// </summary>
	IEnumerator Flash(Color color, float duration) {
		var timer = 0.0f;
		while (timer < duration) {
			var lerp = Mathf.Clamp01(timer / duration);
			costText.color = Color.Lerp(color, costBaseColor, lerp);

			yield return null;

			timer += Time.unscaledDeltaTime;
		}

		costText.color = costBaseColor;
	}
}
