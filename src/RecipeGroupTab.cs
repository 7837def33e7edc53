/*
 * Styles a tab from its serialized recipe group when Start runs. The background and border
 * colours, the tab's base border, the iconic character's portrait and the localised name all come
 * from the group. Tab is cached in Awake so Start can set its border. With no group assigned, the
 * tab keeps its prefab look.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Tab))]
public class RecipeGroupTab : MonoBehaviour
{
    private Tab tab;

#pragma warning disable 649
    [SerializeField] private RecipeGroup recipeGroup;
    [SerializeField] private Image background;
    [SerializeField] private Image border;
    [SerializeField] private Image image;
    [SerializeField] private TMPro.TextMeshProUGUI nameText;
#pragma warning restore 649

    public RecipeGroup RecipeGroup
    {
        get { return recipeGroup; }
    }

    protected void Awake()
    {
        this.tab = GetComponent<Tab>();
    }

    protected void Start()
    {
        if (this.recipeGroup != null)
        {
            this.background.color = recipeGroup.IconicColor;
            this.border.color = recipeGroup.IconicBorderColor;
            this.image.sprite = recipeGroup.IconicCharacter.LoadRegularPortrait();
            this.nameText.text = I2.Loc.ScriptLocalization.Get(recipeGroup.DisplayName);

            this.tab.BaseBorderColor = recipeGroup.IconicBorderColor;
        }
    }
}
