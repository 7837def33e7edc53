/*
 * Drives one character's sprites and Animator. It sets sorting order, sorting layer, material and
 * tint across all its SpriteRenderers. It also forwards drop, chain and assist events to Animator
 * parameters whose hashes are computed once at startup. Sorting order is a base value plus the sum
 * of a list of SortModifier amounts, so callers add and remove modifiers by instance and reset the
 * base separately. MakeUI turns the sprite hierarchy into UI Images whose sibling order matches
 * the sprite draw order. After that the sprite color and material calls loop over nothing and the
 * UI variants take over.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class Doll : MonoBehaviour
{
    private Transform transform;
    private Animator animator;
    [SerializeField]
    private SpriteRenderer[] spriteRenderers;
    [SerializeField]
    private Rect spriteBounds;
    [SerializeField]
    private Vector2 viewPositionOffset;
    [SerializeField]
    private Vector2 unlockPositionOffset;
    [SerializeField]
    private Vector2 unlockPositionOffsetTall;
    [SerializeField]
    private float viewScaleOffset = 1;
    [SerializeField]
    private float unlockScaleOffset = 1;
    [SerializeField]
    private float unlockScaleOffsetTall = 1;
    [SerializeField]
    private float bowlScaleOffset = 1;
    [SerializeField]
    private float portraitScaleOffset = 1;
    /// <summary>
    /// Filled by MakeUI with one Image per former sprite renderer, in the same order as
    /// spriteRenderers was.
    /// </summary>
    private Image[] images;
    /// <summary>
    /// Each entry's Amount is added on top of the base order passed to ChangeAllSortOrders.
    /// </summary>
    private List<SortModifier> sortModifiers = new List<SortModifier>();
    private bool isReadyToAssist;
    private bool isAssisting;
    /// <summary>
    /// Set when the object is disabled while time is paused, so OnEnable knows to restore the
    /// assist animation.
    /// </summary>
    private bool wasPaused;

    public static int SelectedForTeamId { get; private set; }
    public static int DropJiggleId { get; private set; }
    public static int IsDropId { get; private set; }
    public static int IsFallingId { get; private set; }
    public static int ChainStateId { get; private set; }
    public static int IsHeadOfChainId { get; private set; }
    public static int ReadyToAssistId { get; private set; }
    public static int IsReadyToAssistId { get; private set; }
    public static int IsAssistingId { get; private set; }
    public static int AssistActivatedScreenExitId { get; private set; }
    public static int AssistActivatedScreenEnterId { get; private set; }

    /// <summary>
    /// Runs once at startup, so the rest of the code passes cached int hashes to the Animator
    /// instead of strings.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        SelectedForTeamId = Animator.StringToHash( "SelectedForTeam" );
        DropJiggleId = Animator.StringToHash( "InGameJiggle" );
        IsDropId = Animator.StringToHash( "IsDrop" );
        IsFallingId = Animator.StringToHash( "IsFalling" );
        ChainStateId = Animator.StringToHash( "ChainState" );
        IsReadyToAssistId = Animator.StringToHash( "IsReadyToAssist" );
        ReadyToAssistId = Animator.StringToHash( "ReadyToAssist" );
        IsAssistingId = Animator.StringToHash( "IsAssisting" );
        AssistActivatedScreenExitId = Animator.StringToHash( "AssistActivatedScreenExit" );
        AssistActivatedScreenEnterId = Animator.StringToHash( "AssistActivatedScreenEnter" );
        IsHeadOfChainId = Animator.StringToHash( "IsHeadOfChain" );
    }

    /// <summary>
    /// Has no Equals override, so List.Remove in RemoveSortModifier matches by reference. A
    /// modifier from DropIndex must be removed with the same instance that was appended, because
    /// each call creates a new one.
    /// </summary>
    public class SortModifier
    {
        public static readonly SortModifier Chain = new SortModifier( "Chain", 100 );
        public static readonly SortModifier ChainHead = new SortModifier( "ChainHead", 100 );
        public static readonly SortModifier ChainPop = new SortModifier( "ChainPop", 100 );
        public static readonly SortModifier Assist = new SortModifier( "Assist", 5000 );
        public static SortModifier DropIndex( int index )
        {
            // For example, DropIndex(3) adds 150 to the sorting order.
            return new SortModifier( "Drop" + index, 50 * index );
        }
        public static SortModifier DropInstanceIndex( int index )
        {
            return new SortModifier( "DropInstance" + index, 5 * index );
        }
        public readonly string Name;
        public readonly int Amount;
        public SortModifier( string name, int amount )
        {
            Name = name;
            Amount = amount;
        }
    }

    public enum ChainStates
    {
        /// <summary>
        /// Sent to the Animator as its integer value; the negative values mark the no-chain and pop
        /// states.
        /// </summary>
        NoChain = -1, Insuffient = 0, Minimum = 1, Substantial = 2, PopWaiting = -2, PopStarted = -3
    }

    public Transform Transform { get { return transform; } }
    public Animator Animator { get { return animator; } }
    public SpriteRenderer[] SpriteRenderers { get { return spriteRenderers; } }
    public Rect SpriteBounds { get { return spriteBounds; } }
    /// <summary>
    /// Equals minus the centre of spriteBounds. For example, min (-1, 0) and size (2, 4) give -(1,
    /// 2) - (-1, 0) = (0, -2), which moves the bounds' centre to the origin.
    /// </summary>
    public Vector2 PortraitOffset { get { return -spriteBounds.size * 0.5f - spriteBounds.min; } }

    public float ViewScaleOffset { get { return viewScaleOffset; } }
    public Vector2 ViewPositionOffset { get { return viewPositionOffset; } }
    public float UnlockScaleOffset { get { return unlockScaleOffset; } }
    public Vector2 UnlockPositionOffset { get { return unlockPositionOffset; } }
    public float UnlockScaleOffsetTall { get { return unlockScaleOffsetTall; } }
    public Vector2 UnlockPositionOffsetTall { get { return unlockPositionOffsetTall; } }
    public float BowlScaleOffset { get { return bowlScaleOffset; } }
    public float PortraitScaleOffset { get { return portraitScaleOffset; } }

    protected void Awake()
    {
        transform = GetComponent<Transform>();
        animator = GetComponent<Animator>();
        // An empty array makes ChangeUIColor and ChangeUIMaterial do nothing until MakeUI runs.
        images = new Image[0];
    }

    void Start()
    {
        wasPaused = false;
    }

    /// <summary>
    /// A disable during normal play resets both assist flags. A disable while timeScale is 0 keeps
    /// the flags, so OnEnable can replay the matching animation.
    /// </summary>
    protected void OnDisable()
    {
        
        if ( Time.timeScale != 0 )
        {
            isReadyToAssist = false;
            isAssisting = false;
        }
        else
        {
            wasPaused = true;
        }
    }

    protected void OnEnable()
    {
        if ( wasPaused )
        {
            wasPaused = false;
            animator.SetBool( IsAssistingId, isAssisting );
            if ( isAssisting )
            {
                // Jumps to normalized time 1, the end of the exit animation, so re-enabling shows
                // the settled pose instead of replaying the exit.
                animator.Play( AssistActivatedScreenExitId, 0, 1.0f );
            }
            else
            {
                animator.Play( ReadyToAssistId, 0, 0.0f );
            }
        }
    }

    /// <summary>
    /// Applies the base order plus all active modifiers. For example, base 10 with Chain (100) and
    /// DropIndex(2) (100) gives 210 on every renderer.
    /// </summary>
    public void ChangeAllSortOrders( int sortOrder )
    {
        for ( int m = 0; m < sortModifiers.Count; m++ )
        {
            sortOrder += sortModifiers[m].Amount;
        }

        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            spriteRenderers[i].sortingOrder = sortOrder;
        }
    }

    /// <summary>
    /// Adds the amount to each renderer's current order, which gives the same result
    /// ChangeAllSortOrders would compute with the new list.
    /// </summary>
    public void AppendSortModifier( SortModifier modifier )
    {
        sortModifiers.Add( modifier );

        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            var sr = spriteRenderers[i];
            sr.sortingOrder += modifier.Amount;
        }
    }

    public void RemoveSortModifier( SortModifier modifier )
    {
        // The amount is subtracted from each renderer whether or not the list contained the
        // modifier.
        sortModifiers.Remove( modifier );

        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            var sr = spriteRenderers[i];
            sr.sortingOrder -= modifier.Amount;
        }
    }

    public void ChangeAllSortLayers( int sortingLayerId )
    {
        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            var sr = spriteRenderers[i];
            sr.sortingLayerID = sortingLayerId;
        }
    }

    /// <summary>
    /// Needs at least one renderer; after MakeUI the array is empty.
    /// </summary>
    public SpriteRenderer GetBodySpriteRenderer()
    {
        return spriteRenderers[0];
    }

    public void ChangeBodyMaterial( Material sharedMaterial )
    {
        SpriteRenderer renderer = GetBodySpriteRenderer();
        if ( renderer != null )
        {
            renderer.sharedMaterial = sharedMaterial;
        }
    }

    public void ChangeAllMaterials( Material sharedMaterial )
    {
        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            var sr = spriteRenderers[i];
            sr.sharedMaterial = sharedMaterial;
        }
    }

    public void ChangeColor( Color color )
    {
        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            var sr = spriteRenderers[i];
            // A missing renderer is logged and skipped, so the rest still get the color.
            if ( sr == null )
                Debug.LogError( name + " has a null sprite renderer!" );
            else
                sr.color = color;
        }
    }

    public void PlaySelectedForTeam()
    {
        animator.Play( SelectedForTeamId, 0, 0 );
    }

    public void MakeSingleSprite( Sprite sprite )
    {
        // Expects the first child to hold a first child with a SpriteRenderer. That object's own
        // children are destroyed and it shows the single sprite.
        var dollAnim = transform.GetChild( 0 );
        var animParent = dollAnim.GetChild( 0 );
        var sr = animParent.GetComponent<SpriteRenderer>();
        // Runs backwards because DestroyImmediate removes each child at once, which would shift
        // later indices in a forward loop.
        for ( int i = animParent.childCount - 1; i >= 0; --i )
        {
            DestroyImmediate( animParent.GetChild( i ).gameObject );
        }
        sr.sprite = sprite;
        spriteRenderers = new SpriteRenderer[] { sr };
        // Shifts the animated child so the centre of spriteBounds lands on this object's origin.
        dollAnim.transform.localPosition += (Vector3)PortraitOffset;
    }

    public void MakeDrop()
    {
        if ( animator != null )
        {
            animator.SetBool( IsDropId, true );
            animator.SetTrigger( IsFallingId );
        }
    }

    public void ChangeChainState( ChainStates chainState )
    {
        if ( animator != null )
        {
            animator.SetInteger( ChainStateId, (int)chainState );
        }
    }

    public void IsChainHead( bool value )
    {
        if ( animator != null )
        {
            animator.SetBool( IsHeadOfChainId, value );
        }
    }

    public void ChangeIsReadyToAssist( bool isReadyToAssist, bool isImmediate = false )
    {
        // Repeated calls with the same value do nothing, so an animation is not restarted.
        if ( this.isReadyToAssist == isReadyToAssist )
        {
            return;
        }

        this.isReadyToAssist = isReadyToAssist;

        animator.SetBool( IsReadyToAssistId, isReadyToAssist );
        // Without isImmediate only the parameter changes, and the controller's own transitions
        // move the state. With it, the state starts from time 0 at once.
        if ( isImmediate )
        {
            if ( isReadyToAssist )
                animator.Play( ReadyToAssistId, 0, 0 );
            else
                animator.Play( DollIdle.BaseIdleId, 0, 0 );
        }
    }

    /// <summary>
    /// Like ChangeIsReadyToAssist, but it always jumps: entering assist starts the screen-exit
    /// state, and leaving it returns to the ready state.
    /// </summary>
    public void ChangeIsAssisting( bool isAssisting )
    {
        if ( this.isAssisting == isAssisting )
        {
            return;
        }

        this.isAssisting = isAssisting;

        animator.SetBool( IsAssistingId, isAssisting );

        if ( isAssisting )
        {
            animator.Play( AssistActivatedScreenExitId, 0, 0 );
        }
        else
        {
            animator.Play( ReadyToAssistId, 0, 0 );
        }
    }
    public void PlayAssistSplash( string animationName = null )
    {
        if ( string.IsNullOrEmpty( animationName ) )
        {
            animator.Play( AssistActivatedScreenEnterId, 0, 0 );
        }
        else
        {
            animator.Play( animationName, 0, 0 );
        }
        // Steps the animator by a tiny amount so the new state is already current when
        // IsPlayingAssistSplash queries it in the same frame.
        animator.Update( Mathf.Epsilon );
    }
    public bool IsPlayingAssistSplash
    {
        get
        {
            var state = animator.GetCurrentAnimatorStateInfo( 0 );
            // Only the default splash state counts, so a splash started with a custom
            // animationName reads as false. The check becomes false once the first play-through
            // reaches its end.
            return state.shortNameHash == AssistActivatedScreenEnterId && state.normalizedTime < 1 - Mathf.Epsilon;
        }
    }

    /// <summary>
    /// UI Images draw in hierarchy order (children after parents, later siblings over earlier ones)
    /// rather than by sorting order. This converts each renderer and then rearranges siblings to
    /// reproduce the sprite draw order.
    /// </summary>
    public void MakeUI()
    {
        images = new Image[spriteRenderers.Length];
        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            var sr = spriteRenderers[i];
            bool needNestedObject = false;

            for ( int j = 0; j < spriteRenderers.Length; ++j )
            {
                // True when sr draws above renderer j and the two are related in the hierarchy as
                // Hierarchy.IsDecendent tests. In that case sr's own object cannot carry its
                // Image, and a separate object holds it.
                if ( CompareOrder( sr, spriteRenderers[j] ) > 0 && Hierarchy.IsDecendent( spriteRenderers[j], sr ) )
                {
                    needNestedObject = true;
                }
            }

            Image image = null;
            SpriteRenderer dummySr = null;
            if ( needNestedObject )
            {
                var nestedObject = new GameObject() { name = sr.name };
                Hierarchy.ChangeParent( nestedObject.transform, sr, false );
                dummySr = nestedObject.AddComponent<SpriteRenderer>();
                dummySr.sprite = sr.sprite;
                image = nestedObject.AddComponent<Image>();
            }
            else
            {
                image = sr.gameObject.AddComponent<Image>();
            }
            images[i] = image;
            image.sprite = sr.sprite;

            image.raycastTarget = false;
            
            // Only exists in the nested case and is destroyed at the end of the frame; the Image
            // keeps its sprite.
            Destroy( dummySr );
        }

        int count = 0;
        for ( int i = 0; i < images.Length; ++i )
        {
            for ( int j = 0; j < images.Length; ++j )
            {
                // A positive result means renderer i draws above renderer j, so image i must come
                // later in hierarchy order.
                if ( CompareOrder( spriteRenderers[i], spriteRenderers[j] ) > 0 )
                {
                    var a = images[i].transform;
                    var b = images[j].transform;
                    var commonParent = Hierarchy.GetCommonParent( a, b );
                    if ( commonParent == null )
                        Debug.LogError( "Images " + images[i] + " and " + images[j] + " do not have a common ancestor!" );
                    else if ( commonParent == a )
                        Debug.LogError( "Parent-child relationship cannot be reordered between " + commonParent + " => " + b );
                    else if ( commonParent == b )
                        continue;
                    else
                    {
                        var aInComParent = Hierarchy.Iterate( commonParent, a );
                        var bInComParent = Hierarchy.Iterate( commonParent, b );
                        if ( aInComParent.GetSiblingIndex() < bInComParent.GetSiblingIndex() )
                        {
                            // Moves a's branch to b's index, which places it just after b. For
                            // example, a at 0 and b at 2 end with b at 1 and a at 2.
                            aInComParent.SetSiblingIndex( bInComParent.GetSiblingIndex() );
                            if ( count++ > 100 )
                            {
                                // After 101 moves, the next one ends sorting: setting both indices
                                // past the end stops both loops.
                                i = 1000; j = 1000;
                                Debug.LogError( "Unable to sort " + name );
                                break; // abandon entirely
                            }
                            // The loop increment turns this into 0, so the whole scan restarts,
                            // because a move can break pairs already checked.
                            i = -1;
                            break;
                        }
                    }
                }
            }
        }

        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            var sr = spriteRenderers[i];
            Destroy( sr );
        }

        spriteRenderers = new SpriteRenderer[0];
        // Rebind makes the Animator resolve its animated properties again after the components and
        // hierarchy changed.
        animator.Rebind();
    }

    /// <summary>
    /// Returns a positive value when ren0 draws above ren1. It compares sorting layer value, then
    /// sorting order, then z, where the smaller z counts as in front: z0 = 1 and z1 = 2 return 1.
    /// </summary>
    int CompareOrder( SpriteRenderer ren0, SpriteRenderer ren1 )
    {
        var sortingLayer0 = SortingLayer.GetLayerValueFromID( ren0.sortingLayerID );
        var sortingLayer1 = SortingLayer.GetLayerValueFromID( ren1.sortingLayerID );

        if ( sortingLayer0 != sortingLayer1 )
        {
            return sortingLayer0 - sortingLayer1;
        }

        var order0 = ren0.sortingOrder;
        var order1 = ren1.sortingOrder;

        if ( order0 != order1 )
        {
            return order0 - order1;
        }

        var z0 = ren0.transform.position.z;
        var z1 = ren1.transform.position.z;

        if ( z0 != z1 )
        {
            return ( z0 > z1 ) ? -1 : 1;
        }

        return 0;
    }

    public void ChangeUIColor( Color color )
    {
        for ( int i = 0; i < images.Length; ++i )
        {
            var image = images[i];
            image.color = color;
        }
    }

    public void ChangeUIMaterial( Material material )
    {
        for ( int i = 0; i < images.Length; ++i )
        {
            var image = images[i];
            image.material = material;
        }
    }

    public void UnloadTextures()
    {
        for ( int i = 0; i < spriteRenderers.Length; ++i )
        {
            // Unloads each sprite's texture; sprites sharing a texture unload it more than once.
            Resources.UnloadAsset( spriteRenderers[i].sprite.texture );
        }
    }

    protected void OnDrawGizmos()
    {
        // Looked up here instead of using the cached field, because Awake may not have run when
        // the editor draws gizmos.
        var tform = GetComponent<Transform>();
        if ( tform == null )
            return;
        var prevMatrix = Gizmos.matrix;
        var prevColour = Gizmos.color;
        try
        {
            Gizmos.matrix = tform.localToWorldMatrix;
            Gizmos.color = Color.green;
            // Drawn in the object's local space with a depth of 1 so the flat rectangle shows as a
            // box.
            Gizmos.DrawWireCube( spriteBounds.center, (Vector3)spriteBounds.size + new Vector3( 0, 0, 1 ) );
        }
        finally
        {
            // Restored in finally so other gizmo drawing keeps its matrix and color even if
            // drawing throws.
            Gizmos.matrix = prevMatrix;
            Gizmos.color = prevColour;
        }
    }
}
