/*
 * Shows either one recipe's characters or, when Init gets null, the whole character list split
 * into owned and all. With a recipe, each character gets a part view under the result or part
 * container, and the counter shows owned over total. Without one, two views are made per character
 * and sorted by RecipePartViewComparer, with the owned copy hidden until owned. Both modes
 * subscribe to each record's BecameOwned so OnBecameOwned can refresh, and OnDestroy unsubscribes
 * over the character set chosen by whether recipe is null.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class RecipeView : MonoBehaviour {
	[SerializeField] RectTransform noResultHeader;
	[SerializeField] RectTransform resultHeader;

	[SerializeField] TextMeshProUGUI[] nameText;
	[SerializeField] TextMeshProUGUI counterText;
	[SerializeField] RecipePartView recipePartViewPrefab;
	[SerializeField] RectTransform partContainer;
	[SerializeField] RectTransform resultContainer;

	[SerializeField] RectTransform unfilteredOwnedHeader;
	[SerializeField] RectTransform unfilteredOwnedContainer;

	[SerializeField] RectTransform unfilteredAllHeader;
	[SerializeField] RectTransform unfilteredAllContainer;

    Recipe recipe;

	public Recipe Recipe {
		get { return recipe; }
	}
		
	/// <summary>
	/// Filled only in the null-recipe mode; it holds the owned-list views whose visibility
	/// OnBecameOwned toggles.
	/// </summary>
	List<RecipePartView> unfilteredOwnedRecipeParts;

	protected void Awake() {
		unfilteredOwnedRecipeParts = new List<RecipePartView>();
	}

    public void Init(Recipe recipe) {
		this.recipe = recipe;

		if(recipe != null) {
			for(int i = 0; i < nameText.Length; i++) {
				nameText[i].text= I2.Loc.ScriptLocalization.Get(recipe.DisplayName);
			}
			int numFound = 0;
			int numShopkins = 0;
			bool hasResult = false;
			foreach(Character c in recipe.GetCharacters()) {
				numShopkins++;
				CharacterRecord record = Singleton<Player>.Shared.GetRecord(c);
				if(record.IsOwned) {
					numFound++;
				}
				// Each record's BecameOwned is subscribed so the counter or owned list refreshes
				// when a piece is won; Init adds a handler per call and OnDestroy removes it.
				record.BecameOwned += this.OnBecameOwned;
				RecipePartView recipePart = Instantiate<RecipePartView>(recipePartViewPrefab);
				recipePart.Init(c);
				if(c == recipe.Result) {
					// Change parent is preferable to setting the transform directly to avoid stretching
					recipePart.ChangeParent(resultContainer, false);
					hasResult = true;
				}
				else {
					recipePart.ChangeParent(partContainer, false);
				}
			}
			// For a recipe of four characters with two owned, the counter reads 2/4.
			counterText.text = numFound + "/" + numShopkins;
			// The result header shows only when the recipe's Result was among its characters.
			resultHeader.gameObject.SetActive(hasResult == true);
			noResultHeader.gameObject.SetActive(!hasResult);
		}
		else {
            // The header's current text serves as the localization key and is replaced by its
            // translation.
            unfilteredAllHeader.GetComponentInChildren<TextMeshProUGUI>().text = I2.Loc.ScriptLocalization.Get(unfilteredAllHeader.GetComponentInChildren<TextMeshProUGUI>().text);
            unfilteredOwnedHeader.GetComponentInChildren<TextMeshProUGUI>().text =  I2.Loc.ScriptLocalization.Get(unfilteredOwnedHeader.GetComponentInChildren<TextMeshProUGUI>().text);
			List<RecipePartView> allRecipeParts = new List<RecipePartView>();
			foreach(Character c in Shopdex.Main.Characters) {
				CharacterRecord record = Singleton<Player>.Shared.GetRecord(c);
				record.BecameOwned += this.OnBecameOwned;
				RecipePartView recipePart = Instantiate<RecipePartView>(recipePartViewPrefab);
				recipePart.Init(c);
				// Every character gets an owned-list view, hidden unless owned, so OnBecameOwned
				// only has to toggle visibility instead of creating views.
				recipePart.gameObject.SetActive(record.IsOwned);
				unfilteredOwnedRecipeParts.Add(recipePart);
				recipePart = Instantiate<RecipePartView>(recipePartViewPrefab);
				recipePart.Init(c);
				allRecipeParts.Add(recipePart);
			}
			resultHeader.gameObject.SetActive(false);
			noResultHeader.gameObject.SetActive(false);

			unfilteredOwnedRecipeParts.Sort(RecipePartViewComparer.Shared);
			for(int i = 0; i < unfilteredOwnedRecipeParts.Count; i++) {
				RecipePartView part = unfilteredOwnedRecipeParts[i];
				// Change parent is preferable to setting the transform directly to avoid stretching
				part.ChangeParent(unfilteredOwnedContainer, false);
			}
			allRecipeParts.Sort(RecipePartViewComparer.Shared);
			for(int i = 0; i < allRecipeParts.Count; i++) {
				RecipePartView part = allRecipeParts[i];
				part.ChangeParent(unfilteredAllContainer, false);
			}
		}
		// The unfiltered headers show only in the null-recipe mode.
		unfilteredOwnedHeader.gameObject.SetActive(recipe == null);
		unfilteredAllHeader.gameObject.SetActive(recipe == null);
    }

	protected void OnDestroy() {
		// Iterates the same character set Init used for the current recipe value, removing the
		// handlers it added.
		foreach(Character c in recipe != null ? recipe.GetCharacters() : Shopdex.Main.Characters) {
			Singleton<Player>.Shared.GetRecord(c).BecameOwned -= this.OnBecameOwned;
		}
	}

    void OnBecameOwned() {
		// Recomputes the counter from scratch instead of incrementing it, so the count is correct
		// whichever record fired.
		if(recipe != null) {
			int numFound = 0;
			int numShopkins = 0;
			foreach(Character c in recipe.GetCharacters()) {
				numShopkins++;
				CharacterRecord record = Singleton<Player>.Shared.GetRecord(c);
				if(record.IsOwned) {
					numFound++;
				}
			}
			counterText.text = numFound + "/" + numShopkins;
		}
		else {
			for(int i = 0; i < unfilteredOwnedRecipeParts.Count; i++) {
				RecipePartView part = unfilteredOwnedRecipeParts[i];
				part.gameObject.SetActive(part.Record.IsOwned);
			}
		}
	}

	public class RecipePartViewComparer : IComparer<RecipePartView> {
		public static readonly RecipePartViewComparer Shared = new RecipePartViewComparer();
		/// <summary>
		/// Orders by rarity SortOrder ascending. Within SortOrder 6, ties break by
		/// CharacterNumberMajor, then CharacterNumberMinor, then name; other rarities break ties by
		/// name first, then the two numbers. For example, two SortOrder 6 characters with major
		/// numbers 2 and 1 sort the 1 first, whatever their names.
		/// </summary>
		public int Compare(RecipePartView a, RecipePartView b) {
			int rarityCompare = a.Character.Rarity.SortOrder.CompareTo(b.Character.Rarity.SortOrder);
			if(rarityCompare != 0) {
				return rarityCompare;
			}
			if(a.Character.Rarity.SortOrder == 6) {
			int charNumMajor = a.Character.CharacterNumberMajor.CompareTo(
					b.Character.CharacterNumberMajor);
				if(charNumMajor != 0) {
					return charNumMajor;
				}
			int charNumMinor = a.Character.CharacterNumberMinor.CompareTo(
					b.Character.CharacterNumberMinor);
				if(charNumMinor != 0) {
					return charNumMinor;
				}
				return a.Character.name.CompareTo(
					b.Character.name);
			}
			int nameCompare2 = a.Character.name.CompareTo(
					b.Character.name);
			if(nameCompare2 != 0) {
				return nameCompare2;
			}
			int charNumMajor2 = a.Character.CharacterNumberMajor.CompareTo(
					b.Character.CharacterNumberMajor);
			if(charNumMajor2 != 0) {
				return charNumMajor2;
			}
			return a.Character.CharacterNumberMinor.CompareTo(
					b.Character.CharacterNumberMinor);
		}
	}
}
