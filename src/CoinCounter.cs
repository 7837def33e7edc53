/*
 * Shows the player's coin count through the NumericCounter base. While the game is selecting a
 * team, the value shown is reduced by the total cost of the chosen boosts.
 */
using UnityEngine;

public class CoinCounter : NumericCounter
{
    [SerializeField]
    private BasicButton buyButton;
    [SerializeField]
    private Transform centerPivot;

    public Transform CenterPivot
    {
        get
        {
            return this.centerPivot;
        }
    }

    protected override int LiveValue
    {
        get
        {
            int coins = Singleton<Player>.Shared.Coins;
            if (Singleton<Game>.Shared.State == Game.States.SelectingTeam)
            {
                // For example, 500 coins with boosts totalling 120 shows 380 during team selection
                // and 500 in any other state.
                coins -= Singleton<Boosts>.Shared.TotalCost;
            }
            return coins;
        }
    }

    public void SetActivation(bool isVisible, bool isInteractable)
    {
        gameObject.SetActive(isVisible);
        // Interactivity only toggles the button component, separately from the counter's
        // visibility.
        buyButton.enabled = isInteractable;
    }
}
