/*
 * Runs the title screen. It routes button clicks to dialogs and gameplay according to the
 * tutorial's navigation mode. It keeps the quest panels and daily timer in step with player
 * events. When the menu begins or resumes, it refreshes everything and starts AnimateIn, which
 * checks for an announcement after the menu's animations settle. Awake picks a wide or tall set of
 * interface elements from the screen shape, and Start hides the other set. Leaving or suspending
 * the menu stops that coroutine and cancels any announcement.
 */
using I2.Loc;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// a scene in the game that represents there the user can see all top level UI including
/// the play button, settings button, currency, etc. It shows up when you start the app.
/// </summary>
[RequireComponent(typeof(Menu))]
public class TitleMenu : Singleton<TitleMenu>, BasicButton.IClickHandler, IMenuListener
{
    /// <summary>
    /// Groups one layout's widgets, so the wide and tall layouts can be swapped as one.
    /// </summary>
    [Serializable]
    public class InterfaceElements
    {
        [SerializeField]
        private RectTransform container;

        [SerializeField]
        private BasicButton inboxButton;

        [SerializeField]
        private BasicButton settingsButton;

        [SerializeField]
        private QuestView mainlineQuestStatus;

        [SerializeField]
        private QuestView dailyQuestStatus;

        [SerializeField]
        private TextMeshProUGUI dailyTimerText;

        [SerializeField]
        private BasicButton skipButton;

        [SerializeField]
        private MoreGamesContainer moreGames;

        public RectTransform Container
        {
            get
            {
                return container;
            }
        }

        public BasicButton InboxButton
        {
            get
            {
                return inboxButton;
            }
        }

        public BasicButton SettingsButton
        {
            get
            {
                return settingsButton;
            }
        }

        public QuestView MainlineQuestStatus
        {
            get
            {
                return mainlineQuestStatus;
            }
        }

        public QuestView DailyQuestStatus
        {
            get
            {
                return dailyQuestStatus;
            }
        }

        public TextMeshProUGUI DailyTimerText
        {
            get
            {
                return dailyTimerText;
            }
        }

        public BasicButton SkipButton
        {
            get
            {
                return skipButton;
            }
        }

        public MoreGamesContainer MoreGames
        {
            get
            {
                return moreGames;
            }
        }
    }

    [SerializeField]
    private BasicButton playButton;

    [SerializeField]
    private InterfaceElements wideElements;

    [SerializeField]
    private InterfaceElements tallElements;

    /// <summary>
    /// The layout in use, fixed in Awake, which every handler reads through.
    /// </summary>
    private InterfaceElements elements;

    [SerializeField]
    private ParticleStorm gemStormPrefab;

    /// <summary>
    /// The life-spend animation started by OnPlayClicked, which blocks other clicks while it runs.
    /// </summary>
    private CancelablePromise pendingAnimation;

    private Coroutine animateInRoutine;

    /// <summary>
    /// Returns true for every button it recognises, even when the navigation mode blocks the
    /// action, and false only for a source it does not know.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        // While the life-spend animation runs, every click is swallowed.
        if (CancelablePromise.IsRunning(pendingAnimation))
        {
            return true;
        }

        var navigationMode = Tutorial.State.NavigationMode;

        if (source == playButton)
        {
            // Play is blocked only in the JarUnlockOnly mode.
            if (navigationMode != Tutorial.NavigationModes.JarUnlockOnly)
            {
                OnPlayClicked();
            }
            return true;
        }
        else if (source == elements.SettingsButton)
        {
            MenuController.Shared.Show(SettingsDialog.Shared);
            return true;
        }
        else if (source == elements.MoreGames.Implementation ||
            source == elements.MoreGames.MoreGamesReplacementButton)
        {
            MoreGamesDialog.Shared.SetMoreGamesOpenSource(MoreGamesDialog.MoreGamesOpenSource.MainMenu);
            MenuController.Shared.Show(MoreGamesDialog.Shared);
            return true;
        }
        else if (source == elements.MoreGames.SpecialOfferButton)
        {
            SpecialOfferDialog.Shared.Show(SpecialOfferDialog.ShowOrigin.SpecialOfferButton);
            return true;
        }
        else if (source == elements.InboxButton)
        {
            if (navigationMode == Tutorial.NavigationModes.Full)
            {
                MenuController.Shared.Show(InboxDialog.Shared);
            }
            return true;
        }
        else if (source == elements.SkipButton)
        {
            if (navigationMode == Tutorial.NavigationModes.Full)
            {
                if (Market.Shared.AttemptSkipMainlineQuest().WasSuccessful)
                {
                    MenuController.Shared.AnimateEconomyUpdate();
                    // The particle count passed is the skip's gem cost, flying from the button to
                    // the gem counter.
                    gemStormPrefab.CreateAndPlay(MenuController.Shared.GemCounter.CenterPivot, source.transform,
                       ParticleStorm.StandardDuration, Market.Shared.SkipMainlineQuestGemCost);
                }
                else
                {
                    // Unlike MainlineQuestStatus, a failed skip here opens the gem page without a
                    // counter warning.
                    BuyDialog.Shared.Show(BuyDialog.Pages.Gems);
                }
            }
            return true;
        }

        // Footer buttons are matched by their current name, not by identity.
        var footerButton = source.GetComponent<FooterButton>();
        if (footerButton != null)
        {
            if (footerButton.Current == FooterButton.Names.Collection)
            {
                if (navigationMode == Tutorial.NavigationModes.Full)
                {
                    CollectionDialog.Shared.Show(true);
                }
                return true;
            }
            else if (footerButton.Current == FooterButton.Names.BuyJars)
            {
                // The jar page is allowed both in Full mode and in JarUnlockOnly.
                if (navigationMode
                    == Tutorial.NavigationModes.Full || navigationMode == Tutorial.NavigationModes.JarUnlockOnly)
                {
                    Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);
                    BuyDialog.Shared.Show(BuyDialog.Pages.Jars);
                }
                return true;
            }
        }

        return false;
    }

    [SerializeField]
    AudioClip lifeSound;

    void IMenuListener.OnBegan()
    {
        OnMainlineQuestChanged(Player.Shared.MainlineQuest);
        OnDailyQuestChanged(Player.Shared.DailyQuest);
        OnDailyTimerTicked(Player.Shared.GetTimeLeftInDay(DateTime.Now));
        elements.MoreGames.UpdateImplementation();

        MenuController.Shared.LifeCounter.ResetAnimation();
        // The handle is kept so that ending or suspending the menu can stop the announcement
        // check.
        animateInRoutine = StartCoroutine(AnimateIn());
    }

    void IMenuListener.OnEnded()
    {
        CancelParseAnnouncementDisplay();
    }

    void IMenuListener.OnSuspended()
    {
        CancelParseAnnouncementDisplay();
    }

    void IMenuListener.OnResumed()
    {
        OnMainlineQuestChanged(Player.Shared.MainlineQuest);
        OnDailyQuestChanged(Player.Shared.DailyQuest);
        OnDailyTimerTicked(Player.Shared.GetTimeLeftInDay(DateTime.Now));
        elements.MoreGames.UpdateImplementation();

        // Resuming does the same refresh as OnBegan but leaves the life counter animation as it
        // is.
        animateInRoutine = StartCoroutine(AnimateIn());     
    }

    void IMenuListener.OnBackClicked()
    {
        Debug.Log("Title Menu onBackclicked Android");
        // A false answer quits the app. The two buttons are labelled Cancel and Quit.
        MenuController.Shared.ShowYesNoMessage(ScriptLocalization.Get("AndroidBackTitle"), ScriptLocalization.Get("AndroidBackText"), (bool continuePlaying) =>
        {
            if (!continuePlaying)
            {
                Debug.Log("Application.Quit");
				Application.Quit ();
            }

        }, null, ScriptLocalization.Get("Cancel"), ScriptLocalization.Get("Quit")); 
    }

    protected void Awake()
    {
        Register();
        // This must happen in Awake, before Start and the listener callbacks use elements.
        elements = ScreenUtils.IsWide ? wideElements : tallElements;
    }

    protected void Start()
    {
        Player.Shared.MainlineQuestChanged += OnMainlineQuestChanged;
        Player.Shared.DailyQuestChanged += OnDailyQuestChanged;
        Player.Shared.DailyTimerTicked += OnDailyTimerTicked;
      
        // Only the layout not chosen is hidden; the chosen container keeps its state.
        InterfaceElements other = elements == wideElements ? tallElements : wideElements;
        other.Container.gameObject.SetActive(false);
    }

    protected void OnDestroy()
    {
        Player.Shared.MainlineQuestChanged -= OnMainlineQuestChanged;
        Player.Shared.DailyQuestChanged -= OnDailyQuestChanged;
        Player.Shared.DailyTimerTicked -= OnDailyTimerTicked;
    }
        
    private void OnMainlineQuestChanged(Quest quest)
    {
        // The mainline panel shows its skip slot, and the daily panel does not.
        elements.MainlineQuestStatus.Change(quest, default(QuestStatus?), true);
    }

    private void OnDailyQuestChanged(Quest quest)
    {
        // Reads the daily quest from Player.Shared rather than from the argument.
        elements.DailyQuestStatus.Change(Player.Shared.DailyQuest, default(QuestStatus?), false);
    }

    private void OnDailyTimerTicked(int timeLeftInDay)
    {
        elements.DailyTimerText.text = Formatting.FormatLongTimer(timeLeftInDay, Formatting.LongElementCount);
    }

    public void OnBuyLivesClicked()
    {
        NoLivesDialog.Shared.Show();
    }

    public void OnPlayClicked()
    {
        if (Player.Shared.Lives > 0)
        {
            // UseSlot stores the promise in pendingAnimation. Team selection begins only if the
            // animation ends without being cancelled.
            CancelablePromise.UseSlot(ref pendingAnimation, MenuController.Shared.LifeCounter.PlaySpendAnimation()).DidEnd(isCancel =>
            {
                if (!isCancel)
                {
                    Game.Shared.BeginTeamSelection();
                }                
            });
        }
        else
        {
            // With no lives, play proceeds only if the dialog succeeds and lives are then above
            // zero.
            NoLivesDialog.Shared.Show().DidResolve(success =>
            {
                if (success && Player.Shared.Lives > 0)
                {
                    Game.Shared.BeginTeamSelection();
                }
            });
        }
    }

    /// <summary>
    /// checks if a new parse announcement is ready to be displayed
    /// </summary>
    private void CheckParseAnnouncements()
    {
        // If another menu is in front when the check runs, no announcement is requested.
        if (MenuController.Shared.KeyMenu.gameObject != TitleMenu.Shared.gameObject)
        {
            Debug.Log("Player navigated away from TitleMenu. Cancelling Announcement");
            return;
        }

        if (Tutorial.Shared.IsTutorialOver)
        {
            Debug.Log("CheckParseAnnouncements");
            AnnouncementManager.Shared.GetAnnouncement();
        }
    }

    private void CancelParseAnnouncementDisplay()
    {
        if (animateInRoutine != null)
        {
            StopCoroutine(animateInRoutine);
            animateInRoutine = null;
        }
        AnnouncementManager.Shared.CancelAnnouncement();
    }

    public void UpdateMoreGames()
    {
        this.elements.MoreGames.UpdateImplementation();
    }

    protected IEnumerator AnimateIn()
    {
        var animator = GetComponent<Animator>();

        // Coroutines can start before the object is active, so this waits until it is.
        while (!gameObject.activeInHierarchy)
        {
            yield return null;
        }

        // Waits until both the enter and exit states report done on layer 0 before checking
        // announcements.
        while (!AnimatorUtils.IsDone(animator, 0, Menu.EnterStateId) || !AnimatorUtils.IsDone(animator, 0, Menu.ExitStateId))
        {
            yield return null;
        }

        CheckParseAnnouncements();
    }
}
