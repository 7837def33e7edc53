/*
 * Holds a recipe as a ScriptableObject built at runtime from a prototype. Ingredient names are
 * resolved through a name-to-character dictionary. GetCharacters returns the ingredients followed
 * by the result, if there is one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

[Serializable]
public class Recipe : ScriptableObject
{
    [SerializeField]
    private string displayName;
    [SerializeField]
    private Character[] ingredients;
    [SerializeField]
    private Character result;

    public string DisplayName { get { return displayName; } }

    public Character[] Ingredients { get { return ingredients; } }

    public Character Result { get { return result; } }

    /// <summary>
    /// Length is the ingredient count plus one when a result exists. For example, 3 ingredients and
    /// a result give 4 entries, with the result at index 3.
    /// </summary>
    public Character[] GetCharacters()
    {
        var characters = new Character[ingredients.Length + (this.result ? 1 : 0)];

        for (var i = 0; i < ingredients.Length; i++)
        {
            characters[i] = ingredients[i];
        }

        if (this.result)
        {
            characters[ingredients.Length] = this.result;
        }

        return characters;
    }

    public static Recipe Create(RecipePrototype prototype, Dictionary<string, Character> charactersByName)
    {
        var ingredients = new List<Character>();

        for (var i = 0; i < prototype.Ingredients.Length; i++)
        {
            // Uses the dictionary indexer, so an unknown ingredient name throws
            // KeyNotFoundException.
            ingredients.Add(charactersByName[prototype.Ingredients[i]]);
        }

        Character result;
		
        // TryGetValue leaves result null for an unknown name, so the result is optional.
        charactersByName.TryGetValue(prototype.Result, out result);

        // name sets the Unity object name from the prototype. The display name is localized once,
        // at creation time.
        return new Recipe
        {
            name = prototype.Name,
            displayName = ScriptLocalization.Get(prototype.DisplayName),
            ingredients = ingredients.ToArray(),
            result = result
        };
    }
}
