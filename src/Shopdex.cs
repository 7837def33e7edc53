/*
 * A ScriptableObject catalog of characters and recipe groups, reached through the static Main that
 * Register sets. Lookups scan arrays by name, rarity or scan string and return null when nothing
 * matches. GetRandomCharactersForDrops starts from the included characters, removes characters
 * with the same or similar primary colours from a working pool, then makes weighted random picks
 * and repeats the colour removal after each one. RemoveSimilarColours and RemoveFromLists work on
 * that pool, which only GetRandomCharactersForDrops creates.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shopdex : ScriptableObject {
	[SerializeField] private Character[] characters;
	private List<Character> remainingCharacters;
	[SerializeField] private RecipeGroup[] recipeGroups;


	public Character[] Characters {
		get { return characters; }
	}


	public RecipeGroup[] RecipeGroups {
		get { return recipeGroups; }
	}


	/// <summary>
	/// Filled at the start of each GetRandomCharactersForDrops call; RemoveSimilarColours compares
	/// against them, so the pink, orange, brown and yellow cases match only after that call has
	/// run.
	/// </summary>
	private Color pink;
	private Color orange;
	private Color brown;
	private Color yellow;
	[SerializeField] private DropGroup[] colourGroups;
	[SerializeField] private List<Character> nonStandardShapeCharacters;

	public DropGroup[] ColourGroups {
		get { return colourGroups; }
	}


	[System.Serializable]
	public class DropGroup {

		[SerializeField] private Character[] members;


		public Character[] Members {
			get { return members; }
		}


		/// <summary>
		/// Keeps prototype member order; a name not in charactersByName makes the dictionary
		/// indexer throw KeyNotFoundException.
		/// </summary>
		public static DropGroup Create(DropGroupPrototype prototype, Dictionary<string, Character> charactersByName) {
			List<Character> characters = new List<Character>();
			for (int index = 0; index < prototype.Members.Length; index++) {
				characters.Add(charactersByName[prototype.Members[index]]);
			}
			return new DropGroup {members = characters.ToArray()};
		}
	}


	[SerializeField]
	private float newDropMultiplier = 2f;
	[SerializeField]
	private float rarityDropMultiplier = 2f;
	[SerializeField]
	private float nonStandardDropMultiplier;


	public Character GetCharacter(string name) {
		for (int index = 0; index < characters.Length; index++) {
			Character character = characters[index];
			if (character.name == name) {
				return character;
			}
		}
		return null;
	}


	public RecipeGroup GetRecipeGroup(string recipeGroupName) {
		for (int index = 0; index < this.recipeGroups.Length; index++) {
			RecipeGroup recipeGroup = this.recipeGroups[index];
			if (recipeGroup.name == recipeGroupName) {
				return recipeGroup;
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a new array on each call; it is empty when no character has the rarity.
	/// </summary>
	public Character[] GetCharactersWithRarity(Rarity rarity) {
		List<Character> charactersToReturn = new List<Character>();
		for (int index = 0; index < characters.Length; index++) {
			Character character = characters[index];
			if (character.Rarity == rarity) charactersToReturn.Add(character);
		}
		return charactersToReturn.ToArray();
	}

	/// <summary>
	/// Included characters go first, in reverse order, and only their rarities go into
	/// teamRarities. The weighted path runs only while the pool has more characters than the slots
	/// still open: desiredCount 4 with 1 included and 10 left in the pool gives 10 &gt; 3.
	/// Otherwise the else branch fills uniformly from the whole catalog, skipping duplicates.
	/// </summary>
	public Character[] GetRandomCharactersForDrops(int desiredCount, Character[] include) {
		pink = RGBColor(200, 115, 205);
		orange = RGBColor(235, 125, 15);
		brown = RGBColor(80, 40, 00);
		yellow = RGBColor(255, 255, 00);
		remainingCharacters = new List<Character>(characters);
		List<Character> returnedCharacters = new List<Character>();
		List<Rarity> teamRarities = new List<Rarity>();

		for (int index = include.Length -1; index >= 0; index--) {
			RemoveSimilarColours(include[index].primaryColour);
			teamRarities.Add(include[index].Rarity);
			returnedCharacters.Add(include[index]);
		}
		int remainingCount = remainingCharacters.Count;
		int currentCount = include.Length;

		if (remainingCount > desiredCount - returnedCharacters.Count) {

			while (desiredCount > currentCount) {
				int selectedIndex = Random.Range(0, characters.Length);

				// Once every colour is used up, the characters not yet chosen make the pool again.
				if (remainingCharacters.Count == 0)
					remainingCharacters = new List<Character>(characters).FindAll(x => !returnedCharacters.Contains(x));

				Character selectedCharacter = RandomUtils.PickRandomWeighted(
				                                                             remainingCharacters.ToArray(),
				                                                             (candidate) => {
					// Weight starts at 1. A record unlocked under 6 days ago multiplies it by 7
					// minus the days, so 2 days gives 5, and exactly 6 days gives 1.5. Then a
					// rarity already in the included characters multiplies by
					// rarityDropMultiplier, or failing that a non-standard-shape character
					// multiplies by nonStandardDropMultiplier.
					float weight = 1f;

					CharacterRecord characterRecord = Player.Shared.GetRecord(candidate);
					if (characterRecord != null) {
						System.DateTime recordDate = Player.Shared.GetRecord(candidate).UnlockedDate;
						System.DateTime current = System.DateTime.Now;
						double dif = current.Subtract(recordDate).TotalDays;

						if (dif < 6)
							weight *= 7f - (float)dif;
						if (dif == 6)
							weight *= 1.5f;
					}

					// novelty by rarity
					if (teamRarities.Contains(candidate.Rarity))
						weight *= rarityDropMultiplier;
					else if (nonStandardShapeCharacters.Contains(candidate))
						weight *= nonStandardDropMultiplier;

					return weight;
				});

				returnedCharacters.Add(selectedCharacter);
				// The exact colour is always part of the removal, so the picked character leaves
				// the pool along with its look-alikes.
				RemoveSimilarColours(selectedCharacter.primaryColour);
				currentCount++;
			}
		} else {
			while (desiredCount > currentCount) {
				int selectedIndex = Random.Range(0, characters.Length);
				if (returnedCharacters.Contains(characters[selectedIndex])) {
					continue;
				}
				returnedCharacters.Add(characters[selectedIndex]);
				currentCount++;
			}
			Debug.Log("Unable to find unique group");
		}

		return returnedCharacters.ToArray();
	}


	/// <summary>
	/// Clamps only values above 255, then scales to 0–1 with alpha 1, so 235 becomes about 0.92.
	/// </summary>
	Color RGBColor(float r, float g, float b) {
		if (r > 255)
			r = 255;
		if (g > 255)
			g = 255;
		if (b > 255)
			b = 255;

		r = r / 255;
		g = g / 255;
		b = b / 255;
		return new Color(r, g, b);
	}


	/// <summary>
	/// The similarity links are one-way in places: green removes cyan, but cyan removes blue and
	/// not green. Grey removes only grey.
	/// </summary>
	public void RemoveSimilarColours(Color colour) {
		List<Color> toRemove = new List<Color>();
		toRemove.Add(colour);

		if (colour == Color.grey) {
		} else if (colour == pink) {
			toRemove.Add(Color.magenta);
		} else if (colour == Color.magenta) {
			toRemove.Add(pink);
			toRemove.Add(Color.red);
		} else if (colour == Color.red) {
			toRemove.Add(Color.magenta);
		} else if (colour == Color.blue) {
			toRemove.Add(Color.cyan);
		} else if (colour == Color.cyan) {
			toRemove.Add(Color.blue);
		} else if (colour == Color.green) {
			toRemove.Add(Color.cyan);
		} else if (colour == yellow) {
			toRemove.Add(orange);
		} else if (colour == orange) {
			toRemove.Add(yellow);
			toRemove.Add(brown);
		} else if (colour == brown) {
			toRemove.Add(orange);
		}

		RemoveFromLists(toRemove);
	}


	/// <summary>
	/// Walks backwards so removing an entry doesn't skip the next one. remainingCharacters must
	/// already exist, which only GetRandomCharactersForDrops ensures.
	/// </summary>
	public void RemoveFromLists(List<Color> coloursToRemove) {
		for (int index = remainingCharacters.Count-1; index >=0; index--) {
			if (coloursToRemove.Contains(remainingCharacters[index].primaryColour)) {
				remainingCharacters.Remove(remainingCharacters[index]);
			}
		}
	}

	/// <summary>
	/// Takes the first desiredCount characters in catalog order, or every character if the catalog
	/// is shorter.
	/// </summary>
	public Character[] GetDefaultTeamMembers(int desiredCount) {
		List<Character> teamMembers = new List<Character>();
		for (int index = 0; index < desiredCount && index < characters.Length; index++) {
			teamMembers.Add(characters[index]);
		}
		return teamMembers.ToArray();
	}


	/// <summary>
	/// Returns the first character whose scan string matches.
	/// </summary>
	public Character GetCharacterWithScanString(string scanString) {
		for (int index = 0; index < characters.Length; index++) {
			Character character = characters[index];
			if (character.MatchesScanString(scanString)) {
				return character;
			}
		}
		return null;
	}


	/// <summary>
	/// Exclusion compares references. If every item is excluded, the whole source becomes the
	/// candidate list. An empty source leaves no candidates, and indexing the empty list throws.
	/// </summary>
	public static Ty SelectRandomWithExclusions<Ty>(Ty[] source, Ty[] exclusions) where Ty: class {
		List<Ty> candidates = new List<Ty>();
		for (int index0 = 0; index0 < source.Length; index0++) {
			Ty candidate = source[index0];
			bool isExcluded = false;
			for (int index1 = 0; index1 < exclusions.Length; index1++) {
				if (ReferenceEquals(exclusions[index1], candidate)) {
					isExcluded = true;
					break;
				}
			}
			if (!isExcluded) {
				candidates.Add(candidate);
			}
		}
		if (candidates.Count == 0) {
			for (int index = 0; index < source.Length; index++) {
				Ty candidate = source[index];
				candidates.Add(candidate);
			}
		}
		return candidates[Random.Range(0, candidates.Count)];
	}


	public static Shopdex Main {
		get { return main; }
	}


	private static Shopdex main;


	/// <summary>
	/// Each call replaces the previous catalog; Main stays null until the first call.
	/// </summary>
	public static void Register(Shopdex main) {
		Shopdex.main = main;
	}
}
