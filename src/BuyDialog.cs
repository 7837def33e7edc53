/*
 * Runs the shop menu with three pages (jars, coins and gems), each chosen by the tab at the same
 * index as its Pages value. Show switches the page, pulls that tab forward and opens the menu
 * through MenuController. Buy panels report purchases up the hierarchy to the matching handler
 * here. The handler asks Market to buy, animates the coin and gem counters and, on failure, warns
 * and jumps to the page of the missing currency. Particle storms started after purchases are kept
 * in a list and cancelled when the player backs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Menu))]
public class BuyDialog : Singleton<BuyDialog>, BuyJarPanel.IAttemptBuyHandler, BuyCoinsPanel.IAttemptBuyHandler, BuyGemsPanel.IAttemptBuyHandler, IMenuListener, Tab.IResponder
{
    /// <summary>
    /// None is -1, so Jars, Coins and Gems are 0, 1 and 2 and double as indices into tabs; None
    /// must not be used as an index.
    /// </summary>
    public enum Pages
    {
        None = -1,
        Jars,
        Coins,
        Gems
    }

    private Menu menu;
    private Pages page;

    [SerializeField] private Tab[] tabs; // These mostly just do what menu nav does.
    [SerializeField] private RectTransform tabContainer;
    [SerializeField] private RectTransform currentTabContainer; // Highlighted tabs get moved here
    [SerializeField] private BuyJarsPage buyJarsPage;
    [SerializeField] private BuyCoinsPage buyCoinsPage;
    [SerializeField] private BuyGemsPage buyGemsPage;
    [SerializeField] private ParticleStorm coinStorm;
    [SerializeField] private ParticleStorm gemStorm;

    [SerializeField] private UnityEngine.UI.ScrollRect unjarViewport;
    [SerializeField] private UnityEngine.UI.ScrollRect coinViewport;
    [SerializeField] private UnityEngine.UI.ScrollRect gemViewport;
    
    private List<CancelablePromise> unimportantAnimations;
    /// <summary>
    /// Gates only the gem storm after a gem purchase; Awake sets it to true.
    /// </summary>
    public bool buySuccess;

    void Tab.IResponder.OnClicked(Tab source)
    {
        // Outside the tutorial's full navigation mode, tab clicks are ignored entirely.
        if (Tutorial.State.NavigationMode != Tutorial.NavigationModes.All)
            return;
            
        // We let these be sloppy with mouse/touch, as they're extremely convenient.
        for (var i = 0; i < tabs.Length; i++)
        {
            if (tabs[i] == source)
            {
                ChangeMode((Pages) i);
                break;
            }
        }

        // This runs even when source matches no tab, in which case every tab is unpulled.
        UpdatePulledTab(source);
    }

	void IMenuListener.OnBegan()
    {
		// The jars page progress is refreshed whenever the menu begins and again when it resumes
		// after being suspended.
		buyJarsPage.UpdateProgress();
	}

	void IMenuListener.OnEnded()
	{
	}
	
    void IMenuListener.OnSuspended()
    {
    }
    
    void IMenuListener.OnResumed()
    {
	    buyJarsPage.UpdateProgress();
    }

    void IMenuListener.OnBackClicked()
    {
        // Cancel all the unimportant animations.
        for (var i = 0; i < unimportantAnimations.Count; i++)
        {
            unimportantAnimations[i].Cancel();
        }

        unimportantAnimations.Clear();
        Singleton<MenuController>.Shared.Hide(this);
    }

    bool BuyGemsPanel.IAttemptBuyHandler.OnBuyClicked(BuyGemsPanel panel, Market.GemBuyOption option)
    {
        // Remembers the gem list's scroll position so that ScrollRectFix can restore it.
        ChangeScrollNormalizedPosition(gemViewport);
        if (option != null)
        {
            // The purchase runs inside PendingPurchaseDialog: the first delegate starts it and the
            // second receives whether it succeeded. Counters are refreshed either way. The storm
            // of GemsGained particles flies from this panel to the gem counter only on success,
            // and only while buySuccess is true.
            Singleton<PendingPurchaseDialog>.Shared.Show
            (
                () => { Singleton<Market>.Shared.AttemptBuy(option); },
                isSuccessful =>
                {
                    Singleton<MenuController>.Shared.AnimateEconomyUpdate();
                    if (isSuccessful && buySuccess)
                    unimportantAnimations.Add(gemStorm.CreateAndPlay(panel.transform, Singleton<MenuController>.Shared.GemCounter.CenterPivot, 0.5f, option.GemsGained));
                }
            );
        }
        
        // A null option does nothing, yet the click still counts as handled.
        return true;
    }

    bool BuyJarPanel.IAttemptBuyHandler.OnBuyAttempted(BuyJarPanel source)
    {
        ChangeScrollNormalizedPosition(unjarViewport);
        
        // Tutorial progress is advanced and reported before the purchase, so failed attempts count
        // too.
        Singleton<Tutorial>.Shared.IncrementFTUProgress();
        Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);
        
        var option = source.Option;
        var result = Singleton<Market>.Shared.AttemptBuy(option);
        if (result.WasSuccessful)
        {
	        // When the prize is gems, the gem counter animates to the balance minus the prize and
	        // stops short of it: 120 gems after receiving 20 animates to 100. The coin branch does
	        // the same for coins, and any other prize refreshes both counters normally.
	        if(result.Received.Currency == Currencies.Gems)
	        {
		        Singleton<MenuController>.Shared.CoinCounter.AnimateTo(Singleton<Player>.Shared.Coins);
		        Singleton<MenuController>.Shared.GemCounter.AnimateTo(Singleton<Player>.Shared.Gems - result.Received.Count);
	        }
	        else if(result.Received.Currency == Currencies.Coins)
	        {
		        Singleton<MenuController>.Shared.CoinCounter.AnimateTo(Singleton<Player>.Shared.Coins - result.Received.Count);
		        Singleton<MenuController>.Shared.GemCounter.AnimateTo(Singleton<Player>.Shared.Gems);
	        }
	        else
	        {
				Singleton<MenuController>.Shared.AnimateEconomyUpdate();
	        }

			// In restricted tutorial navigation the shop is hidden before the unjar dialog is
			// shown; otherwise it is not hidden.
			if (Tutorial.State.NavigationMode != Tutorial.NavigationModes.All)
		        Singleton<MenuController>.Shared.Hide(this);
			
			Singleton<MenuController>.Shared.Show(Singleton<UnjarDialog>.Shared);
            Singleton<UnjarDialog>.Shared.ChangeResult(result, source.Option);
        }
        else if (option.Cost.Currency == Currencies.Gems)
        {
            Singleton<MenuController>.Shared.GemCounter.Warn();
            if (Tutorial.State.NavigationMode == Tutorial.NavigationModes.All)
            {
                ChangeMode(Pages.Gems);
                UpdatePulledTab(tabs[(int) Pages.Gems]);
            }
        }
        else
        {
            Singleton<MenuController>.Shared.CoinCounter.Warn();
            if (Tutorial.State.NavigationMode == Tutorial.NavigationModes.All)
            {
                ChangeMode(Pages.Coins);
                UpdatePulledTab(tabs[(int) Pages.Coins]);
            }
        }

        return true;
    }

    bool BuyCoinsPanel.IAttemptBuyHandler.OnBuyAttempted(BuyCoinsPanel source)
    {
        // Coin options are priced in gems, so a failure always warns the gem counter and switches
        // to the gems page, with no tutorial check.
        ChangeScrollNormalizedPosition(coinViewport);
        
        var option = source.Option;
        var result = Singleton<Market>.Shared.AttemptBuy(option);
        if (result.WasSuccessful)
        {
            Singleton<MenuController>.Shared.AnimateEconomyUpdate();
            // The storm sends CoinsGained particles from the panel to the coin counter and is kept
            // so that backing out can cancel it.
            unimportantAnimations.Add(coinStorm.CreateAndPlay(source.transform, Singleton<MenuController>.Shared.CoinCounter.CenterPivot, 0.5f, option.CoinsGained));
            
        }
        else
        {
            Singleton<MenuController>.Shared.GemCounter.Warn();
            ChangeMode(Pages.Gems);
            UpdatePulledTab(tabs[(int) Pages.Gems]);
        }
        
        return true;
    }

    protected void Awake()
    {
        Register();
        
        menu = GetComponent<Menu>();
        // Starting at None means the first ChangeMode call is never skipped as a repeat.
        page = Pages.None;
        unimportantAnimations = new List<CancelablePromise>();
        
        buySuccess = true;
    }

    /// <summary>
    /// page must not be None, since tabs[(int)page] would index -1. The menu is shown only when it
    /// has not already begun, so calling Show while the menu is open just switches the page.
    /// </summary>
    public void Show(Pages page)
    {
        ChangeMode(page);
        if (page == Pages.Jars && Singleton<Game>.Shared.State != Game.States.Playing)
        {
            Singleton<Boosts>.Shared.Clear();
            Singleton<MenuController>.Shared.CoinCounter.MakeLive();
        }

        UpdatePulledTab(tabs[(int) page]);
        if(!menu.IsBegun)
        	Singleton<MenuController>.Shared.Show(this);
    }

    public void ChangeMode(Pages page)
    {
        // The jostler is marked selected before the early return, so picking the jars page again
        // outside play still marks it.
        if (page == Pages.Jars && Singleton<Game>.Shared.State != Game.States.Playing)
        {
            Singleton<MenuController>.Shared.LeftFooterButton.BuyJarsJostler.HasBeenSelected();
        }
        
        if (this.page == page)
            return;
        // Outside play, entering the jars page clears boosts and makes the coin counter live
        // again.
        if (page == Pages.Jars && Singleton<Game>.Shared.State != Game.States.Playing) 
        {
			Singleton<Boosts>.Shared.Clear();
            Singleton<MenuController>.Shared.CoinCounter.MakeLive();
        }

        this.page = page;
        buyJarsPage.gameObject.SetActive(page == Pages.Jars);
        buyCoinsPage.gameObject.SetActive(page == Pages.Coins);
        buyGemsPage.gameObject.SetActive(page == Pages.Gems);
    }

    private void UpdatePulledTab(Tab pulledTab)
    {
        for (var i = 0; i < tabs.Length; i++)
        {
            var tab = tabs[i];
            if (tab == pulledTab)
            {
                tab.ChangePulled(true);
                Hierarchy.ChangeParent(tab, currentTabContainer, false);
            }
            else
            {
                tab.ChangePulled(false);
                Hierarchy.ChangeParent(tab, tabContainer, false);
            }
        }

        var index = 0;
        // Unpulled tabs are stacked in reverse array order: pulling Coins from Jars, Coins, Gems
        // puts Gems at sibling 0 and Jars at sibling 1.
        for (var i = tabs.Length - 1; i >= 0; i--)
        {
            var tab = tabs[i];
            if (tab == pulledTab)
                continue;

            tab.transform.SetSiblingIndex(index++);
        }
	  
        // Any tab change resets the scroll positions of all three lists.
        ResetScrollNormalizedPosition(unjarViewport);
        ResetScrollNormalizedPosition(coinViewport);
        ResetScrollNormalizedPosition(gemViewport);
    }


	/// Used when tapping on the viewport
	/// It activates scroll snapping, which is annoying, this turns off the snapping while we're actually scrolling.
	/// We keep track of the scroll position so it go back there after we end scrolling, otherwise the scroll view can be
	/// a bit jarring
	private void ChangeScrollNormalizedPosition(UnityEngine.UI.ScrollRect viewPort)
	{
		viewPort.GetComponent<ScrollRectFix>().normalizedPosition = viewPort.normalizedPosition;
	}

	private void ResetScrollNormalizedPosition(UnityEngine.UI.ScrollRect viewPort)
	{
		viewPort.GetComponent<ScrollRectFix>().ResetScrollPosition();
	}
}
