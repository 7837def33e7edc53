/*
 * Drives one team member's assist button during play and its experience bar after the game.
 * ChangeCharacter must run first, because it stores the member index and the Assist whose state
 * Update polls every frame. That polling switches the button, cooldown fill and background between
 * running, cooling down and ready. AnimatePostGame is a coroutine that snaps the experience bar to
 * the pre-game values and then animates the score and scan gains, using ToggleCapLabel to swap the
 * level labels. The canvas add/remove pair gives the doll and experience bar their own sorting
 * order.
 */
using System.Collections;
using UnityEngine;

/// Draws the assist team member
[RequireComponent(typeof(TeamMemberView))]
public class AssistTeamMemberView : MonoBehaviour, BasicButton.IClickHandler {
    /// <summary>
    /// Only clicks from the use button are handled and reported. Any other source returns false,
    /// which leaves the click to other handlers. The member index passed to Play is the one stored
    /// by ChangeCharacter.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
        if (source == useButton) {
            Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);
            Play.Shared.OnAssistButtonPressed(teamMemberIndex);
            return true;
        } else {
            return false;
        }
    }

    private TeamMemberView teamMemberView;

    [SerializeField]
    private BasicButton useButton;
    [SerializeField]
    private UnityEngine.UI.Image buttonImage;
    [SerializeField]
    private UnityEngine.UI.Image coolDownObralioFillImage;
    [SerializeField]
    private UnityEngine.UI.Image coolDownObralioBaseImage;

    [SerializeField]
    private ExperienceBar experienceCounter;
    [SerializeField]
    private BadgeSlam scannedBadge;
    /// Child of the Level label when NOT capped.
    [SerializeField]
    private UnityEngine.UI.Image levelLabel;
    /// Child of the Level label when CAPPED.
    [SerializeField]
    private UnityEngine.UI.Image levelMaxLabel;
    [SerializeField]
    private ParticleSystem[] abilityParticles;
    [SerializeField]
    private ParticleSystem maxLevelUpParticles;
    [SerializeField]
    private GameObject dollPivot;

    private int teamMemberIndex;

    public Doll Doll { get { return teamMemberView.Doll; } }

    private Assist assist;

    private bool backgroundHidden;

    protected void Awake() {
        teamMemberView = GetComponent<TeamMemberView>();
    }

    public void ChangeCharacter(int teamMemberIndex, Character character, Assist assist) {
        teamMemberView.ChangeCharacter(character);

        this.teamMemberIndex = teamMemberIndex;
        // Both cooldown images show the character's portrait, so the fill image draws over an
        // identical base.
        coolDownObralioFillImage.sprite = coolDownObralioBaseImage.sprite = character.LoadRegularPortrait();
        // The base image is sized to the sprite's pixel size, scaled by 1.2 and by the doll's
        // portrait offset. For a 100 by 80 sprite with offset 1, that gives 120 by 96.
        coolDownObralioBaseImage.GetComponent<RectTransform>().sizeDelta = coolDownObralioBaseImage.sprite.rect.size * 1.2f * character.LoadDoll().PortraitScaleOffset;

        this.assist = assist;
    }

    /// <summary>
    /// Hides the experience bar and scan badge while play runs; AnimatePostGame shows the bar
    /// again.
    /// </summary>
    public void BeginPlay() {
        experienceCounter.gameObject.SetActive(false);
        scannedBadge.gameObject.SetActive(false);
    }

    public void AddDollCanvasComponent() {
        // Does nothing when either target is unassigned.
        if (dollPivot == null || experienceCounter == null) {
            return;
        }

        // A Canvas already present on either object means the components were added before, so a
        // second call adds no duplicates.
        if (dollPivot.GetComponent<Canvas>() != null || experienceCounter.gameObject.GetComponent<Canvas>() != null) {
            return;
        }

        //Adding new canvas component here - will reverting on "RemoveDollCanvasComponent"
        var dollcanvas = dollPivot.AddComponent<Canvas>();
        var xpcanvas = experienceCounter.gameObject.AddComponent<Canvas>();

        if (dollcanvas != null && xpcanvas != null) {
            //override sorting so we can change order layer
            dollcanvas.overrideSorting = true;
            xpcanvas.overrideSorting = true;

            //set Sorting Layer and Order in Layer
            if (GetComponent<Canvas>().sortingLayerName == "Tutorial") {
                dollcanvas.sortingLayerName = "Tutorial";
                xpcanvas.sortingLayerName = "Tutorial";
            }
            else {
                dollcanvas.sortingLayerName = "UI";
                xpcanvas.sortingLayerName = "UI";
            }
            // Both canvases follow this object's Canvas layer, Tutorial or otherwise UI. Within
            // that layer the experience bar, at order 2, draws over the doll at order 1.
            dollcanvas.sortingOrder = 1;
            xpcanvas.sortingOrder = 2;
        }
    }

    /// <summary>
    /// Undoes AddDollCanvasComponent by destroying whichever of the two Canvas components exist.
    /// Unity's Destroy takes effect at the end of the frame.
    /// </summary>
    public void RemoveDollCanvasComponent() {
        if (dollPivot == null) {
            return;
        }

        //Removing dollcanvas and xpcanvas
        var dollCanvasComponent = dollPivot.GetComponent<Canvas>();
        var xpCanvasComponent = experienceCounter.gameObject.GetComponent<Canvas>();

        if (dollCanvasComponent != null) {
            Destroy(dollCanvasComponent);
        }
        if (xpCanvasComponent != null) {
            Destroy(xpCanvasComponent);
        }
    }

    /// <summary>
    /// Coroutine run for one team member after a game. memberIndex selects that member's entries in
    /// every PlayResult snapshot.
    /// </summary>
    public IEnumerator AnimatePostGame(PlayResult result, int memberIndex) {
        experienceCounter.gameObject.SetActive(true);
        scannedBadge.gameObject.SetActive(false);

        Character character = Team.Shared.GetMember(memberIndex);
        CharacterRecord record = Player.Shared.GetRecord(character);

        int beforeLevelIndex = result.Before.TeamLevelIndices[memberIndex];

        // A member already at its level cap before the game shows a full bar and the max label. It
        // then waits half a real-time second and stops without animating any gain.
        if (result.Before.TeamLevelIndices[memberIndex] >= record.LevelIndexMax) {
            experienceCounter.SnapToMax(beforeLevelIndex);
            ToggleCapLabel(beforeLevelIndex >= record.LevelIndexMax);
            yield return new WaitForRealSeconds(0.5f);
            yield break;
        }

        // The bar asks this delegate for the experience needed at each level it passes through.
        ExperienceBar.GetExperienceRequiredDelegate GetRequiredExperience = delegate (int levelIndex) {
            return Player.Shared.GetExperienceToLevelUpCharacter(levelIndex);
        };
        // Called by the bar at each level reached. It marks the doll ready to assist and switches
        // the labels once the new level reaches the cap.
        ExperienceBar.LevelUpDelegate OnLevelUp = delegate (int levelIndex) {
            Doll.ChangeIsReadyToAssist(true);
            ToggleCapLabel(levelIndex >= record.LevelIndexMax);
        };

        // The bar starts from the member's pre-game level and experience before any gain is
        // animated.
        experienceCounter.Snap(beforeLevelIndex, result.Before.TeamExperiences[memberIndex], GetRequiredExperience(beforeLevelIndex));
        ToggleCapLabel(beforeLevelIndex >= record.LevelIndexMax);

        ExperienceGainResult gainByScore = result.TeamExperienceGained[memberIndex];
        // The score gain animates from the snapshot taken before scan experience was added, and
        // only when the gain changed something.
        if (gainByScore.DidChange) {
            int beforeScanLevel = result.BeforeScanExperience.TeamLevelIndices[memberIndex];
            yield return experienceCounter.AnimateTo(gainByScore, beforeScanLevel, result.BeforeScanExperience.TeamExperiences[memberIndex], GetRequiredExperience, OnLevelUp);
        }

        // For a scanned character the badge animation first runs to completion, polled once per
        // frame. The scan gain then animates from the After snapshot.
        if (record.IsScanned) {
            scannedBadge.gameObject.SetActive(true);
            CancelablePromise promise = scannedBadge.Play();
            while (!promise.IsEnded) { yield return null; }

            ExperienceGainResult gainByScan = result.TeamExperienceGainedByScan[memberIndex];
            if (gainByScan.DidChange) {
                int afterLevel = result.After.TeamLevelIndices[memberIndex];
                yield return experienceCounter.AnimateTo(gainByScan, afterLevel, result.After.TeamExperiences[memberIndex], GetRequiredExperience, OnLevelUp);
            }
        }
    }

    /// Toggles the Level and Level Max lable based on whether the member is capped or not.
    /// Will also instantiate the max level up particles and play them when capped.
    private void ToggleCapLabel(bool isCapped) {
        // Exactly one of the two labels is visible at a time.
        levelLabel.gameObject.SetActive(!isCapped);
        levelMaxLabel.gameObject.SetActive(isCapped == true);

        //Shows cap levelup particles if team member is capped
        //NOTE: The doll used as a position reference for the particles during the XP Award screen.
        //      An empty game object in the inspector with a fixed position could be used instead.
        if (isCapped) {
            //don't break on debug scene
            if (maxLevelUpParticles == null) {
                return;
            }

            // A fresh copy is made on each capped call, parented under this view and placed at the
            // doll. It is destroyed after its own duration, so copies do not pile up.
            ParticleSystem particles = Instantiate(maxLevelUpParticles);
            Hierarchy.ChangeParent(particles, transform, false);

            particles.transform.position = teamMemberView.Doll.transform.position;

            particles.Play();
            Destroy(particles.gameObject, particles.duration);
        }
    }

    /// <summary>
    /// Spawns one copy of every ability particle prefab under the button image, at the doll's
    /// position. Each copy uses the Tutorial or UI layer to match this object's Canvas and is
    /// destroyed after its duration.
    /// </summary>
    public void PlayParticles() {
        for (int i = 0; i < abilityParticles.Length; i++) {
            ParticleSystem particles = Instantiate(abilityParticles[i]);
            Hierarchy.ChangeParent(particles, buttonImage.transform, false);

            particles.transform.position = teamMemberView.Doll.transform.position;
            if (GetComponent<Canvas>().sortingLayerName == "Tutorial") {
                particles.GetComponent<Renderer>().sortingLayerName = "Tutorial";
            }
            else {
                particles.GetComponent<Renderer>().sortingLayerName = "UI";
            }

            particles.Play();
            Destroy(particles.gameObject, particles.duration);
        }
    }

    /// <summary>
    /// Does nothing until ChangeCharacter supplies an assist. While the assist runs, the button is
    /// disabled and its background shrinks. While a cooldown remains, the portrait fill tracks its
    /// progress. Only when neither holds is the button re-enabled and the background restored, so
    /// the background stays hidden through the whole cooldown.
    /// </summary>
    protected void Update() {
        if (assist != null) {
            useButton.SetPreventBump(!Play.Shared.IsAssistPressAllowed);
            useButton.SetPreventSound(!Play.Shared.IsAssistPressAllowed);
            if (assist.IsRunning) {
                useButton.enabled = false;
                HideBackground();
            }
            else if (assist.CooldownRemaining != null) {
                // The fill grows from 0 to 1 as the cooldown runs out. With a 15 second cooldown
                // and 6 seconds left, it is 1 - 6/15 = 0.6.
                coolDownObralioFillImage.fillAmount = 1 - assist.CooldownRemaining.Value / assist.CooldownDuration;
                coolDownObralioFillImage.enabled = true;
                coolDownObralioBaseImage.enabled = true;
            }
            else {
                coolDownObralioFillImage.enabled = false;
                coolDownObralioBaseImage.enabled = false;
                useButton.enabled = true;
                ShowBackground();
            }
        }
    }

    /// <summary>
    /// Update calls this every frame while the assist runs. The flag makes the shrink tween, from
    /// full scale to zero over 0.2 seconds, start only once per transition.
    /// </summary>
    void HideBackground() {
        if (backgroundHidden) {
            return;
        }

        buttonImage.transform.localScale = Vector3.one;
        iTween.ScaleTo(buttonImage.gameObject, Vector3.zero, 0.2f);

        backgroundHidden = true;
    }

    /// <summary>
    /// Mirrors HideBackground: only after a hide does it reset the scale to zero and grow the image
    /// back to full size.
    /// </summary>
    void ShowBackground() {
        if (!backgroundHidden) {
            return;
        }

        buttonImage.transform.localScale = Vector3.zero;
        iTween.ScaleTo(buttonImage.gameObject, Vector3.one, 0.2f);

        backgroundHidden = false;
    }
}
