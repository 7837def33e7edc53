using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A proxy object that wraps tracking information for a player around 
/// a particular Character.
/// </summary>
public class CharacterRecord : ScriptableObject {
    //
    // Character proxy tracking
    //
    private Character character;
    /// <summary>
    /// The Character for which this acts as a proxy.
    /// </summary>
    public Character Character {
        get {
            return character;
        }
    }

    private bool isOwned;
    /// <summary>
    /// Whether the player owns this character.
    /// </summary>
    public bool IsOwned {
        get {
            return isOwned;
        }
    }

    /// <summary>
    /// Count of extra copies of this character; nothing in this class reads or writes it.
    /// </summary>
    public int duplicates = 0;

    private bool isScanned;
    /// <summary>
    /// Whether the player has scanned this one before.
    /// </summary>
    public bool IsScanned {
        get {
            return isScanned;
        }
    }

    /// <summary>
    /// Starts Hidden so that a missing or unparsable persisted value leaves the character hidden.
    /// </summary>
    private RevealState revealState = RevealState.Hidden;
    /// <summary>
    /// Whether a Character has ever been revealed, flagging them as Scanned for Profit recipe ingredients.
    /// </summary>
    public bool IsRevealed {
        get {
            return revealState == RevealState.Revealed;
        }
    }

    /// <summary>
    /// Whether a Character has reveal queued, flagging them as Scanned for Profit recipe ingredients.
    /// </summary>
    public bool IsRevealQueued {
        get {
            return revealState == RevealState.Reveal;
        }
    }

    private bool isNew;
    /// <summary>
    /// Whether this character is marked new (to the player).
    /// </summary>
    public bool IsNew {
        get {
            return isNew;
        }
    }

    /// <summary>
    /// How many times the character's maximum level has been raised (eg #2 in eq '#1 + #2')
    /// </summary>
    private int levelCapRaises;
    /// <summary>
    /// How many times the character's maximum level has been raised (eg #2 in eq '#1 + #2')
    /// </summary>
    public int LevelCapRaises {
        get {
            return levelCapRaises;
        }
    }

    /// <summary>
    /// Maximum level this player can achieve with this character (eg '#1 + #2')
    /// </summary>
    public int LevelIndexMax {
        get {
            // Maximum level index is the character's base maximum plus every raise; e.g. base 4
            // with 2 raises gives index 6, shown to players as level 7.
            return character.BaseLevelIndexMax + levelCapRaises;
        }
    }

    private int levelIndex;
    /// <summary>
    /// The character's current level (minus one)
    /// </summary>
    public int LevelIndex {
        get {
            return levelIndex;
        }
    }

    private int experience;
    /// <summary>
    /// The character's current experience at this level (not across all levels)
    /// </summary>
    public int Experience {
        get {
            return experience;
        }
    }

    private DateTime unlockedDate;
    /// <summary>
    /// The character's unlock date if they're unlocked.
    /// </summary>
    public DateTime UnlockedDate {
        get {
            return unlockedDate;
        }
    }

    //
    // Events
    //
    public delegate void BecameOwnedDelegate();
    public event BecameOwnedDelegate BecameOwned;

    public delegate void BecameScannedDelegate();
    public event BecameScannedDelegate BecameScanned;

    public delegate void BecameRevealedDelegate();
    public event BecameRevealedDelegate BecameRevealed;

    public delegate void BecameNewDelegate(bool isNew);
    public event BecameNewDelegate BecameNew;

    public delegate void RaisedLevelCapDelegate();
    public event RaisedLevelCapDelegate RaisedLevelCap;

    public delegate void LevelOrExperienceChangedDelegate();
    public event LevelOrExperienceChangedDelegate LevelOrExperienceChanged;



    //
    // Persisted data formats
    //
    // Variables:
    //   0 - The ID of the character the key pertains to
    //
    public const string KeyFormatPrefix = "Character.{0}.";
    public const string IsOwnedKeyFormat = KeyFormatPrefix + "IsOwned";
    public const string IsScannedKeyFormat = KeyFormatPrefix + "IsScanned";
    public const string IsCodeUsedKeyFormat = KeyFormatPrefix + "IsCodeUsed";
    public const string LevelCapRaisesKeyFormat = KeyFormatPrefix + "LevelCapRaises";
    public const string LevelIndexKeyFormat = KeyFormatPrefix + "LevelIndex";
    public const string ExperienceKeyFormat = KeyFormatPrefix + "Experience";
    public const string IsRevealedKeyFormat = KeyFormatPrefix + "IsRevealed";
    public const string IsNewKeyFormat = KeyFormatPrefix + "IsNew";
    public const string UnlockDateKeyFormat = KeyFormatPrefix + "UnlockedDate";

    /// <summary>
    /// Bind this record to a particular persisted character.
    /// 
    /// Configures internal/cached state from persisted values.
    /// </summary>
    /// <param name="character"></param>
    public void Bind(Character character, Persistence.ISave save) {
        // The character must be set first, since every GetKey call below formats its ID into the
        // key.
        this.character = character;

        isOwned = Persistence.GetBool(GetKey(IsOwnedKeyFormat), def: false);
        isNew = Persistence.GetBool(GetKey(IsNewKeyFormat), def: false);
        isScanned = Persistence.GetBool(GetKey(IsScannedKeyFormat), def: false);
        // Passing the current field as the default means an absent or unparsable value keeps
        // Hidden.
        revealState = Persistence.GetEnum(GetKey(IsRevealedKeyFormat), revealState);
        // Persisted counters are clamped to zero so a negative stored value cannot lower the cap,
        // level or experience.
        levelCapRaises = Mathf.Max(
            Persistence.GetInt(GetKey(LevelCapRaisesKeyFormat), def: 0),
            0
        );
        levelIndex = Mathf.Max(
            Persistence.GetInt(GetKey(LevelIndexKeyFormat), def: 0),
            0
        );
        experience = Mathf.Max(
            Persistence.GetInt(GetKey(ExperienceKeyFormat), def: 0),
            0
        );


        // An empty string means no unlock date was ever saved, so unlockedDate stays at its
        // default.
        string unlockedDateStr = Persistence.GetString(GetKey(UnlockDateKeyFormat), string.Empty);
        if (!unlockedDateStr.Equals(string.Empty))
        unlockedDate = Convert.ToDateTime(unlockedDateStr, CultureInfo.InvariantCulture);

        // In case this character has enough experience for an level up...
        ConsumeExperience(0, save);
    }

    private string GetKey(string keyFormat) {
        // Keys take the form "Character.{id}.Name", so every character's values are kept apart in
        // preferences.
        return string.Format(keyFormat, character.CharacterId);
    }
    
    /// <summary>
    /// Give the player ownership of this character.
    /// </summary>
    /// <returns><code>true</code> if the player just became the owner, <code>false</code> otherwise.</returns>
    public bool MakeOwned(Persistence.ISave save) {
        // Ownership is granted only once; repeat calls persist nothing and raise no events.
        if (isOwned)
            return false;

        isOwned = true;
        save.SetBool(GetKey(IsOwnedKeyFormat), isOwned);
        // The date is saved and re-parsed through the same invariant string form, so the cached value
        // matches what Bind will later read back, whatever the device's culture then.
        save.SetString(GetKey(UnlockDateKeyFormat), DateTime.Now.ToString(CultureInfo.InvariantCulture));
        unlockedDate = Convert.ToDateTime(DateTime.Now.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        Debug.LogFormat(this, "Took ownership of {0} at {1}", character.name, DateTime.Now.ToString("d"));

        if (BecameOwned != null)
            BecameOwned();

        // A newly owned character is flagged new, and that raises BecameNew after BecameOwned.
        MakeNew(save, true);

        // Recipe checks run after ownership is persisted so that they see this character as owned.
        Player.Shared.CheckForRecipeReveals(save);
        Player.Shared.CheckForRecipeUnlocks(save);

        return true;
    }

    /// <summary>
    /// Mark this Character as new to the play (eg has he showed up in a pack and the player hasn't discovered him yet).
    /// </summary>
    /// <returns><code>true</code> if the value changed, <code>false</code> given they were already marked the same.</returns>
    public bool MakeNew(Persistence.ISave save, bool becameNew) {
        // A call with no change persists nothing and raises no event.
        if (isNew == becameNew)
            return false;

        isNew = becameNew;
        save.SetBool(GetKey(IsNewKeyFormat), isNew);
        Debug.LogFormat(this, "{0} is now marked as {1}", character.name, becameNew ? "NEW!" : "OLD.");

        if (BecameNew != null)
            BecameNew(isNew);

        return true;
    }

    /// <summary>
    /// Give the player a scan for this character.
    /// </summary>
    /// <returns><code>true</code> if the player just scanned this for the first time, <code>false</code> otherwise.</returns>
    public bool MakeScanned(Persistence.ISave save) {
        if (isScanned)
            return false;

        isScanned = true;
        save.SetBool(GetKey(IsScannedKeyFormat), isScanned);
        // Scanning also overwrites the stored unlock date, but the cached unlockedDate is not
        // updated until the next Bind.
        save.SetString(GetKey(UnlockDateKeyFormat), DateTime.Now.ToString(CultureInfo.InvariantCulture));
        Debug.LogFormat(this, "Marked {0} as scanned", character.name);

        if (BecameScanned != null)
            BecameScanned();

        Analytics.ReportCharacterScannedFirstTime(this);
        Player.Shared.CheckForRecipeReveals(save);
        return true;
    }

    /// <summary>
    /// Queue a reveal for this character.
    /// </summary>
    /// <returns><code>true</code> if the reveal was just queued, <code>false</code> if it was already queued or revealed.</returns>
    public bool MakeRevealQueued(Persistence.ISave save) {
        // Reveal moves only forward, from Hidden to Reveal to Revealed; a queued or revealed
        // character is never queued again.
        if (IsRevealQueued || IsRevealed)
            return false;

        revealState = RevealState.Reveal;
        save.SetEnum(GetKey(IsRevealedKeyFormat), revealState);
        Debug.LogFormat(this, "Marked {0} as revealQueued", character.name);

        return true;
    }

    /// <summary>
    /// Mark this character as revealed.
    /// </summary>
    /// <returns><code>true</code> if the character was just revealed, <code>false</code> if it was already revealed.</returns>
    public bool MakeRevealed(Persistence.ISave save) {
        if (IsRevealed)
            return false;

        revealState = RevealState.Revealed;
        save.SetEnum(GetKey(IsRevealedKeyFormat), revealState);
        Debug.LogFormat(this, "Marked {0} as revealed", character.name);

        if (BecameRevealed != null)
            BecameRevealed();

        Analytics.ReportCharacterScannedFirstTime(this);
        return true;
    }

    /// <summary>
    /// Increase the max level of this character by the given amount.
    /// </summary>
    /// <param name="amount"></param>
    public void RaiseLevelCap(int amount, Persistence.ISave save) {
        // The amount is added as given, with no check for sign.
        levelCapRaises += amount;
        save.SetInt(GetKey(LevelCapRaisesKeyFormat), LevelCapRaises);

        // The logged value is one-based, one more than LevelIndexMax.
        Debug.LogFormat(this, "Raised level cap of {0} to {1}", character.name, character.BaseLevelIndexMax + levelCapRaises + 1);

        if (RaisedLevelCap != null)
            RaisedLevelCap();
    }

    /// <summary>
    /// Give a character experience.
    /// </summary>
    /// <param name="experienceGained">The amount of exp to give</param>
    /// <returns>The result of the gain, including levels gained.</returns>
    public ExperienceGainResult ConsumeExperience(int experienceGained, Persistence.ISave save) {
        // GainExperience changes experience and levelIndex in place, capped at LevelIndexMax, with
        // the experience for each level taken from Player.
        ExperienceGainResult result = ExperienceUtils.GainExperience(
            experienceGained,
            ref experience,
            ref levelIndex,
            LevelIndexMax,
            x => Player.Shared.GetExperienceToLevelUpCharacter(x)
        );

        // The values are saved and the event raised only when something changed, so the zero-gain
        // call from Bind is free when no level-up is due.
        if (result.DidChange) {
            save.SetInt(GetKey(LevelIndexKeyFormat), levelIndex);
            save.SetInt(GetKey(ExperienceKeyFormat), experience);

            if (LevelOrExperienceChanged != null) {
                LevelOrExperienceChanged();
            }
        }

        return result;
    }

    /// <summary>
    /// How many points this character will score per 100 times it appears.
    /// </summary>
    /// <param name="levelIndex">An optional level to calculate the score against, rather than the character's current level.</param>
    /// <returns></returns>
    public int GetScorePer100(int? levelIndex = null) {
        // A null argument scores at the character's current level.
        return character.GetScorePer100(levelIndex.HasValue ? (int) levelIndex : this.levelIndex);
    }

    /// Description that either reveals information about a character (in player quest window or on the home screen),
    /// or hides the score behind a question mark if it has not been revealed for Scanned for Profit
    public string Description {
        get {
            // Characters available only through recipes hide their score until owned; revealing
            // changes only the locked text.
            if (character.Availability == CharacterAvailabilities.RecipeOnly && !this.IsOwned) {
                if (this.IsRevealed)
                    return I2.Loc.ScriptLocalization.Get("TeamMemberPointsRevealed");
                else
                    return I2.Loc.ScriptLocalization.Get("TeamMemberPointsLocked");
            }

            return string.Format(I2.Loc.ScriptLocalization.Get("TeamMemberPointsPerPop"), Formatting.ScorePer100Format(GetScorePer100(levelIndex)));
        }
    }

    /// <summary>
    /// The enum is persisted by name through SetEnum/GetEnum, so renaming a member resets stored
    /// values to the default.
    /// </summary>
    public enum RevealState {
        Hidden,
        Reveal,
        Revealed
    }
}
