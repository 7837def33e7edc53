/*
 * Tracks one menu's lifecycle of begin, suspend, resume and end. It toggles interactivity and
 * visibility and plays the Enter and Exit animator states unless custom animations are set. Each
 * notification is forwarded to every IMenuListener component on the same object, gathered once in
 * Awake. Ending plays Exit in the AnimateOut coroutine and deactivates the object afterwards,
 * while suspending deactivates it at once.
 */
using System.Collections;
using UnityEngine;


[RequireComponent(typeof(CanvasGroup))]
public class Menu : MonoBehaviour
{
    #region Constants

    public static readonly int EnterStateId = Animator.StringToHash("Enter");
    public static readonly int ExitStateId = Animator.StringToHash("Exit");

    #endregion

    #region Fields

    // Objects
    private Animator animator;
    private CanvasGroup canvasGroup;

    [SerializeField]
    private bool isTopLevel;
    [SerializeField]
    private bool isDialog;
    [SerializeField]
    private bool usesStandardBackground;

    [SerializeField]
    private SharedElementsConfiguration sharedElements;

    [SerializeField]
    private bool playPanel;

    [SerializeField]
    private bool customEnterExitAnimations;

    // Status
    private IMenuListener[] menuListeners;

    private bool isBegun;
    private bool isSuspended;
    private bool isAnimating;

    #endregion

    #region Properties

    public Animator Animator { get { return this.animator; } }

    public bool IsTopLevel { get { return this.isTopLevel; } }
    public bool IsDialog { get { return this.isDialog; } }
    public bool UsesStandardBackground { get { return this.usesStandardBackground; } }

    public SharedElementsConfiguration SharedElements
    {
        get { return this.sharedElements; }
        set { this.sharedElements = value; }
    }

    public bool PlayPanel
    {
        get { return this.playPanel; }
        set { playPanel = value; }
    }

    // Status
    public bool IsBegun { get { return this.isBegun; } }
    public bool IsSuspended { get { return this.isSuspended; } }
    public bool IsAnimating { get { return this.isAnimating; } }
    /// <summary>
    /// A suspended menu keeps isBegun true, so IsBegun alone does not mean the menu is the one
    /// taking input.
    /// </summary>
    public bool IsKey
    {
        get
        { return isBegun && !isSuspended; }
    }

    #endregion

    #region Functions

    protected void Awake()
    {
        animator = GetComponent<Animator>();
        canvasGroup = GetComponent<CanvasGroup>();
        // Don't allow interact until query.

        canvasGroup.interactable = false;
        // Listeners are cached here, so IMenuListener components added after Awake receive no
        // notifications.
        menuListeners = GetComponents<IMenuListener>();
    }
    public void NotifyBegan()
    {
        isAnimating = false;
        // Stops an AnimateOut still running, so a menu shown again during its exit stays shown.
        StopCoroutine("AnimateOut");

        isBegun = true;
        canvasGroup.interactable = true;
        // The object is activated here as well as made interactable, so a menu that was hidden
        // earlier becomes visible again.
        gameObject.SetActive(true);
        for (int i = 0; i < menuListeners.Length; i++)
        {
            menuListeners[i].OnBegan();
        }
        if (!customEnterExitAnimations && animator != null)
        {
            AnimatorUtils.PlayAnimation(animator, 0, EnterStateId);
        }
    }
    /// <summary>
    /// Listeners hear OnEnded before the exit animation starts. A running AnimateOut is stopped
    /// first, so ending the menu twice restarts the coroutine rather than running two at once. The
    /// coroutine starts only when the object is active in the hierarchy, because Unity cannot start
    /// coroutines on inactive objects; an inactive menu simply stays hidden.
    /// </summary>
    public void NotifyEnded()
    {
        isBegun = false;
        canvasGroup.interactable = false;
        for (int i = 0; i < menuListeners.Length; i++)
        {
            menuListeners[i].OnEnded();
        }
        StopCoroutine("AnimateOut");
        if (gameObject.activeInHierarchy)
            StartCoroutine("AnimateOut");
    }
    /// <summary>
    /// Without an animator, or with custom animations, this deactivates the object at once;
    /// otherwise it polls each frame until the Exit state reports done.
    /// </summary>
    protected IEnumerator AnimateOut()
    {
        isAnimating = true;
        if (!customEnterExitAnimations && animator != null)
        {
            AnimatorUtils.PlayAnimation(animator, 0, ExitStateId);
            while (!AnimatorUtils.IsDone(animator, 0, ExitStateId))
            {
                yield return null;
            }
        }
        isAnimating = false;
        gameObject.SetActive(false);
    }
    public void NotifySuspended()
    {
        isSuspended = true;
        canvasGroup.interactable = false;

        if (!customEnterExitAnimations && animator != null)
        {
            // Advancing the animator by 1000 seconds settles its current state before the object
            // is deactivated.
            animator.Update(1000);
        }
        if (!isDialog)
        {
        }
        gameObject.SetActive(false);

        for (int i = 0; i < menuListeners.Length; i++)
        {
            menuListeners[i].OnSuspended();
        }
    }
    public void NotifyResumed()
    {
        isSuspended = false;
        canvasGroup.interactable = true;
        if (!isDialog)
        {
        }
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        if (!customEnterExitAnimations && animator != null)
        {
            AnimatorUtils.PlayAnimation(animator, 0, EnterStateId, 1);
        }
        for (int i = 0; i < menuListeners.Length; i++)
        {
            menuListeners[i].OnResumed();
        }
    }
    public void NotifyBackClicked()
    {
        for (int i = 0; i < menuListeners.Length; i++)
        {
            menuListeners[i].OnBackClicked();
        }
    }

    #endregion
}
