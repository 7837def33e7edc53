/*
 * Fills a container with one RecipeView per recipe of a group, in array order. Each view is
 * initialised before being reparented without keeping its world position. A null group yields a
 * single view initialised with null. Nothing is cleared first, so each Init call adds another set
 * of views.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipeGroupView : MonoBehaviour
{
#pragma warning disable 649
    [SerializeField] private RectTransform container;
    [SerializeField] private RecipeView recipeViewPrefab;
    [SerializeField] private ScrollRect scrollRect;
#pragma warning restore 649

    private RecipeGroup recipeGroup;

    public RecipeGroup RecipeGroup
    {
        get { return recipeGroup; }
    }

    public void Init(RecipeGroup recipeGroup)
    {
        this.recipeGroup = recipeGroup;
        if (recipeGroup != null)
        {
            for (int i = 0; i < recipeGroup.Recipes.Length; i++)
            {
                Recipe recipe = recipeGroup.Recipes[i];

                RecipeView view = Instantiate(this.recipeViewPrefab);
                view.Init(recipe);
                Hierarchy.ChangeParent(view, this.container, false);
            }
        }
        else
        {
            RecipeView view = Instantiate(this.recipeViewPrefab);
            view.Init(null);
            Hierarchy.ChangeParent(view, this.container, false);
        }
    }
}
