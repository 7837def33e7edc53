/*
 * Shows one jar purchase option. Change stores the option, fills in the localized title,
 * description, cost and one badge per listed rarity, then calls UpdateProgress, which counts owned
 * characters against countable characters of those rarities and shows the result as "count/total".
 * A buy-button click goes to an IAttemptBuyHandler through Hierarchy.HandleEvent. Once count
 * reaches total, a yes/no dialog must be accepted first. Update shows the title image only while
 * the attached tutorial highlight is activated.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BuyJarPanel:
	MonoBehaviour,
	BasicButton.IClickHandler {


	private Market.JarBuyOption option;


	[SerializeField]
	private TextMeshProUGUI titleText;
	[SerializeField] private Image titleImage;
	[SerializeField]
	private TextMeshProUGUI descriptionText;
	[SerializeField]
	private RectTransform badgeContainer;
	[SerializeField]
	private TextMeshProUGUI progressText;
	[SerializeField] private Text progressTextAlt;
	[SerializeField]
	private EconomyAmountStatus costStatus;
	[SerializeField]
	private Image badgePrefab;
	[SerializeField]
	private BasicButton buyButton;
	[SerializeField]
	private Image completedBadge;
	private int count;
	private int total;

	TutorialOverlayHighlight tutorialHightlight;

	/// <summary>
	/// Other buttons return false so they can be handled elsewhere. Below total, the handler's
	/// result is returned directly. At or above total (0/0 included) the confirmation dialog opens
	/// and true is returned whatever the player later answers.
	/// </summary>
	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if (source != buyButton)
			return false;

		if (count < total) {
			return Hierarchy.HandleEvent<IAttemptBuyHandler>(
				this,
				x => x.OnBuyAttempted(this));
		}

		Singleton<MenuController>.Shared.ShowYesNoMessage(
			ScriptLocalization.Get("YesNoDialogTitle"),
			ScriptLocalization.Get("YesNoDialogText"),
			delegate(bool accepted) {
				if (accepted) {
					Hierarchy.HandleEvent<IAttemptBuyHandler>(
						this,
						x => x.OnBuyAttempted(this));
				}
			},
			null, string.Empty, string.Empty
		);
		return true;
	}


	public Market.JarBuyOption Option {
		get { return option; }
	}


	/// <summary>
	/// Found by Hierarchy.HandleEvent starting from this panel; on the direct path its return value
	/// becomes the click result.
	/// </summary>
	public interface IAttemptBuyHandler {
		bool OnBuyAttempted(BuyJarPanel source);
	}

	/// <summary>
	/// The highlight is optional; without one, Update keeps titleImage hidden.
	/// </summary>
	void Start() {
		tutorialHightlight = GetComponent<TutorialOverlayHighlight> ();
	}


	/// <summary>
	/// Badges are appended, not replaced, so calling Change twice leaves two sets in
	/// badgeContainer. costStatus is used without the null check the text fields get.
	/// </summary>
	public void Change(Market.JarBuyOption option) {
		this.option = option;
		if (titleText != null) {
			titleText.text = ScriptLocalization.Get(option.Title);
		}

		if (descriptionText != null) {
			descriptionText.text = ScriptLocalization.Get(option.Description);
		}
		costStatus.Change(option.Cost);

		if (badgeContainer != null) {
			foreach (Market.JarBuyOption.RarityWithDropChance item in option.Rarities) {
				Image image = Instantiate(badgePrefab);
				// Only a Spanish system language selects the ES badge sprite.
				if (Application.systemLanguage == SystemLanguage.Spanish) {
					image.sprite = item.rarity.BadgeSpriteES;
				} else {
					image.sprite = item.rarity.BadgeSprite;
				}
				Hierarchy.ChangeParent(image, badgeContainer, false);
			}
		}
		UpdateProgress();
	}


	/// <summary>
	/// Does nothing until Change has supplied an option. Both counters restart from zero, so it can
	/// be called again after ownership changes.
	/// </summary>
	public void UpdateProgress() {
		if (option == null) {
			return;
		}

		this.count = 0;
		this.total = 0;
		foreach (Market.JarBuyOption.RarityWithDropChance rarityWithDropChance in option.Rarities) {
			// A rarity listed twice in option.Rarities counts its characters twice.
			foreach (Character character in Shopdex.Main.GetCharactersWithRarity(rarityWithDropChance.rarity)) {

				CharacterRecord record = Player.Shared.GetRecord(character);

				// Don't count unrevealed secret characters in the total.
				if (character.Availability != CharacterAvailabilities.RecipeOnly ||
					(character.Availability == CharacterAvailabilities.RecipeOnly && record.IsRevealed)) {
					this.total += 1;
				}

				// Ownership is counted even for unrevealed recipe-only characters, so owning one
				// raises count without raising total.
				if (record.IsOwned) {
					this.count += 1;
				}
			}
		}
		string text = count + "/" + total;
		if (progressText != null) {
			progressText.text = text;
		}
		if (progressTextAlt != null) {
			progressTextAlt.text = text;
		}

		// Completion styling is only ever switched on here. Nothing turns the badge off or
		// restores colour and alignment if count and total later differ. An option whose rarities
		// match no characters is shown as complete at 0/0.
		if (count == total) {
			completedBadge.gameObject.SetActive(true);
			if (progressText != null) {
				progressText.color = Color.white;
				progressText.alignment = TextAlignmentOptions.Left;
			}
			if (progressTextAlt != null) {
				progressTextAlt.color = Color.white;
				progressTextAlt.alignment = TextAnchor.MiddleLeft;
			}
		}
	}

	void Update() {
		if (titleImage != null) {
			if (tutorialHightlight != null && tutorialHightlight.IsActivated) {
				titleImage.gameObject.SetActive(true);
			} else {
				titleImage.gameObject.SetActive(false);
			}
		}
	}
}
