/*
 * Drives one team slot widget on the team selection screen, switching it between a character (or
 * an empty add slot), a slot locked by account level, and a purchasable slot. Each mode method
 * sets the same group of child objects, the replace button and the background material explicitly,
 * so it does not depend on what the previous mode left. Button clicks are sent back to
 * TeamSelectionMenu along with this slot's index. A coroutine plays the unlock particles and sound
 * after a premium slot is bought, and OnEnable hides those particles on later showings.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;


[RequireComponent(typeof(TeamMemberView))]
public class PendingTeamMemberView : MonoBehaviour, BasicButton.IClickHandler
{
    /// <summary>
    /// Sibling component guaranteed by RequireComponent and fetched in Awake; it owns the displayed
    /// doll.
    /// </summary>
    TeamMemberView teamMemberView;

    /// <summary>
    /// Tells TeamSelectionMenu.OnReplaceClicked which team position this widget stands for.
    /// </summary>
    [SerializeField]
    int slotIndex;

    [SerializeField]
    Image buttonBackground;

    [SerializeField]
    BasicButton replaceButton;

    [SerializeField]
    BasicButton buyButton;

    [SerializeField]
    Image buttonVisual;

    [SerializeField]
    Sprite replaceButtonSprite;

    [SerializeField]
    Sprite addButtonSprite;

    [SerializeField]
    RectTransform lockedByAccountLevelContent;

    [SerializeField]
    RectTransform emptyContent;

    [SerializeField]
    RectTransform buyContent;

    [SerializeField]
    Material buyContentMaterial;

    [SerializeField]
    RectTransform infoPanel;

    [SerializeField]
    RectTransform badge;
    
    [SerializeField]
    TextMeshProUGUI assistDescription;

    [SerializeField]
    TextMeshProUGUI displayNameText;

    [SerializeField]
    TextMeshProUGUI levelNumber;

    [SerializeField]
    Image levelLabel;

    [SerializeField]
    Image levelMaxLabel;

    [SerializeField]
    ParticleSystem unlockParticlesPrefab;

    [SerializeField]
    AudioClip unlockSound;


    /// <summary>
    /// Set half a second after the unlock effect starts. Once it is set and the premium slot is
    /// unlocked, OnEnable hides the leftover particles.
    /// </summary>
    bool unlockPlayed;


    /// <summary>
    /// Returns true for its own two buttons so the click counts as handled, and false for any other
    /// source.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (source == replaceButton)
        {
            // Advances the first-time tutorial and reports the new funnel step before the menu
            // opens the replace flow.
            Tutorial.Shared.IncrementFTUProgress();
            Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);
            TeamSelectionMenu.Shared.OnReplaceClicked(slotIndex);
            return true;
        }
        else if (source == buyButton)
        {
            TeamSelectionMenu.Shared.OnBuyClicked();
            return true;
        }

        return false;
    }
        

    protected void Awake()
    {
        teamMemberView = GetComponent<TeamMemberView>();
    }
    

    void OnEnable()
    {
        if (Player.Shared.IsPremiumSlotUnlocked && unlockPlayed)
        {
            unlockParticlesPrefab.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// levelIndex is zero-based and shown one-based, so index 0 displays as 1. A null character
    /// makes this an empty add slot. The first block undoes the lock and buy modes so a slot can
    /// return to normal.
    /// </summary>
    public void ChangeCharacter(Character character, int levelIndex)
    {
        // clear buy state
        teamMemberView.ChangeCharacter(character);
        replaceButton.enabled = true;
        buttonVisual.gameObject.SetActive(true);
        lockedByAccountLevelContent.gameObject.SetActive(false);
        buyContent.gameObject.SetActive(false);
        buttonBackground.material = null;

        if (character)
        {
            CharacterRecord record = Player.Shared.GetRecord(character);
            displayNameText.text = character.DisplayName;
            displayNameText.fontSharedMaterial = character.Rarity.NameFontMaterial;
            levelNumber.text = (levelIndex+1).ToString();

            // Exactly one label shows: the normal label while the record is below its max level
            // index, and the max label at or above it.
            levelLabel.gameObject.SetActive(record.LevelIndex < record.LevelIndexMax);
            levelMaxLabel.gameObject.SetActive(record.LevelIndex >= record.LevelIndexMax);
            teamMemberView.Doll.PlaySelectedForTeam();
            infoPanel.gameObject.SetActive(true);
            badge.gameObject.SetActive(true);
            displayNameText.gameObject.SetActive(true);
            assistDescription.text = record.Description;


            emptyContent.gameObject.SetActive(false);
            
            buttonVisual.sprite = replaceButtonSprite;
        }
        else
        {
            displayNameText.gameObject.SetActive(false);
            infoPanel.gameObject.SetActive(false);
            badge.gameObject.SetActive(false);

            emptyContent.gameObject.SetActive(true);

            buttonVisual.sprite = addButtonSprite;
        }
    }


    /// <summary>
    /// Clears the doll and hides every content group except the account-level lock.
    /// </summary>
    public void MakeLockedByAccountLevel()
    {
        teamMemberView.ChangeCharacter(null);
        replaceButton.enabled = false;
        buttonVisual.gameObject.SetActive(false);
        lockedByAccountLevelContent.gameObject.SetActive(true);
        emptyContent.gameObject.SetActive(false);
        buyContent.gameObject.SetActive(false);
        infoPanel.gameObject.SetActive(false);
        badge.gameObject.SetActive(false);
        displayNameText.gameObject.SetActive(false);
        buttonBackground.material = null;
    }


    /// <summary>
    /// Same as the locked mode, but it shows the buy content and puts buyContentMaterial on the
    /// background; ChangeCharacter resets that material to null.
    /// </summary>
    public void MakeBuyable()
    {
        teamMemberView.ChangeCharacter(null);
        replaceButton.enabled = false;
        buttonVisual.gameObject.SetActive(false);
        lockedByAccountLevelContent.gameObject.SetActive(false);
        emptyContent.gameObject.SetActive(false);
        buyContent.gameObject.SetActive(true);
        infoPanel.gameObject.SetActive(false);
        badge.gameObject.SetActive(false);
        displayNameText.gameObject.SetActive(false);
        buttonBackground.material = buyContentMaterial;
    }


    public void PlayUnlockEffect()
    {
        StartCoroutine(VaultUnlockEffect());
    }


    /// <summary>
    /// Turns on the particles and plays the sound at once, then sets unlockPlayed after 0.5
    /// seconds. It does not turn the particles off.
    /// </summary>
    public IEnumerator VaultUnlockEffect()
    {
        unlockParticlesPrefab.gameObject.SetActive(true);
        SoundPlayer.Play(unlockSound);
        yield return new WaitForSeconds(0.5f);
        unlockPlayed = true;        
    }
}
