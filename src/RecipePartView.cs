/*
 * Displays one character in a recipe: its name, portrait presentation, level and its scanned and
 * new markers. Handlers subscribed to the character's record in Init keep these current, and
 * OnDestroy removes them. UpdateStatus runs every refresh plus the jostle update after Init and on
 * each enable. Clicks and 3D touches are passed through Hierarchy.HandleEvent to IClickHandler or
 * ITouch3DHandler implementers along with the character. On enable, a queued reveal is saved as
 * revealed and handed to the collection dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipePartView : MonoBehaviour
{
    /// <summary>
    /// Handlers receive the character rather than the view.
    /// </summary>
    public interface IClickHandler
    {
        bool OnClicked(Character character);
    }

    public interface ITouch3DHandler
    {
        bool OnTouch3D(Character character);
    }

#pragma warning disable 649
    [SerializeField] private TMPro.TextMeshProUGUI levelNumber;
    [SerializeField] private Image levelLabel;
    [SerializeField] private Image levelMaxLabel;
    [SerializeField] private TMPro.TextMeshProUGUI nameText;
    [SerializeField] private RectTransform levelBadge;
    [SerializeField] private RectTransform scannedBadge;
    [SerializeField] private Image portraitBackground;
    [SerializeField] private Image portraitEdge;
    [SerializeField] private CharacterPortraitImage portraitImage;
    [SerializeField] private BuyJarsJostler portraitJostler;
    [SerializeField] private RectTransform newText;
#pragma warning restore 649

    /// <summary>
    /// This stays null until Init, and UpdateStatus skips all work until then.
    /// </summary>
    private Character character;
    private CharacterRecord record;
    private bool isTestingUnlocks;
    private bool showUnlock;

    public Character Character
    {
        get { return character; }
    }

    public CharacterRecord Record
    {
        get { return record; }
    }

    /// <summary>
    /// Init subscribes to six record events, which OnDestroy removes, so a view should be
    /// initialised only once.
    /// </summary>
    public void Init(Character character)
    {
        this.character = character;
        this.record = Player.Shared.GetRecord(character);
        this.record.BecameOwned += UpdateOwnedAndScanned;
        this.record.BecameNew += UpdateNewState;
        this.record.BecameScanned += UpdateOwnedAndScanned;
        this.record.BecameRevealed += UpdateOwnedAndScanned;
        this.record.LevelOrExperienceChanged += UpdateLevelOrExperience;
        this.record.RaisedLevelCap += UpdateLevelOrExperience;
        nameText.fontSharedMaterial = character.Rarity.NameFontMaterial;
        portraitEdge.color = character.Rarity.RarityColor;
        UpdateStatus();
    }

    /// <summary>
    /// The null guard means an enable that comes before Init touches no record.
    /// </summary>
    private void UpdateStatus()
    {
        if (this.character == null)
        {
            return;
        }

        UpdateNewState(this.record.IsNew);
        UpdateOwnedAndScanned();
        UpdateLevelOrExperience();
        this.portraitJostler.UpdateShopkinJostle(this.character);
    }

    public void UpdateOwnedAndScanned()
    {
        CharacterPortraitImage.PortraitPresentations presentation;

        // The presentation is chosen as follows. A recipe-only character that is neither owned nor
        // revealed gets "???" and SpecialLocked. Otherwise it is Available if owned, scanned or
        // revealed, and Locked if none of these. The level badge needs ownership, while the
        // scanned badge needs scanning or revealing.
        if ((this.record.Character.Availability == CharacterAvailabilities.RecipeOnly) && (!this.record.IsOwned) && (!this.record.IsRevealed))
        {
            nameText.text = "???";
            presentation = CharacterPortraitImage.PortraitPresentations.SpecialLocked;
        }
        else
        {
            nameText.text = this.character.DisplayName;

            if (this.record.IsOwned || this.record.IsScanned || this.record.IsRevealed)
            {
                presentation = CharacterPortraitImage.PortraitPresentations.Available;
            }
            else
            {
                presentation = CharacterPortraitImage.PortraitPresentations.Locked;
            }
        }

        levelBadge.gameObject.SetActive(this.record.IsOwned);
        this.portraitImage.ChangeCharacter(this.character, presentation);
        scannedBadge.gameObject.SetActive(this.record.IsScanned || this.record.IsRevealed);
    }

    private void UpdateLevelOrExperience()
    {
        // The level index is zero-based and shown plus one. With index 0 and max 2, the view shows
        // "1" with the level label. At index 2 it shows "3" with the max label.
        levelNumber.text = (this.record.LevelIndex + 1).ToString();
        levelLabel.gameObject.SetActive((this.record.LevelIndex < this.record.LevelIndexMax));
        levelMaxLabel.gameObject.SetActive((this.record.LevelIndex >= this.record.LevelIndexMax));
    }

    /// <summary>
    /// The jostler is notified first. Normally the click goes straight to the handlers. In the
    /// testing branch, clicks alternate: the first passes the event and sets showUnlock, and the
    /// next opens the unjar dialog with a result for this character, paid at a new jar option's
    /// cost.
    /// </summary>
    public void OnClicked()
    {
        this.portraitJostler.HasBeenSelected();
        if (this.isTestingUnlocks == false)
        {
            Hierarchy.HandleEvent<RecipePartView.IClickHandler>(this,
              x => x.OnClicked(this.character));
        }
        else
        {
            if (this.showUnlock == false)
            {
                Hierarchy.HandleEvent<RecipePartView.IClickHandler>(this,
                  x => x.OnClicked(this.character));

                this.showUnlock = true;
            }
            else
            {
                this.showUnlock = false;
                MenuController.Shared.Show(UnjarDialog.Shared);
                Market.JarBuyOption jar = new Market.JarBuyOption();
                Market.JarBuyResult jarResult = new Market.JarBuyResult
                {
                    Character = this.character,
                    Paid = jar.Cost
                };

                UnjarDialog.Shared.ChangeResult(jarResult, new Market.JarBuyOption());
            }
        }
    }

    public void OnTouch3D()
    {
        Hierarchy.HandleEvent<RecipePartView.ITouch3DHandler>(this,
          x => x.OnTouch3D(this.character));
    }

    /// <summary>
    /// A queued reveal is committed inside a save scope and then queued on the collection dialog.
    /// This happens before the refresh, so the view already shows the revealed state.
    /// </summary>
    private void OnEnable()
    {
        if ((this.record != null) && (this.record.IsRevealQueued))
        {
            Debug.Log("Display Reveal Dialog for " + this.record.Character.DisplayName);
            using (var save = Persistence.BeginSave())
            {
                this.record.MakeRevealed(save);
            }

            CollectionDialog.Shared.QueueCharacterReveal(this.character);
        }

        UpdateStatus();
    }

    private void OnDestroy()
    {
        if (this.record != null)
        {
            // Each removal must match a subscription made in Init, or a destroyed view would keep
            // receiving record events.
            this.record.BecameOwned -= UpdateOwnedAndScanned;
            this.record.BecameNew -= UpdateNewState;
            this.record.BecameScanned -= UpdateOwnedAndScanned;
            this.record.BecameRevealed -= UpdateOwnedAndScanned;
            this.record.LevelOrExperienceChanged -= UpdateLevelOrExperience;
            this.record.RaisedLevelCap -= UpdateLevelOrExperience;
        }
    }

    /// <summary>
    /// Sets the visibility and relocalises the "New" text on every call.
    /// </summary>
    public void UpdateNewState(bool isNew)
    {
        this.newText.gameObject.SetActive(isNew);
        this.newText.GetComponent<TMPro.TextMeshProUGUI>().text = I2.Loc.ScriptLocalization.Get("New");
    }
}
