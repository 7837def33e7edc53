/*
 * Fills each serialized panel once at Start with the market's coin option of the same index, and
 * hides panels beyond the number of options.
 */
using UnityEngine;

public class BuyCoinsPage : MonoBehaviour
{
    [SerializeField] private BuyCoinsPanel[] panels;

    protected void Start()
    {
        for (var i = 0; i < panels.Length; i++)
        {
            var panel = panels[i];
            if (i < Singleton<Market>.Shared.CoinBuyOptions.Length)
            {
                var option = Singleton<Market>.Shared.CoinBuyOptions[i];
                panel.Change(option);
            }
            else
            {
                panel.gameObject.SetActive(false);
            }
        }
    }
}
