/*
 * Shows a profile panel for one character's record as a menu. Show looks up the record, stores the
 * mode and pushes the menu. In the two animated modes it also hides the back button and the
 * counters, then calls UpdateStatus. UpdateStatus rebuilds every widget from the record and, in
 * the animated modes, restarts AnimateScan, which later restores those shared elements and the
 * close button. The record is shared by Show, UpdateStatus, the click handler and OnEnded, which
 * unsubscribes it and clears it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Menu))]
public class ProfileDialog : Singleton<ProfileDialog>, BasicButton.IClickHandler, IMenuListener
{
    /// <summary>
    /// Basic and DuplicateScan show the close button at once. AnimatedScan and AnimatedReveal hide
    /// it, along with the back button and counters, until AnimateScan finishes.
    /// </summary>
    public enum ShowModes
    {
        Basic,
        AnimatedScan,
        DuplicateScan,
        AnimatedReveal
    };

#pragma warning disable 649
    [SerializeField] private TeamMemberView teamMemberView;
    [SerializeField] private Image portraitEdge;
    [SerializeField] private ExperienceBar experienceBar;
    [SerializeField] private Image ownedCheckbox;
    [SerializeField] private Image scannedCheckbox;
    [SerializeField] private TMPro.TextMeshProUGUI scannedLabel;
    [SerializeField] private Sprite yesSprite;
    [SerializeField] private Sprite noSprite;
    [SerializeField] private TMPro.TextMeshProUGUI nameLabel;
    [SerializeField] private TMPro.TextMeshProUGUI assistDescriptionBody;
    [SerializeField] private Image rarityBadge;
    [SerializeField] private TMPro.TextMeshProUGUI rarityLabel;
    [SerializeField] private BadgeSlam scannedBadge;
    [SerializeField] private RectTransform levelBadge;
    [SerializeField] private BasicButton closeButton;
    [SerializeField] private RectTransform ownedContainer;
    [SerializeField] private RectTransform scannedContainer;
    [SerializeField] private RectTransform levelContainer;
    [SerializeField] private GameObject levelLabel;
    [SerializeField] private GameObject levelMaxLabel;
    [SerializeField] private Image scanFlashImage;
    [SerializeField] private AnimationCurve scanFlashCurve;
    [SerializeField] private float scanFlashDuration;
    [SerializeField] private float scanPauseDuration;
    [SerializeField] private RectTransform uncappedStatus;
    [SerializeField] private TMPro.TextMeshProUGUI uncappedLevelProgress;
    [SerializeField] private BasicButton raiseLevelCapButton;
    [SerializeField] private TMPro.TextMeshProUGUI raiseLevelCapCostNumber;
    [SerializeField] private Material specialLockedMaterial;
    [SerializeField] private ParticleStorm coinStormPrefab;
    [SerializeField] private AudioClip badgeSlamAudio;
    [SerializeField] private AudioClip popSplash;

    [SerializeField] private ExperienceBar pointsPerPopExperienceBar;
    [SerializeField] private ExperienceBar powerExperienceBar;

    [SerializeField] private ParticleSystem raiseCapParticles;

#pragma warning restore 649

    private Menu menu;
    private CharacterRecord record;
    private ShowModes showMode = ShowModes.Basic;

    /// <summary>
    /// These are added to the start positions captured in Awake, together with a 1.25 scale, when
    /// the character is scanned or revealed but not owned.
    /// </summary>
    private Vector3 scannedOffsetForLocked = new Vector3(-95, 50, 0);
    private Vector3 unlockedOffsetForLocked = new Vector3(-45, 50, 0);

    /// <summary>
    /// Captured once in Awake, before any offset is applied, so that UpdateStatus can restore the
    /// normal layout.
    /// </summary>
    private Vector3 scannedStartPos;
    private Vector3 unlockedStartPos;

    void IMenuListener.OnBegan()
    {
    }

    void IMenuListener.OnEnded()
    {
        // Stops the animation by the same string name it was started with. The BecameOwned handler
        // is then removed so the record no longer drives a closed dialog.
        StopCoroutine("AnimateScan");
        if (record != null)
        {
            record.BecameOwned -= DidBecomeOwned;
            record = null;
        }
    }

    void IMenuListener.OnSuspended()
    {
    }

    void IMenuListener.OnResumed()
    {
    }

    void IMenuListener.OnBackClicked()
    {
        MenuController.Shared.Hide(this);
    }

    /// <summary>
    /// Only the raise-cap button is claimed. Below the cap the click is consumed with no effect. At
    /// the cap, a successful purchase sends coins from the coin counter to the level number,
    /// refreshes the panel and economy display, and plays the particle effect and optional sound. A
    /// failed purchase opens the coin page of the buy dialog.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (source == raiseLevelCapButton)
        {
            if (record.LevelIndex < record.LevelIndexMax)
            {
                // Nothing to do, still leveling up.
            }
            else if (Market.Shared.AttemptRaiseLevelCap(record.Character).WasSuccessful)
            {
                coinStormPrefab.CreateAndPlay(MenuController.Shared.CoinCounter.CenterPivot,
                    experienceBar.LevelNumberPivot, 0.5f, record.Character.Rarity.LevelCapRaiseCoinCost);
                UpdateStatus();
                MenuController.Shared.AnimateEconomyUpdate();
                ShowParticleEffect();
                if (popSplash != null)
                {
                    SoundPlayer.Play(popSplash);
                }
            }
            else
            {
                BuyDialog.Shared.Show(BuyDialog.Pages.Coins);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Menu is guaranteed by RequireComponent. The container positions are read here, before
    /// UpdateStatus can move them.
    /// </summary>
    protected void Awake()
    {
        Register();
        menu = GetComponent<Menu>();
        scannedStartPos = this.scannedContainer.transform.localPosition;
        unlockedStartPos = this.ownedContainer.transform.localPosition;
    }

    /// <summary>
    /// When the dialog closes, the character's doll is unloaded only if the team does not contain
    /// that character.
    /// </summary>
    protected void OnDisable()
    {
        if (record != null)
        {
            if (Team.Shared != null)
            {
                if (!Team.Shared.Contains(record.Character))
                {
                    record.Character.UnloadDoll();
                }
            }
        }
    }

    /// <summary>
    /// UpdateStatus returns at once while no record is set, so an enable before Show changes
    /// nothing.
    /// </summary>
    private void OnEnable()
    {
        UpdateStatus();
    }

    /// <summary>
    /// The record and mode are stored before the menu is shown, so any OnEnable refresh triggered
    /// by showing already sees them. The shared elements are read, changed and written back, then
    /// applied through UpdateSharedElements.
    /// </summary>
    public void Show(Character character, ShowModes showMode)
    {
        record = Player.Shared.GetRecord(character);
        this.showMode = showMode;
        MenuController.Shared.Show(this);

        if ((showMode == ShowModes.AnimatedScan) || (showMode == ShowModes.AnimatedReveal))
        {
            var sharedElements = menu.SharedElements;
            sharedElements.BackButton = false;
            sharedElements.AccountExperienceCounter = false;
            sharedElements.CoinCounter = ElementModes.NotVisible;
            sharedElements.GemCounter = ElementModes.NotVisible;
            menu.SharedElements = sharedElements;
            MenuController.Shared.UpdateSharedElements();
        }

        UpdateStatus();
    }


    /// <summary>
    /// Runs when the record becomes owned while the dialog is open. It ticks the owned box and
    /// replaces a hidden "???" name with the real one.
    /// </summary>
    private void DidBecomeOwned()
    {
        ownedCheckbox.sprite = yesSprite;
        nameLabel.text = record.Character.DisplayName;
    }

    private void UpdateStatus()
    {
        if (record == null)
        {
            return;
        }

        var character = record.Character;
        // AnimateScan turns this on itself once its sequence ends.
        closeButton.gameObject.SetActive((showMode == ShowModes.Basic) ||
                                         (showMode == ShowModes.DuplicateScan));

        raiseLevelCapCostNumber.text = character.Rarity.LevelCapRaiseCoinCost.ToString();

        teamMemberView.ChangeCharacter(character);
        portraitEdge.color = character.Rarity.RarityColor;
        nameLabel.fontSharedMaterial = character.Rarity.NameFontMaterial;
        rarityBadge.color = character.Rarity.RarityColor;
        rarityLabel.text = I2.Loc.ScriptLocalization.Get(character.Rarity.DisplayName);
        // Removed first, so repeated calls keep a single handler for OnEnded to remove.
        record.BecameOwned -= DidBecomeOwned;
        record.BecameOwned += DidBecomeOwned;

        if (showMode == ShowModes.DuplicateScan)
        {
            assistDescriptionBody.text = "You've already scanned this Shopkin";
        }
        else
        {
            assistDescriptionBody.text = record.Description;
        }

        // A recipe-only character that is neither owned nor revealed shows "???" and the special
        // locked material. Passing null otherwise puts the doll back to its normal material.
        if ((record.Character.Availability == CharacterAvailabilities.RecipeOnly) && (!record.IsOwned) && (!record.IsRevealed))
        {
            nameLabel.text = "???";
            teamMemberView.Doll.ChangeUIMaterial(specialLockedMaterial);
        }
        else
        {
            nameLabel.text = record.Character.DisplayName;
            teamMemberView.Doll.ChangeUIMaterial(null);
        }

        // Below the cap, the bar snaps to the current level, its experience and the amount needed
        // for that level. At the cap it snaps to the max state.
        if (record.LevelIndex < record.LevelIndexMax)
        {
            experienceBar.Snap(record.LevelIndex, record.Experience,
                Player.Shared.GetExperienceToLevelUpCharacter(record.LevelIndex));
        }
        else
        {
            experienceBar.SnapToMax(record.LevelIndex);
        }

        if (record.LevelIndex < record.LevelIndexMax)
        {
            powerExperienceBar.Snap(record.LevelIndex, record.Experience,
                Player.Shared.GetExperienceToLevelUpCharacter(record.LevelIndex));
        }
        else
        {
            powerExperienceBar.SnapToMax(record.LevelIndex);
        }

        ownedCheckbox.sprite = record.IsOwned ? yesSprite : noSprite;
        scannedBadge.ResetPos();

        // With LevelIndex 2 and LevelIndexMax 4, the dialog is not at the cap, so progress reads
        // "3/5" and the level label shows. With LevelIndex 4 and max 4, the progress is hidden and
        // the raise-cap button and max label appear.
        bool atLevelCap = record.LevelIndex >= record.LevelIndexMax;
        uncappedStatus.gameObject.SetActive(!atLevelCap);
        if (!atLevelCap)
        {
            uncappedLevelProgress.text = (record.LevelIndex + 1) + "/" + (record.LevelIndexMax + 1);
        }

        raiseLevelCapButton.gameObject.SetActive(atLevelCap);
        levelLabel.SetActive(!atLevelCap);
        levelMaxLabel.SetActive(atLevelCap);

        scannedLabel.text = I2.Loc.ScriptLocalization.Get(record.Character.Availability == CharacterAvailabilities.RecipeOnly ? "Revealed" : "Scanned");
        // Animated modes start unchecked with the badge hidden, so AnimateScan can reveal both.
        if ((showMode == ShowModes.AnimatedScan) || (showMode == ShowModes.AnimatedReveal))
        {
            scannedContainer.gameObject.SetActive(true);
            scannedCheckbox.sprite = noSprite;
            scannedBadge.gameObject.SetActive(false);
        }
        else
        {
            scannedContainer.gameObject.SetActive(true);
            scannedCheckbox.sprite = (record.IsScanned || record.IsRevealed) ? yesSprite : noSprite;
            scannedBadge.gameObject.SetActive((record.IsScanned || record.IsRevealed));
        }

        // A character that is scanned or revealed but not owned hides its level parts and uses the
        // revealed-points text. Its two status containers are moved and enlarged. Every other
        // state restores the start positions and unit scale.
        if (!record.IsOwned && (record.IsScanned || record.IsRevealed))
        {
            levelContainer.gameObject.SetActive(false);
            assistDescriptionBody.text = I2.Loc.ScriptLocalization.Get("TeamMemberPointsRevealed");
            experienceBar.gameObject.SetActive(false);
            levelBadge.gameObject.SetActive(false);
            scannedContainer.transform.localPosition = scannedStartPos + scannedOffsetForLocked;
            scannedContainer.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
            ownedContainer.transform.localPosition = unlockedStartPos + unlockedOffsetForLocked;
            ownedContainer.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        }
        else
        {
            // This follows the raise-cap button activated above: the level container is hidden
            // whenever that button is active in the hierarchy.
            levelContainer.gameObject.SetActive(!raiseLevelCapButton.gameObject.activeInHierarchy);
            experienceBar.gameObject.SetActive(true);
            levelBadge.gameObject.SetActive(true);
            scannedContainer.transform.localPosition = scannedStartPos;
            scannedContainer.transform.localScale = Vector3.one;
            ownedContainer.transform.localPosition = unlockedStartPos;
            ownedContainer.transform.localScale = Vector3.one;
        }

        // Any running animation is stopped first, so repeated refreshes never run two copies at
        // once.
        StopCoroutine("AnimateScan");
        if ((showMode == ShowModes.AnimatedScan) || (showMode == ShowModes.AnimatedReveal))
        {
            StartCoroutine("AnimateScan");
        }
        else
        {
            scanFlashImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Every wait uses unscaled time, so the sequence advances even if the time scale is zero. With
    /// a 0.5 flash duration at 0.25 elapsed, the curve is evaluated at 0.5 and that value becomes
    /// the flash alpha. The timer is advanced after each yield, so the first frame samples the
    /// curve at 0.
    /// </summary>
    protected IEnumerator AnimateScan()
    {
        scanFlashImage.gameObject.SetActive(true);
        {
            float timer = 0;
            while (timer < scanFlashDuration)
            {
                float lerp = Mathf.Clamp01(timer / scanFlashDuration);
                float val = this.scanFlashCurve.Evaluate(lerp);
                this.scanFlashImage.color = new Color(1, 1, 1, val);
                yield return null;
                timer += Time.unscaledDeltaTime;
            }
        }

        this.scanFlashImage.gameObject.SetActive(false);
        {
            float timer = 0;
            while (timer < scanPauseDuration)
            {
                yield return null;
                timer += Time.unscaledDeltaTime;
            }
        }

        this.scannedCheckbox.sprite = this.noSprite;

        // The coroutine polls each frame until the badge's DidEnd callback sets this flag.
        var badgeDone = false;
        scannedBadge.gameObject.SetActive(true);
        scannedBadge.Play().DidEnd(_ => { badgeDone = true; });

        while (!badgeDone)
        {
            yield return null;
        }

        // The slam sound and the ticked box follow the end of the badge animation, then a
        // half-length pause runs before controls return.
        SoundPlayer.Play(badgeSlamAudio);
        this.scannedCheckbox.sprite = this.yesSprite;
        {
            float timer = 0;
            while (timer < scanPauseDuration * 0.5f)
            {
                yield return null;
                timer += Time.unscaledDeltaTime;
            }
        }

        // Restores the shared elements that Show hid for the animated modes.
        var shared = menu.SharedElements;
        shared.BackButton = true;
        shared.AccountExperienceCounter = true;
        shared.CoinCounter = ElementModes.Interactable;
        shared.GemCounter = ElementModes.Interactable;
        menu.SharedElements = shared;
        MenuController.Shared.UpdateSharedElements();

        closeButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Spawns the raise-cap particles at the doll's position with a fixed z and puts the root and
    /// every child on the UI layer. The object is destroyed after the system's duration. With no
    /// prefab assigned, nothing happens.
    /// </summary>
    private void ShowParticleEffect()
    {
        if (raiseCapParticles == null)
        {
            return;
        }

        ParticleSystem particles = Object.Instantiate(raiseCapParticles);

        particles.gameObject.layer = LayerMask.NameToLayer("UI");
        foreach (Transform child in particles.gameObject.GetComponentsInChildren<Transform>())
        {
            child.gameObject.layer = LayerMask.NameToLayer("UI");
        }

        Vector3 pos = this.teamMemberView.Doll.transform.position;
        pos.z = -40.50f;
        particles.transform.localPosition = pos;

        particles.Play();
        Destroy(particles.gameObject, particles.duration);
    }
}
