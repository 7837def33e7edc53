/*
 * Shows an amount's count in whichever text components are set and picks the icon sprite by
 * currency. Any other currency leaves the sprite unchanged.
 */
using UnityEngine;

using UnityEngine.UI;
using TMPro;

public class EconomyAmountStatus : MonoBehaviour {
	[SerializeField]
	TextMeshProUGUI number;
	[SerializeField]
	Text alternateNumber;
	[SerializeField]
	Image icon;
	[SerializeField]
	Sprite lifeSprite, coinSprite, gemSprite;

	public void Change(EconomyAmount amount) {
		if (number != null) {
			// The format adds group separators, so 12345 shows as 12,345 under a culture that uses
			// commas.
			number.text = string.Format("{0:#,###0}", amount.Count);
		}
		if (alternateNumber != null) {
			alternateNumber.text = string.Format("{0:#,###0}", amount.Count);
		}
		if (icon) {
			switch (amount.Currency) {
			case Currencies.Lives:
				icon.sprite = lifeSprite;
				break;
			case Currencies.Coins:
				icon.sprite = coinSprite;
				break;
			case Currencies.Gems:
				icon.sprite = gemSprite;
				break;
			}
		}
	}
}
