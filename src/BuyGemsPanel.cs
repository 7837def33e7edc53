/*
 * Shows one gem offer, either with a plain price or as a discount with the full price crossed out.
 * Buy clicks are forwarded, with the option, to an IAttemptBuyHandler up the hierarchy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuyGemsPanel : MonoBehaviour, BasicButton.IClickHandler
{
	public interface IAttemptBuyHandler
	{
		bool OnBuyClicked(BuyGemsPanel panel, Market.GemBuyOption option);
	}

	private Market.GemBuyOption option;
	[SerializeField] private TextMeshProUGUI gainText;
	[SerializeField] private TextMeshProUGUI costText;
	[SerializeField] private TextMeshProUGUI costTextFull; // for discounted gems

	[SerializeField] private TextMeshProUGUI optionTitle;
	[SerializeField] private Image optionIcon;
	[SerializeField] private BasicButton buyButton;
	[SerializeField] private GameObject discountLabel;
	[SerializeField] private Image priceCrossOff;

	private bool isDiscounted;
	
	
	bool BasicButton.IClickHandler.OnClicked(BasicButton source)
	{
		if (source == buyButton)
		{
			// The handler's answer is ignored; a click on the buy button always reports handled.
			Hierarchy.HandleEvent<IAttemptBuyHandler>(this, x => x.OnBuyClicked(this, option));
			return true;
		}

		return false;
	}

	public void Change(Market.GemBuyOption option)
	{
		this.option = option;

		// A null option is stored but leaves the previous text, icon and discount state on screen.
		if (option != null)
		{
			gainText.text = string.Format("{0:#,###0}", option.GemsGained);
			optionTitle.text = I2.Loc.ScriptLocalization.Get(option.Title);
			optionIcon.sprite = option.OptionIcon;
			// An offer counts as discounted when InternalIdFull is non-empty; LocalizedCostFull
			// then fills the crossed-out price.
			isDiscounted = option.InternalIdFull != null && option.InternalIdFull.Length > 0;

			// hide strike through costs for non-discounted offers
			if(isDiscounted )
			{
				priceCrossOff.gameObject.SetActive(true);
				discountLabel.SetActive(true);
				costText.text = option.LocalizedCost.ToString();
				costTextFull.gameObject.SetActive(true);
				costTextFull.text = option.LocalizedCostFull.ToString();
			}
			else
			{
				discountLabel.SetActive(false);
				priceCrossOff.gameObject.SetActive(false);
				costText.text = option.LocalizedCost.ToString();
				costTextFull.gameObject.SetActive(false);
			}
		}
	}
}
