/*
 * Controls the team selection menu. It renders one PendingTeamMemberView per slot from Team state
 * and routes slot clicks to the collection, buy and market dialogs. On Go, it charges the enabled
 * boosts' total cost and then confirms the team. All slot views refresh when the menu begins and
 * when a bonus slot unlocks, and a single slot refreshes on each Team.TeamMemberUpdated.
 * Subscriptions are made in Start, after the Awake calls have registered the singletons, and are
 * removed in OnDestroy.
 */
using UnityEngine;


[RequireComponent(typeof(Menu))]
public class TeamSelectionMenu : Singleton<TeamSelectionMenu>, BasicButton.IClickHandler, IMenuListener, BoostToggle.IBoostEnableFailedHandler
{
    Menu menu;


    [SerializeField]
    PendingTeamMemberView[] pendingTeamMemberViews;

    [SerializeField]
    BasicButton goButton;

    [SerializeField]
    BoostToggle[] boostToggles;

    [SerializeField]
    GameObject selectTeamTitle;


    #region IMenuListener implementation
    void IMenuListener.OnBegan()
    {
        UpdatePendingTeamMemberViews();
    }


    void IMenuListener.OnEnded()
    {
    }


    void IMenuListener.OnSuspended()
    {
    }


    void IMenuListener.OnResumed()
    {
    }


    void IMenuListener.OnBackClicked()
    {
        Game.Shared.ReturnHome();

        MenuController.Shared.CoinCounter.MakeLive();
    }
    #endregion


    #region OnClickHandler implementation

    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (source == goButton)
        {
            // With an empty team, Go swallows the click and does nothing.
            if (Team.Shared.MemberCount == 0)
            {
                return true;
            }

            Tutorial.Shared.IncrementFTUProgress();
            Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);
          
            bool didSpendCoins;
            // The coin spend runs in its own save scope that closes before the team is confirmed.
            // If the spend fails, the enabled boosts are flagged instead.
            using (Persistence.ISave save = Persistence.BeginSave())
            {
                didSpendCoins = Player.Shared.TrySpendCoins(Boosts.Shared.TotalCost, save);
            }
            if (!didSpendCoins)
            {
                WarnBoostCost();
            }
            else
            {
                MenuController.Shared.AnimateEconomyUpdate();
                Game.Shared.ConfirmTeam();
            }
            return true;            
        }

        return false;
    }

    #endregion


    protected void Awake()
    {
        Register();
        menu = GetComponent<Menu>();
    }
    

    protected void Start()
    {
        Team.Shared.TeamMemberUpdated += OnTeamMemberUpdated;
        Player.Shared.BonusSlotUnlocked += UpdatePendingTeamMemberViews;
    }

    protected void OnDestroy()
    {
        Team.Shared.TeamMemberUpdated -= OnTeamMemberUpdated;
        Player.Shared.BonusSlotUnlocked -= UpdatePendingTeamMemberViews;
    }


    /// <summary>
    /// Slots fill in order: current members, then empty add slots up to MemberLimit, then at most
    /// one account-level lock and at most one buyable slot. Views past those are not touched.
    /// Example: with 6 views, 3 members, a limit of 4 and both unlocks pending, you get members in
    /// 0 to 2, an empty slot 3, a locked slot 4 and a buyable slot 5.
    /// </summary>
    void UpdatePendingTeamMemberViews()
    {
        Team team = Team.Shared;

        bool alreadyProcessedAccountLevelLock = false;
        bool alreadyProcessedGemLock = false;
        for (int i = 0; i < pendingTeamMemberViews.Length; i++)
        {
            PendingTeamMemberView view = pendingTeamMemberViews[i];
            if (i < team.MemberCount)
            {
                Character member = team.GetMember(i);
                CharacterRecord record = Player.Shared.GetRecord(member);
                view.ChangeCharacter(member, record.LevelIndex);
            }
            else if (i < team.MemberLimit)
            {
                view.ChangeCharacter(null, -1);
            }
            else if (!Player.Shared.IsLevelBasedSlotUnlocked && !alreadyProcessedAccountLevelLock)
            {
                view.MakeLockedByAccountLevel();
                alreadyProcessedAccountLevelLock = true;
            }
            else if (!Player.Shared.IsPremiumSlotUnlocked && !alreadyProcessedGemLock)
            {
                view.MakeBuyable();
                alreadyProcessedGemLock = true;
            }
        }

        // The title is hidden only once two or more members are chosen.
        if (Team.Shared.MemberCount > 1)
        {
            HideSelectTeamTitle();
        }
    }


    public void OnReplaceClicked(int slotIndex)
    {
        // Acts only when the tutorial is not guiding navigation, or is guiding team member
        // assignment.
        if (Tutorial.State.NavigationMode == Tutorial.NavigationModes.None
            || Tutorial.State.NavigationMode == Tutorial.NavigationModes.TeamMemberAssignment)
        {
            CollectionDialog.Shared.BeginReplace(slotIndex);
            CollectionDialog.Shared.Show(false);
            // Picking an empty slot while owning fewer characters than the team can hold also
            // opens the jar shop page.
            if (Team.Shared.MemberCount <= slotIndex && Player.Shared.CharactersOwned < Team.Shared.MemberLimit)
            {
                BuyDialog.Shared.Show(BuyDialog.Pages.Jars);
            }
        }
    }


    public void OnBuyClicked()
    {
        if (Tutorial.State.NavigationMode == Tutorial.NavigationModes.None)
        {
            Market.EconomyBuyResult result = Market.Shared.AttemptBuyPremiumSlot();
            if (result.WasSuccessful )
            {
                MenuController.Shared.AnimateEconomyUpdate();
                UpdatePendingTeamMemberViews();
                // Treats the newly bought slot as the last one within the limit, index MemberLimit
                // - 1, and plays its unlock effect.
                pendingTeamMemberViews[Team.Shared.MemberLimit - 1].PlayUnlockEffect();
            }
            else
            {
                MenuController.Shared.GemCounter.Warn();
                BuyDialog.Shared.Show(BuyDialog.Pages.Gems);
            }
        }
    }


    /// <summary>
    /// Refreshes only the affected slot from the member at slotIndex. Indices past the last view
    /// are ignored.
    /// </summary>
    public void OnTeamMemberUpdated(int slotIndex,  Team.TeamMemberUpdateModes mode)
    {
        if (slotIndex < pendingTeamMemberViews.Length)
        {
            Character member = Team.Shared.GetMember(slotIndex);
            CharacterRecord record = Player.Shared.GetRecord(member);
            pendingTeamMemberViews[slotIndex].ChangeCharacter(member, record.LevelIndex);
        }

        if (Team.Shared.MemberCount > 1)
        {
            HideSelectTeamTitle();
        }
    }


    /// <summary>
    /// Any failed boost enable opens the coins page and reports the failure as handled.
    /// </summary>
    public bool OnBoostEnableFailed(BoostNames boostName)
    {
        BuyDialog.Shared.Show(BuyDialog.Pages.Coins);
        return true;
    }


    /// <summary>
    /// Toggle i is matched to BoostNames value i, so boostToggles must follow the enum order.
    /// </summary>
    void WarnBoostCost()
    {
        MenuController.Shared.CoinCounter.Warn();

        // warn every enabled boost
        for (int i = 0; i < boostToggles.Length; i++)
        {
            BoostToggle boostToggle = boostToggles[i];
            if (Boosts.Shared.GetState((BoostNames) i))
            {
                boostToggle.Warn();
            }
        }
    }


    /// <summary>
    /// The title object stays active only on tall screens.
    /// </summary>
    void HideSelectTeamTitle()
    {
        selectTeamTitle.SetActive(ScreenUtils.IsTall);
    }
}
