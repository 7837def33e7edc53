/*
 * Counts successful jar openings that yield a character of the configured rarity, or of any rarity
 * when none is set. The description chooses among five texts by rarity, target and the article
 * needed before the rarity name. The quest can also report whether the player already owns every
 * character it could yield.
 */
using UnityEngine;

public class UnjarQuest
  : Quest
{
  [SerializeField]
  private Rarity rarity;

  string MainlineUnlockSingleShopkin = "MainlineUnlockSingleShopkin";
  string MainlineUnlockMultiShopkins = "MainlineUnlockMultiShopkins";
  string MainlineUnlockARarityShopkin = "MainlineUnlockARarityShopkin";
  string MainlineUnlockAnRarityShopkin = "MainlineUnlockAnRarityShopkin";
  string MainlineUnlockMultiRarityShopkins = "MainlineUnlockMultiRarityShopkins";
    /// <summary>
    /// Only the jar-buy hook is overridden, so plays do not advance this quest. A failed purchase
    /// or a character of another rarity gives 0, which the base quest ignores.
    /// </summary>
    protected override int? GetProgressByUnjar(Market.JarBuyResult unjarResult)
    {
        if (unjarResult.WasSuccessful)
        {
            if (this.rarity == null || unjarResult.Character.Rarity == this.rarity)
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// True only if the player owns every character of this rarity (of any rarity when it is null);
    /// also true when there are none.
    /// </summary>
    public bool HasAllOfRarity()
    {
        // The full character list is used when no rarity is set, so that case checks ownership of
        // every character.
        Character[] characters = rarity == null ? Shopdex.Main.Characters : Shopdex.Main.GetCharactersWithRarity(rarity);

        foreach (var character in characters)
        {
            if (!Player.Shared.GetRecord(character).IsOwned)
                return false;
        }
        return true;
    }

    public override string GetDescription()
    {

        if (this.rarity == null)
        {
            if (TargetAmount == 1)
            {
                return I2.Loc.ScriptLocalization.Get(MainlineUnlockSingleShopkin);
            }
            else
                return string.Format(I2.Loc.ScriptLocalization.Get(MainlineUnlockMultiShopkins), TargetAmount);
        }
        else
        {
            if (TargetAmount == 1)
            {
                // The article is only used to choose between the "a" and "an" texts. It is not
                // inserted into the text itself.
                string article = "a";
                if (StartsWithVowel(rarity.DisplayName))
                    article = "an";
                if (article == "a")
                    return string.Format(I2.Loc.ScriptLocalization.Get(MainlineUnlockARarityShopkin), rarity.DisplayName);
                else
                    return string.Format(I2.Loc.ScriptLocalization.Get(MainlineUnlockAnRarityShopkin), rarity.DisplayName);
            }
            else
                return string.Format(I2.Loc.ScriptLocalization.Get(MainlineUnlockMultiRarityShopkins), TargetAmount, rarity.DisplayName);
        }
    }
}
