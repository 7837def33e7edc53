/*
 * Inspector helper that filters the characters dragged into one array down to those whose
 * availability is RecipeOnly.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindDigitalExclusivesCharacters : MonoBehaviour
{
    [SerializeField] private Character[] dragAllCharactersHere;
    [SerializeField] private Character[] digitalExclusiveCharacters;


    /// <summary>
    /// Runs from the component's context menu and overwrites digitalExclusiveCharacters each time.
    /// </summary>
    [ContextMenu("FindDigitalExclusiveCharacters")]
    void FindDigitalExclusiveCharacters()
    {
        List<Character> characters = new List<Character>();
        foreach (Character character in dragAllCharactersHere)
        {
            if (character.Availability == CharacterAvailabilities.RecipeOnly)
            {
                characters.Add(character);
            }
        }

        digitalExclusiveCharacters = characters.ToArray();
    }
}
