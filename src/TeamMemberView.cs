/*
 * Displays a character's doll inside a UI pivot, placing and scaling the pivot from per-doll
 * offsets. Which offsets apply depends on the offset mode, on whether this is an unlock view, and
 * on whether the screen is wide. Awake captures the pivot's original position and scale. Every
 * placement starts from those saved values, so repeated character changes do not pile up offsets.
 */
using UnityEngine;
using UnityEngine.UI;


public class TeamMemberView : MonoBehaviour
{
    public enum Offsets
    {
        None,
        Standing,
        Centered
    }

    Vector3 defaultDollPivotScale;

    Vector3 dollPivotPosition;

    [SerializeField]
    Transform dollPivot;

    [SerializeField]
    Doll doll;
    
    [SerializeField]
    Offsets offset;
    
    /// <summary>
    /// Picks the Unlock offsets instead of the View ones, and on tall screens the Tall unlock
    /// variants.
    /// </summary>
    public bool isUnlockView = false;


    public Transform DollPivot
    {
        get { return dollPivot; }
    }


    public Doll Doll
    {
        get { return doll; }
    }


    protected void Awake()
    {
        dollPivotPosition = dollPivot.localPosition;
        defaultDollPivotScale = dollPivot.GetComponent<RectTransform>().localScale;
    }


    public void ChangeCharacter(Character character)
    {
        if (doll)
        {
            Destroy(doll.gameObject);
            doll = null;
        }
        // The scale is reset before the offset math, which multiplies by the pivot's current
        // scale. Example: default scale (2,2) with offset (10,-5) moves the pivot by (20,-10).
        RectTransform rT = dollPivot.GetComponent<RectTransform>();
        rT.localScale = defaultDollPivotScale;
        
        if (character)
        {
            doll = Instantiate(character.LoadDoll());
            Hierarchy.ChangeParent(doll, dollPivot, false);
            doll.MakeUI();
            
            if (offset != Offsets.None)
            {
                if (offset == Offsets.Centered)
                {
                    Vector2 offWide = doll.PortraitOffset + (isUnlockView ? doll.UnlockPositionOffset : doll.ViewPositionOffset);
            
                    Vector2 offTall = doll.PortraitOffset + (isUnlockView ? doll.UnlockPositionOffsetTall : doll.ViewPositionOffset);
            
                    Vector2 off = ScreenUtils.IsWide ? offWide : offTall;

                    off.x *= dollPivot.localScale.x;
                    off.y *= dollPivot.localScale.y;

                    dollPivot.localPosition = dollPivotPosition + (Vector3)off;
                }
                else if (offset == Offsets.Standing)
                {
                    Vector2 offWide = doll.PortraitOffset + (isUnlockView ? doll.UnlockPositionOffset : doll.ViewPositionOffset);
            
                    Vector2 offTall = doll.PortraitOffset + (isUnlockView ? doll.UnlockPositionOffsetTall : doll.ViewPositionOffset);
                    
                    Vector2 off = ScreenUtils.IsWide ? offWide : offTall;

                    // Standing also raises the pivot by half the sprite height before scaling, so
                    // a height of 200 adds 100.
                    off.y += doll.SpriteBounds.height * 0.5f;
                    off.x *= dollPivot.localScale.x;
                    off.y *= dollPivot.localScale.y;
                
                    dollPivot.localPosition = dollPivotPosition + (Vector3)off;
                }
            }
            
            // The final scale is the default scale times the doll's factor for the current screen
            // shape. With no character, the scale stays at the default.
            Vector3 dollScale = defaultDollPivotScale;
            
            if (ScreenUtils.IsWide)
            {
                dollScale *= (isUnlockView ? doll.UnlockScaleOffset : doll.ViewScaleOffset);
            }
            else
            {
                dollScale *= (isUnlockView ? doll.UnlockScaleOffsetTall : doll.ViewScaleOffset);
            }
            dollPivot.GetComponent<RectTransform>().localScale = dollScale;
        }
    }

    public void ChangeMaterial(Material material)
    {
        doll.ChangeAllMaterials(material);
    }
}
