/*
 * Forwards this button's own clicks and 3D touches to its RecipePartView, returning true to claim
 * them. Events from any other source return false and are left for other handlers.
 */
using UnityEngine;

public class RecipePartViewButton : Touch3DButton,
  BasicButton.IClickHandler,
  Touch3DButton.ITouch3DHandler
{
#pragma warning disable 649
    [SerializeField] private RecipePartView recipePartView;
#pragma warning restore 649

    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (source == this)
        {
            this.recipePartView.OnClicked();
            return true;
        }
        else
        {
            return false;
        }
    }

    bool Touch3DButton.ITouch3DHandler.OnTouch3D(Touch3DButton source)
    {
        if (source == this)
        {
            this.recipePartView.OnTouch3D();
            return true;
        }
        else
        {
            return false;
        }
    }
}
