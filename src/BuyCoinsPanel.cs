/*
 * Shows one coin offer. When its buy button is clicked, it passes itself up the hierarchy to an
 * IAttemptBuyHandler and returns that handler's result.
 */
using TMPro;
using UnityEngine;

public class BuyCoinsPanel : MonoBehaviour, BasicButton.IClickHandler
{
    public interface IAttemptBuyHandler
    {
        bool OnBuyAttempted(BuyCoinsPanel source);
    }
    
    private Market.CoinBuyOption option;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI gainText;
    [SerializeField] private TextMeshProUGUI costText;
    [SerializeField] private BasicButton buyButton;

    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        // Clicks from any other button are reported as unhandled.
        if (source == buyButton)
        {
            return Hierarchy.HandleEvent<IAttemptBuyHandler>(source, x => x.OnBuyAttempted(this));
        }

        return false;
    }

    public Market.CoinBuyOption Option
    {
        get { return option; }
    }

    public void Change(Market.CoinBuyOption option)
    {
        this.option = option;
        titleText.text = I2.Loc.ScriptLocalization.Get(option.Title);
        // Adds group separators with at least one digit, so 12500 becomes "12,500" and 0 stays
        // "0".
        gainText.text = string.Format("{0:#,###0}", option.CoinsGained);
        costText.text = string.Format("{0:#,###0}", option.GemCost);
    }
}
