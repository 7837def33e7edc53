/*
 * Holds the designer-set data of one rarity tier in an asset created from the editor menu, and
 * exposes it through read-only properties.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "Rarity", menuName = "Chef Club/Rarity", order = 1000 )]
public class Rarity : ScriptableObject
{
    /// <summary>
    /// Ordering value for this tier; this class does not compare tiers itself.
    /// </summary>
    [SerializeField]
    int sortOrder;
    [SerializeField]
    string displayName;
    /// <summary>
    /// Defaults to 0, so a tier with no value set grants no coins for a duplicate.
    /// </summary>
    [SerializeField]
    int coinsGainedForDuplicate = 0;
    [SerializeField]
    Color rarityColor;
    [SerializeField]
    Material nameFontMaterial;
    [SerializeField]
    Sprite badgeSprite;
    [SerializeField]
    Sprite badgeSpriteES;

    [SerializeField]
    int scorePer100LevelFactor;

    [SerializeField]
    int levelCapRaiseCoinCost;
    [SerializeField]
    int levelCapRaiseAmount;

	/// <summary>
	/// Defaults to 0 when not set in the editor.
	/// </summary>
	[SerializeField]
	int unjarWeight = 0;

    /// <summary>
    /// Uses the asset's name as its identifier, so renaming the asset changes the id.
    /// </summary>
    public string RarityId { get { return name; } }
    public int SortOrder { get { return sortOrder; } }
    public string DisplayName { get { return displayName; } }
    public int CoinsGainedForDuplicate { get { return coinsGainedForDuplicate; } }
    public Color RarityColor { get { return rarityColor; } }
    public Material NameFontMaterial { get { return nameFontMaterial; } }
    public Sprite BadgeSprite { get { return badgeSprite; } }
    public Sprite BadgeSpriteES { get { return badgeSpriteES; } }
    public int ScorePer100LevelFactor { get { return scorePer100LevelFactor;} }
    public int LevelCapRaiseCoinCost { get { return levelCapRaiseCoinCost;} }
    public int LevelCapRaiseAmount { get { return levelCapRaiseAmount;} }
	public int UnjarWeight { get { return unjarWeight; } }
}
