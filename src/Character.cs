/*
 * ScriptableObject holding one character's design data, such as scan strings, collider circles,
 * rarity and per-level tables, read through getters. Its doll prefab and portrait sprites come
 * lazily from a shared "shopdex" asset bundle opened before the first scene loads, using asset
 * names built from the asset name with "Doll" or "Portrait" appended. Loaded objects are cached in
 * instance fields so repeated calls reuse them, and the score per 100 grows linearly with level by
 * the rarity's factor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : ScriptableObject
{
    [ SerializeField ] CharacterAvailabilities availability;
    [ SerializeField ] int characterNumberMajor;
    [ SerializeField ] int characterNumberMinor;
    [ SerializeField ] string designName;
    [ SerializeField ] string displayName;
    [ SerializeField ] string[] scanStrings;
    [ SerializeField ] Circle[] colliders;
    [ SerializeField ] Rarity rarity;
    [ SerializeField ] Assist assist;
    [ SerializeField ] Material featureParticleMaterial;
	
    [ SerializeField ] int baseLevelIndexMax = 0;
    [ SerializeField ] int baseScorePer100;
	
    [ Header( "Abilities" ) ]
    [ SerializeField ] int currentSkillLevel = 0;
    [ SerializeField ] int currentNumberOfDuplicates = 0;
    [ SerializeField ] List< int > doublesRequiredPerSkillLevel;

    [ Header( "Collider radius" ) ]
    [ SerializeField ] int currentColliderRadius = 0;
    [ SerializeField ] List< int > colliderRadiusPerSkillLevel;

    [ Header( "Assist" ) ]
    [ SerializeField ] int currentAssistValue;
    [ SerializeField ] List< int > assistValuePerSkillLevel;

    [ Header( "Colours" ) ]
    public Color primaryColour;

    public string CharacterId
    {
		get { return this.name; }
    }
    
    public CharacterAvailabilities Availability
    {
        get { return availability; }
    }

    public int CharacterNumberMajor
    {
        get { return characterNumberMajor; }
    }

    public int CharacterNumberMinor
    {
        get { return characterNumberMinor; }
    }

    public string DesignName
    {
        get { return designName; }
    }

    public string DisplayName
    {
        get { return displayName; }
    }

    public string[] ScanStrings
    {
        get { return scanStrings; }
    }

    public Circle[] Colliders
    {
        get { return colliders; }
    }

    public Rarity Rarity
    {
        get { return rarity; }
    }

    public Assist Assist
    {
        get { return assist; }
    }

    public Material FeatureParticleMaterial
    {
        get { return featureParticleMaterial; }
    }

    public int BaseLevelIndexMax
    {
        get { return baseLevelIndexMax; }
    }

    public int BaseScorePer100
    {
        get { return baseScorePer100; }
    }

    public List<int> DoublesRequiredPerSkillLevel
    {
        get { return doublesRequiredPerSkillLevel; }
    }

    public List<int> ColliderRadiusPerSkillLevel
    {
        get { return colliderRadiusPerSkillLevel; }
    }

    public List<int> AssistValuePerSkillLevel
    {
        get { return assistValuePerSkillLevel; }
    }


    [ Serializable ]
    public struct Circle
    {
        public Vector2 Center;
        public float Radius;
    }


    [ RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.BeforeSceneLoad ) ]
    static void InitCharacterAssetGroup()
    {
		// Runs once before any scene loads, so every Character shares this group before any load
		// call.
		shopdexAssetGroup = AssetGroup.CreateStreamed( "shopdex" );
    }

    static AssetGroup shopdexAssetGroup;

    Doll doll;
	
	public Doll LoadDoll()
    {
        // Unity's null check is also true for a destroyed object, which then gets loaded again;
        // UnloadDoll keeps the reference, so a later call returns the same Doll without reloading
        // it.
        if ( doll == null )
        {
            doll = shopdexAssetGroup.LoadPrefab< Doll >( CharacterId + "Doll" );
        }
        return doll;
    }

    public void UnloadDoll()
    {
        if ( doll != null )
        {
            doll.UnloadTextures();
        }
    }

    Sprite portraitSprite;
    Sprite inflatedPortraitSprite;

    void LoadPortraitSprites()
    {
        // Loads when either sprite is missing; both fields are then reassigned from the bundle
        // results.
        if ( portraitSprite == null || inflatedPortraitSprite == null )
        {
			// The result holds the main asset and its sub-assets, and anything that is not a
			// Sprite, such as the texture itself, is skipped.
			var assets = shopdexAssetGroup.LoadAssets( CharacterId + "Portrait" ); // load both at once
			foreach ( var asset in assets )
			{
                var sprite = asset as Sprite;
				if ( sprite == null )
                    continue;
				
				// A name ending in "InflatedPortrait" fills the inflated slot and any other sprite
				// the regular one; with several matches the last one wins.
				if ( sprite.name.EndsWith( "InflatedPortrait" ) )
					inflatedPortraitSprite = sprite;
				else
					portraitSprite = sprite;
			}
        }
    }

    public Sprite LoadRegularPortrait()
    {
        LoadPortraitSprites();
        return portraitSprite;
    }
    
    public Sprite LoadInflatedPortrait()
    {
        LoadPortraitSprites();
        return inflatedPortraitSprite;
    }

    /// <summary>
    /// Frees the textures behind both sprites but leaves the sprite fields set.
    /// </summary>
    public void UnloadPortraits()
    {
        if ( portraitSprite != null )
        {
            Resources.UnloadAsset( portraitSprite.texture );
        }

        if ( inflatedPortraitSprite != null )
        {
            Resources.UnloadAsset( inflatedPortraitSprite.texture );
        }
    }



    public bool MatchesScanString( string scanString )
    {
        // Exact, case-sensitive comparison; an empty array never matches.
        for ( int i = 0; i < scanStrings.Length; i++ )
        {
			if ( scanStrings[i] == scanString )
                return true;
        }
        
        return false;
    }
	
	public int GetScorePer100( int levelIndex )
	{
		// Example: base 50, rarity factor 10, level index 3 gives 50 + 30 = 80.
		return baseScorePer100 + ( rarity.ScorePer100LevelFactor * levelIndex );
	}
}
