/*
 * Keeps a stack of menus and drives the screen around it. The first entry is a full screen and
 * later entries are dialogs; the last entry receives back presses and sets the shared elements:
 * back button, counters, footer buttons and play panel. Show either empties the stack for a screen
 * or stacks a dialog. Pushes and pops run as coroutines, and the menuPushStarted flag turns away
 * further pushes, Hide calls and back presses while a push waits for its frame. Before a menu is
 * pushed over others, the main camera renders into a render texture picked by stack depth, which
 * dialogFade then shows behind the new top. Clicks go to back handling first, then to menus from
 * top to bottom, then to the counters' buy dialogs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Parse;

public class MenuController : Singleton<MenuController>, BasicButton.IClickHandler {
    [SerializeField]
    private BasicButton backButton;
    [SerializeField]
    private RectTransform backgroundContent;
    [SerializeField]
    private RawImage dialogFade;
    [SerializeField]
    private AccountExperienceCounter accountExperienceCounter;
    [SerializeField]
    private CoinCounter coinCounter;
    [SerializeField]
    private GemCounter gemCounter;
    [SerializeField]
    private LifeCounter lifeCounter;
    
    [SerializeField]
    private FooterButton leftFooterButton;
    [SerializeField]
    private FooterButton rightFooterButton;

    [SerializeField]
    private CanvasGroup playPanelGroup;
    
    [SerializeField]
    private Animator topLevelSharedElementsAnimator;
    [SerializeField]
    private Animator keySharedElementsAnimator;
    /// <summary>
    /// Hashes of the keySharedElementsAnimator's bool parameters, computed once so each SetBool
    /// call skips the string lookup.
    /// </summary>
    private static readonly int IsBackButtonVisibleId = Animator.StringToHash( "IsBackButtonVisible" );
    private static readonly int IsAccountExperienceCounterVisibleId = Animator.StringToHash( "IsAccountExperienceCounterVisible" );
    private static readonly int IsCoinCounterVisibleId = Animator.StringToHash( "IsCoinCounterVisible" );
    private static readonly int IsGemCounterVisibleId = Animator.StringToHash( "IsGemCounterVisible" );
    private static readonly int IsPlayPanelVisibleId = Animator.StringToHash( "IsPlayPanelVisible" );

    [SerializeField]
    private Animator saleBannerAnimator;
    private static readonly int IsTitleMenuId = Animator.StringToHash( "IsTitleMenu" );

    [SerializeField]
    private float economyAnimationDuration;

    
    /// <summary>
    /// Index 0 is the base screen and the last index is the key menu; a non-dialog is only pushed
    /// after Show has popped every entry.
    /// </summary>
    private List<Menu> stack;
    private SharedElementsConfiguration sharedElementsConfiguration;

    /// <summary>
    /// One texture per stack depth, created on demand by GetSuspendedDialogTarget: entry i holds
    /// the scene captured when a menu was pushed over i+1 menus.
    /// </summary>
    private List<RenderTexture> suspendedDialogTargets;
    [SerializeField]
    private int suspendedDialogTargetWarming;
    /// <summary>
    /// Divides the larger screen side before rounding to a power of two in
    /// GetSuspendedDialogTarget.
    /// </summary>
    [SerializeField]
    private int suspendedDialogTargetDownscaling;
    [SerializeField]
    private LayerMask keySharedLayer;
    
    /// <summary>
    /// True from the start of PushRoutine until the menu is added to the stack, which spans one or
    /// two frames when the stack is not empty.
    /// </summary>
    private bool menuPushStarted = false;
    /// <summary>
    /// Kept so Show can stop a dialog push that is still waiting when a screen replaces the whole
    /// stack.
    /// </summary>
    private Coroutine pushRoutine;
    private bool backLocked;
    
    /// <summary>
    /// A click on dialogFade or on the back button always counts as back. Other clicks go to the
    /// menus first, and only when no menu handles them are the counter buttons checked.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked( BasicButton source ) {
        if( source.gameObject == dialogFade.gameObject || source == backButton ) {
            OnBackClicked();
            return true;
        }

        bool result = this.HandleMenuEvent< BasicButton.IClickHandler >( ( x ) => x.OnClicked( source ) );
        if( !result ) {
            if( source.gameObject == coinCounter.gameObject ) {
                // In any tutorial navigation mode other than Normal, counter clicks are consumed
                // and no buy dialog opens.
                if( Tutorial.State.NavigationMode != Tutorial.NavigationModes.Normal )
                    return true;
                
                BuyDialog.Shared.Show( BuyDialog.Pages.Coins );
            } else if( source.gameObject == gemCounter.gameObject ) {
                if( Tutorial.State.NavigationMode != Tutorial.NavigationModes.Normal )
                    return true;
                
                BuyDialog.Shared.Show( BuyDialog.Pages.Gems );
            } else if( source == lifeCounter.BuyButton ) {
                if( Tutorial.State.NavigationMode != Tutorial.NavigationModes.Normal )
                    return true;

                NoLivesDialog.Shared.Show();
            } else {
                Debug.LogWarningFormat( source, "Unhandled button press" );
                // Returning false reports the click as unhandled to the caller.
                return false;
            }
        }

        return true;
    }
    
    public AccountExperienceCounter AccountExperienceCounter {
        get { return accountExperienceCounter; }
    }

    public CoinCounter CoinCounter {
        get { return coinCounter; }
    }
    
    public GemCounter GemCounter {
        get { return gemCounter; }
    }

    public LifeCounter LifeCounter {
        get { return lifeCounter; }
    }
    
    public FooterButton LeftFooterButton {
        get { return leftFooterButton; }
    }

    public FooterButton RightFooterButton {
        get { return rightFooterButton; }
    }

    public Menu KeyMenu {
        get { return stack.Count == 0 ? null : stack[ stack.Count - 1 ]; }
    }

    public Menu BaseMenu {
        get { return stack.Count == 0 ? null : stack[ 0 ]; }
    }
    
    /// <summary>
    /// The stack and texture pool are built here so that other objects' Start calls find them
    /// ready.
    /// </summary>
    protected void Awake() {
        Register();
        
        stack = new List< Menu >();
        suspendedDialogTargets = new List< RenderTexture >();
        GetSuspendedDialogTarget( suspendedDialogTargetWarming );
    }

    private RenderTexture GetSuspendedDialogTarget( int index ) {
        while( suspendedDialogTargets.Count <= index ) {
            // Example: at 1920x1080 with downscaling 4, 1920 / 4 = 480 in integer division,
            // rounded up to 512, which lies inside the 32 to 1024 clamp. The resulting texture is
            // square with a 24-bit depth buffer.
            var resolution = Mathf.Clamp( Mathf.NextPowerOfTwo( Mathf.Max( Screen.width, Screen.height ) / suspendedDialogTargetDownscaling ), 32, 1024 );
            var target = new RenderTexture( resolution, resolution, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default );
            suspendedDialogTargets.Add( target );
        }

        return suspendedDialogTargets[ index ];
    }

    protected void Start() {
        // Hides every active menu in the scene so that a menu only appears once it is pushed.
        // FindObjectsOfType returns active objects only, so menus that are already inactive are
        // left untouched.
        var menus = GameObject.FindObjectsOfType< Menu >();
        foreach( var menu in menus )
            menu.gameObject.SetActive( false );
    }

    protected void Update() {
        // Escape is the key the Android back button sends.
        if( Input.GetKeyDown( KeyCode.Escape ) ) {
            Debug.Log( "Android back clicked" );
            OnBackClicked();
        }
    }

    /// <summary>
    /// Drops the press while a previous back is still settling or a push is pending. Otherwise it
    /// locks, then lets the key menu decide what back means.
    /// </summary>
    public void OnBackClicked() {
        if( backLocked ) {
            Debug.Log( "Back button locked" );
            return;
        }
        if( menuPushStarted ) {
            print( "Previous menu still pushing" );
            return;
        }
        StartCoroutine( LockAndUnlockBackButton() );
        if( KeyMenu != null )
            Debug.Log( KeyMenu.name + " menu onBackClicked" );
        Menu menu = KeyMenu;
        if( menu )
            menu.NotifyBackClicked();
    }

    /// <summary>
    /// Keeps further back presses out until the menu that was on top goes inactive or becomes the
    /// base menu. With an empty stack, or when the base menu is on top, the lock is released before
    /// StartCoroutine returns.
    /// </summary>
    private IEnumerator LockAndUnlockBackButton() {
        backLocked = true;
        Menu keyMenu = KeyMenu;
        if( keyMenu != null ) {
            while( keyMenu.isActiveAndEnabled && keyMenu != BaseMenu ) {
                yield return null;
            }
        }
        backLocked = false;
    }
    
    /// <summary>
    /// The push may wait a frame, but the dialog's content is set at once, before it begins.
    /// </summary>
    public void ShowMessage( string title, string message, UnityAction callback ) {
        Show( GenericMessageDialog.Shared );
        GenericMessageDialog.Shared.ShowMessage( title, message, callback );
    }
    
    public void ShowYesNoMessage( string title, string message, UnityAction< bool > callback, Sprite sprite = null, string yesLabel = "", string cancelLabel = "" ) {
        Show( YesNoDialog.Shared );
        YesNoDialog.Shared.ShowMessage( title, message, callback, sprite, yesLabel, cancelLabel );
    }

    public void ShowImageAnnouncement( POAnnouncement announcement, UnityAction< bool > callback ) {
        lifeCounter.ResetAnimation();
        Show( ImageAnnouncementDialog.Shared );
        ImageAnnouncementDialog.Shared.ShowMessage( announcement, callback );
    }

    /// <summary>
    /// Does nothing when the dialog declines to pop up, and leaves the showing itself to the
    /// dialog's own Show.
    /// </summary>
    public void ShowSpecialOffer( SpecialOfferDialog.ShowOrigin origin ) {
        if( !SpecialOfferDialog.Shared.ShouldShowPopup() ) {
            return;
        }

        lifeCounter.ResetAnimation();
        SpecialOfferDialog.Shared.Show( origin );
    }
    
    public void Show( Component com ) {
        Show( com.GetComponent< Menu >() );
    }
    
    /// <summary>
    /// A dialog goes on top of the current stack, while a screen first empties the stack and then
    /// becomes its only entry.
    /// </summary>
    public void Show( Menu menu ) {
        if( menu.IsDialog )
            Push( menu, true );
        else {
            // A dialog push still waiting for its frame is dropped with the rest, so the screen's
            // own push is not.
            if( menuPushStarted ) {
                StopCoroutine( pushRoutine );
                menuPushStarted = false;
            }
            // Each Pop removes its entry on the coroutine's first step, before StartCoroutine
            // returns, so this loop ends. Shared elements are updated once, by the push that
            // follows.
            while( stack.Count > 0 )
                Pop( false );
            Push( menu, true );
        }
    }

    private void Push( Menu menu, bool updateShared ) {
        pushRoutine = StartCoroutine( PushRoutine( menu, updateShared ) );
    }

    private IEnumerator PushRoutine( Menu menu, bool updateShared ) {
        // A push that arrives while another is still waiting is discarded, not queued.
        if( menuPushStarted ) {
            Debug.Log( "Attempt double push menu " + menu.name );
			yield break;
		}
        // Taken before any yield, so the menu that was on top when the push began is the one
        // suspended later.
        Menu lastTop = KeyMenu;
        menuPushStarted = true;
        if( stack.Count > 0 ) {
            yield return null;
            Debug.LogFormat( this, "Rendering background to suspended dialog target {0}", menu.gameObject.name );
            // The index is the depth minus one: pushing a third menu over two menus renders into
            // texture 1.
            var target = GetSuspendedDialogTarget( stack.Count - 1 );
            var targetCamera = Camera.main;
            targetCamera.targetTexture = target;
	        // The key-shared layer is removed from the culling mask for this one render and then
	        // restored, so those elements are not captured in the background image.
	        targetCamera.cullingMask &= ~keySharedLayer.value;
	        targetCamera.Render();
	        targetCamera.targetTexture = null;
	        targetCamera.cullingMask |= keySharedLayer.value;
            dialogFade.texture = target;

            dialogFade.gameObject.SetActive( true );
            // The previous top is only suspended and the new menu only added after the captured
            // frame has been drawn with the fade visible.
            yield return new WaitForEndOfFrame();
        } else
            dialogFade.gameObject.SetActive( false );
        
		if( lastTop )
            lastTop.NotifySuspended();
        stack.Add( menu );
        // Cleared after the Add, so KeyMenu already returns the new menu when NotifyBegan and
        // UpdateSharedElements run.
        menuPushStarted = false;

        // Restacks the dialogs in stack order, placing dialogFade just before the top one. For the
        // stack [Screen, A, B] the sibling order ends as A, fade, B, so the fade covers everything
        // below the top dialog.
        for( var i = 1; i < stack.Count; ++i ) {
            var dialog = stack[ i ];
            if( i == stack.Count - 1 )
                dialogFade.transform.SetAsLastSibling();
            dialog.transform.SetAsLastSibling();
        }

        menu.NotifyBegan();
        
        if( updateShared )
            UpdateSharedElements();
    }
    
    public void Hide( Component com ) {
        Hide( com.GetComponent< Menu >() );
    }
    
    /// <summary>
    /// Only dialogs are popped, and Pop removes whichever menu is on top; a mismatch with the menu
    /// passed in is only logged. The call is ignored while a push is pending.
    /// </summary>
    public void Hide( Menu menu ) {
		if( menu == null )
			Debug.Log("menu is null");
		if( KeyMenu != menu )
			Debug.Log("KeyMenu != menu, it is " + (KeyMenu == null ? "null " : KeyMenu.name) );
		if( menu != null && !menu.IsDialog)
			Debug.Log("menu.IsDialog is false");
        if( menuPushStarted ) {
            print( "Previous menu still pushing" );
            return;
        }
        if( menu.IsDialog )
            Pop( true );
    }

    private void Pop( bool updateShared ) {
        StartCoroutine( PopRoutine( updateShared ) );
    }

    /// <summary>
    /// NotifyEnded and the removal run before StartCoroutine returns. Only the fade and resume
    /// steps may be delayed.
    /// </summary>
    private IEnumerator PopRoutine( bool updateShared ) {
        var menu = stack[ stack.Count - 1 ];
        menu.NotifyEnded();
        stack.RemoveAt( stack.Count - 1 );

        // When the menu uses the fade for back, the fade stays in place until the menu's own
        // animation finishes.
        while( menu.SharedElements.BackViaDialogFade && menu.IsAnimating )
            yield return 0;
        
        // With two or more menus left, the fade shows the image captured when the new top was
        // pushed: at count 2 that is texture 0. Setting the fade to the top's sibling index moves
        // it directly beneath that menu.
        if( stack.Count > 1 ) {
            dialogFade.texture = GetSuspendedDialogTarget( stack.Count - 2 );
            dialogFade.transform.SetSiblingIndex( stack[ stack.Count - 1 ].transform.GetSiblingIndex() );
        } else
            dialogFade.gameObject.SetActive( false );

        var top = KeyMenu;
        if( top )
            top.NotifyResumed();

        if( updateShared )
            UpdateSharedElements();
    }
    
    /// <summary>
    /// Visibility goes through animator bools, while clickability is set on the counters
    /// themselves.
    /// </summary>
    public void ChangeSharedElements( SharedElementsConfiguration sharedElements ) {
        keySharedElementsAnimator.SetBool( IsBackButtonVisibleId, sharedElements.BackButton );
        // Clicks on the fade reach OnClicked as back only when the configuration enables
        // BackViaDialogFade.
        dialogFade.GetComponent< BasicButton >().enabled = sharedElements.BackViaDialogFade;
        
        keySharedElementsAnimator.SetBool( IsAccountExperienceCounterVisibleId, sharedElements.AccountExperienceCounter );
        accountExperienceCounter.SetActivation( true, sharedElements.AccountExperienceCounter ); //true to prevent disabling when going from one menu to another with active counter
        
        // A counter is shown for any mode except NotVisible and accepts clicks only in
        // Interactable.
        keySharedElementsAnimator.SetBool( IsCoinCounterVisibleId, sharedElements.CoinCounter != ElementModes.NotVisible );
        coinCounter.SetActivation( true, sharedElements.CoinCounter == ElementModes.Interactable ); //true to prevent disabling when going from one menu to another with active counter
        
        keySharedElementsAnimator.SetBool( IsGemCounterVisibleId, sharedElements.GemCounter != ElementModes.NotVisible );
        gemCounter.SetActivation( true, sharedElements.GemCounter == ElementModes.Interactable ); //true to prevent disabling when going from one menu to another with active counter
        
        leftFooterButton.Change( sharedElements.LeftFooterButton );
        rightFooterButton.Change( sharedElements.RightFooterButton );
    }
    
    /// <summary>
    /// The background and play panel follow the base menu and appear only while it is alone on the
    /// stack. The other shared elements follow the key menu.
    /// </summary>
    public void UpdateSharedElements() {
        Menu menu = BaseMenu;
        if( menu != null ) {
            backgroundContent.gameObject.SetActive( stack.Count <= 1 && menu.UsesStandardBackground );
            topLevelSharedElementsAnimator.SetBool( IsPlayPanelVisibleId, stack.Count <= 1 && menu.PlayPanel );
        }
        
        Menu keyMenu = KeyMenu;
        if( keyMenu != null ) {
            ChangeSharedElements( keyMenu.SharedElements );
            playPanelGroup.interactable = keyMenu.PlayPanel;
        }

        // With the stack empty keyMenu is null, and the flag is off.
        saleBannerAnimator.SetBool( IsTitleMenuId, keyMenu != null &&
            ( keyMenu.gameObject == TitleMenu.Shared.gameObject || keyMenu.gameObject == TeamSelectionMenu.Shared.gameObject ) );
    }
    
    /// <summary>
    /// Gathers handlers from the top menu down to the base and passes them to Hierarchy.HandleEvent
    /// in that order; its return value becomes the result here.
    /// </summary>
    private bool HandleMenuEvent< HandlerTy >( System.Func< HandlerTy, bool > emit ) where HandlerTy : class {
        var handlers = new List< HandlerTy >();
        for( var i = this.stack.Count - 1; i >= 0; --i ) {
            var menu = this.stack[ i ];
            var handler = menu.GetComponent< HandlerTy >();
            if( handler != null )
                handlers.Add( handler );
        }

        return Hierarchy.HandleEvent( handlers, emit );
    }

    /// <summary>
    /// Direction signs the change. With 100 coins, a count of 30 and direction -1, the counter
    /// animates to 70. A count of zero, or a currency other than coins or gems, ends at once.
    /// </summary>
    public IEnumerator AnimateEconomyAmount( EconomyAmount amount, int direction, float? duration = null ) {
        if( amount.Count == 0 )
            yield break;

        switch( amount.Currency ) {
        case Currencies.Coins:
            yield return coinCounter.AnimateTo( coinCounter.Value + amount.Count * direction, duration.HasValue ? duration.Value : economyAnimationDuration );
            break;
        case Currencies.Gems:
            yield return gemCounter.AnimateTo( gemCounter.Value + amount.Count * direction, duration.HasValue ? duration.Value : economyAnimationDuration );
            break;
        }
    }

    /// <summary>
    /// Ends once both coin and gem animations end. If neither counter differs from the player, no
    /// animation starts and the promise is raised on the next frame, once the caller has subscribed.
    /// </summary>
    public EndPromise AnimateEconomyUpdate() {
        // waits counts the animations started; each one that ends decrements it, and the promise
        // is raised when the count reaches zero.
        var promise = new EndPromise.Invokable();
        var waits = 0;
        var callback = new System.Action( delegate {
            waits--;
            if( waits == 0 )
                promise.RaiseDidEnd();
        } );
        
        if( coinCounter.Value != Player.Shared.Coins ) {
            waits++;
            coinCounter.AnimateTo( Player.Shared.Coins, economyAnimationDuration ).DidEnd( callback );
        }
        if( gemCounter.Value != Player.Shared.Gems ) {
            waits++;
            gemCounter.AnimateTo( Player.Shared.Gems, economyAnimationDuration ).DidEnd( callback );
        }
        if( waits == 0 )
            StartCoroutine( RaiseDidEndNextFrame( promise ) );

        return promise;
    }

    private IEnumerator RaiseDidEndNextFrame( EndPromise.Invokable promise ) {
        yield return null;
        promise.RaiseDidEnd();
    }
}
