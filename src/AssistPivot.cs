/*
 * Shows a character's doll performing an assist and forwards animation-driven calls to that
 * assist. SetCharacter builds the doll under the doll pivot. PlayAssistSplash attaches an assist,
 * enables this component, and starts either the pivot animator or the doll's own splash. The
 * trigger methods pass the doll transform to the assist only when it implements the matching
 * interface. EndAssist detaches the assist and hides the pivot again.
 */
using UnityEngine;


public class AssistPivot: MonoBehaviour
{
    public static int IdleId
    {
        get;
        private set;
    }
    
    /// <summary>
    /// The hash is computed once at load, so callers can refer to the Idle state without hashing it
    /// again.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        IdleId = Animator.StringToHash("Idle");
    }
    
    [SerializeField]
    private Animator animator;
    
    [SerializeField]
    private Transform dollPivot;


    private Character character;
    private Doll doll;
    private Assist assist;


    public Transform DollPivot
    {
        get { return dollPivot; }
    }

    public Character Character
    {
        get { return character; }
    }

    public Doll Doll
    {
        get { return doll; }
    }

    public bool IsRunning
    {
        get { return (assist != null); }
    }
    

    protected void Awake()
    {
        Restart();
    }
    
    /// <summary>
    /// Update runs only while enabled, which PlayAssistSplash sets. An assist that is not
    /// IAssistManaged is ended here as soon as the doll stops playing its splash.
    /// </summary>
    public void Update()
    {
        if (!(assist is IAssistManaged) && !doll.IsPlayingAssistSplash)
        {
            EndAssist();
        }
    }

    public void SetCharacter(Character _character)
    {
        character = _character;

        var dollPrefab = character.LoadDoll();
        doll = Doll.Instantiate(dollPrefab);
        Hierarchy.ChangeParent(doll, dollPivot, false);
        doll.ChangeAllSortLayers(SortingLayer.NameToID("Body"));
        doll.AppendSortModifier(Doll.SortModifier.Assist);
    }

    public void PlayAssistSplash(Assist _assist)
    {
        assist = _assist;
        enabled = true;
        dollPivot.gameObject.SetActive(true);
        // An empty AnimationName falls back to the doll's own splash with a null name.
        if (!string.IsNullOrEmpty(assist.AnimationName))
        {
            animator.Play(assist.AnimationName, 0, 0);
        }
        else
        {
            doll.PlayAssistSplash(null);
        }
        // Advancing the animator by the smallest possible step applies the first frame of the new
        // state right away.
        animator.Update(float.Epsilon);
    }

    void Restart()
    {
        enabled = false;
        dollPivot.gameObject.SetActive(false);
    }

    public void PlayDollAnimation(string animationName)
    {
        doll.PlayAssistSplash(animationName);
    }

    public void TriggerDrop()
    {
        if (assist is IAssistSpawn)
        {
            (assist as IAssistSpawn).Spawn(doll.transform);
        }
    }

    public void BeginMarking()
    {
        if (assist is IAssistMarking)
        {
            (assist as IAssistMarking).BeginMarking(doll.transform, null);
        }
    }

    public void EndMarking()
    {
        if (assist is IAssistMarking)
        {
            (assist as IAssistMarking).EndMarking(doll.transform);
        }
    }

    public void FlushMarked()
    {
        if (assist is IAssistMarking)
        {
            (assist as IAssistMarking).FlushMarked();
        }
    }

    public void TriggerAction()
    {
        if (assist is IAssistTrigger)
        {
            (assist as IAssistTrigger).Trigger(doll.transform);
        }
    }

    /// <summary>
    /// Runs for every assist, but End is called only on managed ones; the pivot is reset in both
    /// cases.
    /// </summary>
    public void EndAssist()
    {
        if (assist is IAssistManaged)
        {
            (assist as IAssistManaged).End();
        }
        assist = null;
        Restart();
    }

    public void ApplyOffset(Vector2 pivotOffset)
    {
        transform.localPosition = pivotOffset;
    }
}
