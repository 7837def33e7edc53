/*
 * Decides whether a shop button should shake and drives two Jostle components from that decision.
 * Each Update method checks one rule and passes the result to DoJostle: an affordable jar that can
 * yield an unowned playable character, an owned character at or past its max level index, or a
 * given character at max level. Once the button is selected this session, the main jostle stops
 * except during the unlock-second-character tutorial step. The notification jostle then switches
 * to the clicked delay.
 */
using UnityEngine;

public class BuyJarsJostler : MonoBehaviour {
	[SerializeField]
	float notificationJostleSpeedInitial = 2f;
	[SerializeField]
	float notificationJostleSpeedClicked = 5f;
	[SerializeField]
	Jostle jostle;
	[SerializeField]
	Jostle notificationJostle;
	[SerializeField]
	Rarity[] rarities;
	[SerializeField]
	bool selectedThisSession;

	void OnDisable() {
		if(notificationJostle != null) {
			notificationJostle.gameObject.SetActive(false);
		}
	}

	public void UpdateBuyJarsJostle() {
		bool jostleEligible = false;
		Market market = Singleton<Market>.Shared;
		if (market != null) {
			// The loop stops as soon as one option qualifies, and options the player cannot pay
			// for in coins or gems are skipped.
			for (int i = 0; i < market.JarBuyOptions.Length && ! jostleEligible; ++ i) {
				Market.JarBuyOption option = market.JarBuyOptions[i];

				if (option.Cost.Currency == Currencies.Coins && Singleton<Player>.Shared.Coins < option.Cost.Count) {
					continue;
				} else if (option.Cost.Currency == Currencies.Gems && Singleton<Player>.Shared.Gems < option.Cost.Count) {
					continue;
				}

				// Each rarity in the option's list is searched for a playable character the player
				// does not own yet.
				foreach(var rw in option.Rarities) {
					var rar =rw.rarity;
					var charactersWithRarity = Shopdex.Main.GetCharactersWithRarity(rar);
					for (int j = 0; j < charactersWithRarity.Length && !jostleEligible; ++ j) {
						var character = charactersWithRarity[j];
						if(character.Availability == CharacterAvailabilities.Playable) {
							var rec = Singleton<Player>.Shared.GetRecord(character);
							if(rec.IsOwned) {
								continue;
							}
							jostleEligible = true;
							break;
						}
					}
				}
			}
		}
		DoJostle(jostleEligible);
	}

	public void UpdateLevelUpJostle() {
		bool jostleEligible = false;
		foreach (var character in Shopdex.Main.Characters) {
			var record = Singleton<Player>.Shared.GetRecord(character);
			if(! record.IsOwned) {
				continue;
			}
			if(record.LevelIndex >= record.LevelIndexMax) {
				jostleEligible = true;
				break;
			}
		}
		DoJostle(jostleEligible);
	}

	public void UpdateShopkinJostle(Character shopkin) {
		bool jostleEligible = false;
		var record = Singleton<Player>.Shared.GetRecord(shopkin);
		if(record.LevelIndex >= record.LevelIndexMax) {
			jostleEligible = true;
		}
		DoJostle(jostleEligible);
	}

	void DoJostle(bool shouldShake) {
		if (!shouldShake) {
			// Losing eligibility clears the selected flag, so the next eligible state shakes again
			// with the initial notification delay.
			selectedThisSession = false;
		}

		jostle.enabled = shouldShake && (!selectedThisSession || Tutorial.FunnelProgress == Tutorial.TutorialFunnel.UnlockSecondCharacterNow);

		//Notification
		if(notificationJostle != null) {
			notificationJostle.gameObject.SetActive(shouldShake);
			notificationJostle.ChangeJostleDelay(shouldShake && ! selectedThisSession? notificationJostleSpeedInitial: notificationJostleSpeedClicked);
		}
	}

	void Start() {
		selectedThisSession = false;
	}

	public void HasBeenSelected() {
		selectedThisSession = true;
	}
}
