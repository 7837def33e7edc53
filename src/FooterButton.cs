/*
 * Switches a footer button between a few named modes with animations. Entering from None swaps the
 * content and pops the button in, going to None pops it out, and switching between two modes spins
 * it, leaving the content swap to OnFlipTrigger. Content objects are toggled so that only the
 * current mode's object shows. A Spanish set is used instead when all three Spanish objects are
 * assigned and the system language is Spanish.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class FooterButton : MonoBehaviour
{
    #region Types

    public enum Names
    {
        None,
        Title,
        Scan,
        Collection,
        BuyJars
    }

    #endregion

    #region Fields

    private static readonly int EnterId = Animator.StringToHash("ButtonPopIn");
    private static readonly int ExitId = Animator.StringToHash("ButtonPopOut");
    private static readonly int FlipId = Animator.StringToHash("FooterButtonSpin");

    private Animator animator;

    // These should be the child of animator's object.
    [SerializeField]
    private RectTransform titleContent;
    [SerializeField]
    private RectTransform scanContent;
    [SerializeField]
    private RectTransform collectionContent;
    [SerializeField]
    private RectTransform buyJarsContent;

    [SerializeField]
    private RectTransform scanContentES;
    [SerializeField]
    private RectTransform collectionContentES;
    [SerializeField]
    private RectTransform buyJarsContentES;

    [SerializeField]
    private BuyJarsJostler buyJarsJostler;
    private Names current;

    #endregion

    #region Properties

    public BuyJarsJostler BuyJarsJostler { get { return this.buyJarsJostler; } }

    public Names Current
    {
        get { return current; }
    }

    #endregion

    #region Functions

    protected void Awake()
    {
        animator = GetComponent<Animator>();
    }
    /// <summary>
    /// The jostler updates run on every call, even when the mode is unchanged, because they come
    /// before the early return.
    /// </summary>
    public void Change(Names next)
    {
        if (next == Names.BuyJars)
        {
            buyJarsJostler.UpdateBuyJarsJostle();
        }
        if (next == Names.Collection)
        {
            buyJarsJostler.UpdateLevelUpJostle();
        }

        // Asking for the current mode again leaves the content and the animation untouched.
        if (current == next)
            return;

        var previous = current;
        current = next;

        if (previous == Names.None)
        {
            ChangeContent(next);
            AnimatorUtils.PlayAnimation(animator, 0, EnterId, 0);
        }
        else if (next == Names.None)
        {
            // Content is not changed on exit, so the last mode's content stays visible while the
            // button pops out.
            AnimatorUtils.PlayAnimation(animator, 0, ExitId, 0);
        }
        else
        {
            // Content is not changed here; the old content stays until OnFlipTrigger applies the
            // new current mode.
            AnimatorUtils.PlayAnimation(animator, 0, FlipId, 0);
        }
    }
    /// <summary>
    /// Title has no Spanish variant and is toggled the same way in every branch. If any one Spanish
    /// object is unassigned, the Spanish set is ignored entirely and only the default set is
    /// toggled.
    /// </summary>
    private void ChangeContent(Names next)
    {

        titleContent.gameObject.SetActive(next == Names.Title);

        if (scanContentES != null && collectionContentES != null && buyJarsContentES != null) //any adtl text objects (for localization)
        {
            if (Application.systemLanguage == SystemLanguage.Spanish) //if we are in Spanish, turn on the Spanish contentobjects & viceversa.
            {
                scanContentES.gameObject.SetActive(next == Names.Scan);
                collectionContentES.gameObject.SetActive(next == Names.Collection);
                buyJarsContentES.gameObject.SetActive(next == Names.BuyJars);

                scanContent.gameObject.SetActive(false);
                collectionContent.gameObject.SetActive(false);
                buyJarsContent.gameObject.SetActive(false);

            }
            else
            {
                scanContent.gameObject.SetActive(next == Names.Scan);
                collectionContent.gameObject.SetActive(next == Names.Collection);
                buyJarsContent.gameObject.SetActive(next == Names.BuyJars);

                scanContentES.gameObject.SetActive(false);
                collectionContentES.gameObject.SetActive(false);
                buyJarsContentES.gameObject.SetActive(false);
            }


        }
        else //normal behavior (no localization)
        {
            scanContent.gameObject.SetActive(next == Names.Scan);
            collectionContent.gameObject.SetActive(next == Names.Collection);
            buyJarsContent.gameObject.SetActive(next == Names.BuyJars);
        }
    }
    /// <summary>
    /// Re-applies the content for whatever mode is current when this is invoked, so a mode change
    /// made mid-spin still shows the latest mode.
    /// </summary>
    public void OnFlipTrigger()
    {
        ChangeContent(current);
    }

    #endregion
}
