/*
 * Test harness that buys jars through the Market in batches and prints, for each rarity, how many
 * characters are owned and how they spread by duplicate count. It does this once for the whole
 * roster and once for the characters from the last batch. Each Buy method adds to its jar counter,
 * replaces the last-batch list, and rebuilds all three texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DropTest : MonoBehaviour
{
	public Text resultText;
	public Text totalJarsText;
	public Text lastPurchaseResult;

	/// <summary>
	/// Distinct characters from the most recent Buy call only.
	/// </summary>
	private List<Character> lastPurchaseCharacters = new List<Character>();
	
	/// <summary>
	/// Running totals of requested buys for each jar kind, shown in totalJarsText.
	/// </summary>
	private int totalStapleJars;
	private int totalSpecialJars;
	private int totalLimitedJars;
	
	private void Start()
	{
		UpdateResultString();
	}

	private void Update()
	{
		
	}
	
	private void UpdateResultString()
	{
		// Report total results
		string finalString = string.Empty;
		foreach (Rarity rarity in Singleton<Market>.Shared.rarities)
		{
			finalString += rarity.DisplayName + " rarity: \n";

			int total = 0;
			// Maps a duplicate count to how many characters have it. Example: two characters with
			// 2 duplicates and one with 5 give {2:2, 5:1}, printed as "duplicated 2 times - 2" and
			// then "duplicated 5 times - 1".
			Dictionary<int, int> dupeMap = new Dictionary<int, int>();
			foreach (Character character in Shopdex.Main.GetCharactersWithRarity(rarity))
			{
				CharacterRecord record = Singleton<Player>.Shared.GetRecord(character);
				if (record.IsOwned)
				{
					total++;
				}

				// Characters with no duplicates are left out of the map but still count toward
				// owned above.
				int totalDupes = record.duplicates;
				if (totalDupes == 0)
				{
					continue;
				}

				if (dupeMap.ContainsKey(record.duplicates))
				{
					dupeMap[record.duplicates]++;
				}
				else
				{
					dupeMap[record.duplicates] = 1;
				}
			}

			finalString += total + " owned \n";

			List<KeyValuePair<int, int>> pairs =
				new List<KeyValuePair<int, int>>(dupeMap);
				
			// Sorted ascending by duplicate count so that lines print in a fixed order; Dictionary
			// enumeration order is not defined.
			pairs.Sort(delegate (KeyValuePair<int, int> x, KeyValuePair<int, int> y) {
				return x.Key.CompareTo(y.Key);
			});
				
			foreach (KeyValuePair<int, int> kvp in pairs)
			{
				finalString += " duplicated " + kvp.Key + " times - " + kvp.Value + " \n";
			}
			finalString += "\n";
		}

		// Report last purchases results
		string lastPurchasesString = string.Empty;
		foreach (Rarity rarity in Singleton<Market>.Shared.rarities)
		{
			lastPurchasesString += rarity.DisplayName + " rarity: \n";

			int total = 0;
			Dictionary<int, int> dupeMap = new Dictionary<int, int>();
			// Same report limited to last-batch characters of this rarity. Owned and duplicate
			// values come from the player's full record, not from this batch alone.
			foreach (Character character in lastPurchaseCharacters)
			{
				if (character == null || character.Rarity != rarity)
				{
					continue;
				}

				CharacterRecord record = Singleton<Player>.Shared.GetRecord(character);
				if (record.IsOwned)
				{
					total++;
				}

				int totalDupes = record.duplicates;
				if (totalDupes == 0)
				{
					continue;
				}

				if (dupeMap.ContainsKey(record.duplicates))
				{
					dupeMap[record.duplicates]++;
				}
				else
				{
					dupeMap[record.duplicates] = 1;
				}
			}

			lastPurchasesString += total + " owned \n";

			List<KeyValuePair<int, int>> pairs =
				new List<KeyValuePair<int, int>>(dupeMap);
				
			pairs.Sort(delegate (KeyValuePair<int, int> x, KeyValuePair<int, int> y) {
				return x.Key.CompareTo(y.Key);
			});
				
			foreach (KeyValuePair<int, int> kvp in pairs)
			{
				lastPurchasesString += " duplicated " + kvp.Key + " times - " + kvp.Value + " \n";
			}
			lastPurchasesString += "\n";
		}

		resultText.text = finalString;
		lastPurchaseResult.text = lastPurchasesString;
		totalJarsText.text = string.Format(
			"Total staple: {0} \n Total special: {1} \n Total limited: {2}",
			totalStapleJars,
			totalSpecialJars,
			totalLimitedJars);
	}

	public void BuyStaple(int totalBuys)
	{
		// The counter grows by the requested count before any purchase is attempted.
		totalStapleJars += totalBuys;
		
		// A new list each call, with the Contains check, keeps one entry per character for this
		// batch.
		lastPurchaseCharacters = new List<Character>();
		for (int i = 0; i < totalBuys; i++)
		{
			// Uses the first jar option; BuySpecial and BuyLimited use the second and third.
			Market.JarBuyResult result = Singleton<Market>.Shared.AttemptBuy_Updated(Singleton<Market>.Shared.JarBuyOptions[0]);
			if (!lastPurchaseCharacters.Contains(result.Character))
			{
				lastPurchaseCharacters.Add(result.Character);
			}
		}
		
		UpdateResultString();
	}

	public void BuySpecial(int totalBuys)
	{
		totalSpecialJars += totalBuys;
		
		lastPurchaseCharacters = new List<Character>();
		for (int i = 0; i < totalBuys; i++)
		{
			Market.JarBuyResult result = Singleton<Market>.Shared.AttemptBuy_Updated(Singleton<Market>.Shared.JarBuyOptions[1]);
			if (!lastPurchaseCharacters.Contains(result.Character))
			{
				lastPurchaseCharacters.Add(result.Character);
			}
		}
		
		UpdateResultString();
	}

	public void BuyLimited(int totalBuys)
	{
		totalLimitedJars += totalBuys;
		
		lastPurchaseCharacters = new List<Character>();
		for (int i = 0; i < totalBuys; i++)
		{
			Market.JarBuyResult result = Singleton<Market>.Shared.AttemptBuy_Updated(Singleton<Market>.Shared.JarBuyOptions[2]);
			if (!lastPurchaseCharacters.Contains(result.Character))
			{
				lastPurchaseCharacters.Add(result.Character);
			}
		}
		
		UpdateResultString();
	}
}
