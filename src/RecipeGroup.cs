/*
 * Groups recipes under a localized name, an iconic character and two colours, as a
 * ScriptableObject built from a prototype. Create turns each prototype recipe into a Recipe with
 * the same name-to-character dictionary. Contains checks whether a given recipe object is in the
 * group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

[Serializable]
public class RecipeGroup : ScriptableObject
{
    [SerializeField]
    private string displayName;
    [SerializeField]
    private Character iconicCharacter;
    [SerializeField]
    private Color iconicColor;
    [SerializeField]
    private Color iconicBorderColor;
    [SerializeField]
    private Recipe[] recipes;

    public string DisplayName { get { return displayName; } }

    public Character IconicCharacter { get { return iconicCharacter; } }

    public Color IconicColor { get { return iconicColor; } }

    public Color IconicBorderColor { get { return iconicBorderColor; } }

    public Recipe[] Recipes { get { return recipes; } }

    /// <summary>
    /// Linear scan using UnityEngine.Object equality, so it matches the same recipe instance rather
    /// than an equal name, and returns false for an empty array.
    /// </summary>
    public bool Contains(Recipe recipe)
    {
        for (var i = 0; i < recipes.Length; i++)
        {
            if (recipes[i] == recipe)
            {
                return true;
            }
        }

        return false;
    }

    public static RecipeGroup Create(RecipeGroupPrototype prototype, Dictionary<string, Character> charactersByName)
    {
        var recipes = new List<Recipe>();

        for (var i = 0; i < prototype.Recipes.Length; i++)
        {
            // Each recipe is created in prototype order. An unknown ingredient name throws and
            // aborts the whole group.
            recipes.Add(Recipe.Create(prototype.Recipes[i], charactersByName));
        }

        return new RecipeGroup
        {
            name = prototype.Name,
            displayName = ScriptLocalization.Get(prototype.DisplayName),
            iconicCharacter = charactersByName[prototype.IconicCharacter],
            iconicColor = prototype.IconicColor,
            iconicBorderColor = prototype.IconicBorderColor,
            recipes = recipes.ToArray()
        };
    }
}
