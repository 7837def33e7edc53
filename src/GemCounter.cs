/*
 * Shows the player's gem count through the NumericCounter base with no adjustment, and offers the
 * same pivot and visibility controls as the coin counter.
 */
using UnityEngine;

public class GemCounter : NumericCounter
{
    [SerializeField]
    private BasicButton buyButton;
    [SerializeField]
    private Transform centerPivot;

    public Transform CenterPivot
    {
        get
        {
            return centerPivot;
        }
    }

    protected override int LiveValue
    {
        get
        {
            return Singleton<Player>.Shared.Gems;
        }
    }

    public void SetActivation(bool isVisible, bool isInteractable)
    {
        gameObject.SetActive(isVisible);
        buyButton.enabled = isInteractable;
    }
}
