/*
 * Chooses which one of three buttons fills a menu slot. When the special offer dialog asks for its
 * button, the special offer replacement shows with its expiry text and the other two are hidden.
 * Otherwise the plain replacement shows until the player has ever run out of lives, and the
 * implementation button shows from then on. UpdateImplementation runs at Start and again whenever
 * the title menu refreshes.
 */
using UnityEngine;
using TMPro;

public class MoreGamesContainer : MonoBehaviour
{
    [SerializeField]
    private RectTransform replacement;

    [SerializeField]
    private RectTransform specialOfferReplacement;

    [SerializeField]
    private BasicButton implementation;
    [SerializeField]
    private TextMeshProUGUI expirationText;

    /// <summary>
    /// Public so the title menu can compare clicked buttons against it.
    /// </summary>
    public BasicButton MoreGamesReplacementButton;

    public BasicButton SpecialOfferButton;


    public BasicButton Implementation
    {
        get
        {
            return implementation;
        }
    }

    protected void Start()
    {
        UpdateImplementation();
    }

    public void UpdateImplementation()
    {
        if (SpecialOfferDialog.Shared.ShouldShowButton())
        {
            specialOfferReplacement.gameObject.SetActive(true);
            replacement.gameObject.SetActive(false);
            implementation.gameObject.SetActive(false);
            expirationText.text = "Expires in " + SpecialOfferDialog.Shared.ExpirationString;
        }
        else
        {
            specialOfferReplacement.gameObject.SetActive(false);
            // Exactly one of the two is active: replacement while false, implementation once true.
            bool everRunOutOfLives = Player.Shared.HasEverRunOutOfLives;
            replacement.gameObject.SetActive(!everRunOutOfLives);
            implementation.gameObject.SetActive(everRunOutOfLives);
        }
    }
}
