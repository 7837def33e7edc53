/*
 * Picks which of three content roots to show from the market's load state. It starts a load when
 * the market has not loaded yet and follows state changes while the page is enabled. Once the
 * market has loaded, it fills each panel with the gem option of the same index.
 */
using UnityEngine;

public class BuyGemsPage : MonoBehaviour
{
    [SerializeField] private RectTransform loadingContent;
    [SerializeField] private RectTransform loadIssueContent;
    [SerializeField] private RectTransform optionsContent;
    [SerializeField] private BuyGemsPanel[] options;

    protected void OnEnable()
    {
        var market = Singleton<Market>.Shared;
        // This is a Unity object test, so a missing or destroyed market skips both loading and
        // subscribing.
        if (market)
        {
            if (market.State == Market.States.NotLoaded)
            {
                market.Load();
            }

            // The state is applied once right away, so the page reflects it before any change
            // event arrives.
            OnMarketStateChanged(market.State);
            market.StateChanged += OnMarketStateChanged;
        }
    }

    protected void OnDisable()
    {
        var market = Singleton<Market>.Shared;
        if (market)
        {
            market.StateChanged -= OnMarketStateChanged;
        }
    }
    
    private void OnMarketStateChanged(Market.States state)
    {
        var isLoading = false;
        var isLoadIssue = false;
        var isLoaded = false;
        if (state == Market.States.Loaded)
        {
            isLoaded = true;
            for (var i = 0; i < options.Length; i++)
            {
                var panel = options[i];
                if (i < Singleton<Market>.Shared.GemBuyOptions.Length)
                {
                    var option = Singleton<Market>.Shared.GemBuyOptions[i];
                    panel.Change(option);
                }
                else
                {
                    // If it's unclear what to do, show all of it
                    panel.gameObject.SetActive(true);
                }
            }
        }
        else if (state == Market.States.Loading)
        {
            isLoading = true;
        }
        else
        {
            isLoadIssue = true;
        }


        loadingContent.gameObject.SetActive(isLoading);
        loadIssueContent.gameObject.SetActive(isLoadIssue);
        optionsContent.gameObject.SetActive(isLoaded);
    }
}
