/*
 * Runs a team member's timed assist. Activate takes a pivot from the play menu and sets the state
 * to Entering. On the next Update the state becomes Running and OnBegin is called once. While
 * Running, each frame copies the pivot's doll transform onto the tracked transforms and calls
 * OnUpdate. End sets the state to CoolingDown, starts the timer from CooldownDuration, calls OnEnd
 * and drops the pivot. Update then counts the timer down back to Ready. Subclasses hook in through
 * the four On methods and two static helpers that gather drops from the shared Play instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;


public abstract class Assist: MonoBehaviour
{
    /// <summary>
    /// The values also serve as ordering weights through TriggerOnFinishPriority, and Never (0)
    /// means the assist is not triggered on finish at all.
    /// </summary>
    private enum TriggerOnFinishPriorities
    {
        Never = 0,
        BonusTime = 100,
        BonusScore = 200,
    }

    /// <summary>
    /// The states move Ready to Entering (Activate), Entering to Running (next Update), Running to
    /// CoolingDown (End), and CoolingDown back to Ready (timer expiry).
    /// </summary>
    private enum States
    {
        Ready,
        Entering,
        Running,
        CoolingDown
    }

    /// <summary>
    /// Chooses which pivot components Update copies onto one transform each frame while running,
    /// and each flag applies on its own.
    /// </summary>
    [Serializable]
    public struct TransformTrackInstance
    {
        public Transform Transform;
        public bool Position;
        public bool Rotation;
        public bool Scale;
    }

    [SerializeField, Header("Pivot")]
    AssistAnimations pivotAnimation;

    [SerializeField]
    TransformTrackInstance[] trackPivot;

    /// <summary>
    /// This local position is passed to the pivot through ApplyOffset during Activate.
    /// </summary>
    [SerializeField]
    Vector2 pivotOffset;
    
    
    [SerializeField, Header("Logic")]
    TriggerOnFinishPriorities triggerOnFinishPriority = TriggerOnFinishPriorities.Never;


    States state;
    bool ready;
    int levelIndex;
    AssistTeamMemberView teamMemberView;
    AssistPivot pivot;
    /// <summary>
    /// Holds the seconds of cooldown left and is only read while the state is CoolingDown.
    /// </summary>
    float cooldownTimer;
    

    public string AnimationName
    {
        get{ return pivotAnimation.ToString(); }
    }

    public int TriggerOnFinishPriority
    {
        get { return (int)triggerOnFinishPriority; }
    }

    public bool IsTriggeredOnFinish
    {
        get { return (triggerOnFinishPriority != TriggerOnFinishPriorities.Never); }
    }

    public abstract bool CanBlockPlayFinish { get; }


    public bool IsReady
    {
        get { return state == States.Ready; }
        set { state = States.Ready; }
    }

    /// <summary>
    /// The getter is true in both Entering and Running, so an assist counts as running from
    /// Activate until End.
    /// </summary>
    public bool IsRunning
    {
        get { return (state != States.Ready && state != States.CoolingDown); }
        set { state = States.Ready; }
    }

    public virtual bool PausesTime
    {
        get { return true; }
    }

    public int LevelIndex
    {
        get { return levelIndex; }
    }

    public Character ActiveCharacter
    {
        get { return pivot.Character; }
    }

    /// <summary>
    /// Gives a number only while a cooldown is counting down and null in every other state.
    /// </summary>
    public float? CooldownRemaining
    {
        get { return (state == States.CoolingDown) ? (float?)cooldownTimer : null; }
    }

    public abstract float CooldownDuration
    {
        get;
    }

    protected void Awake()
    {
        state = States.Ready;
    }


    public void Init(int levelIndex)
    {
        this.levelIndex = levelIndex;
        OnInit();
    }

    public void ChangeDollSortLayer(int layerId)
    {
        pivot.Doll.ChangeAllSortLayers(layerId);
    }

    /// <summary>
    /// The index must be valid both for the play menu's view list and for the team, because both
    /// lookups use it directly.
    /// </summary>
    public void Activate(int teamMemberIndex)
    {
        state = States.Entering;

        teamMemberView = Singleton<PlayMenu>.Shared.AssistTeamMemberViews[teamMemberIndex];
        var teamMember = Singleton<Team>.Shared.GetMember(teamMemberIndex);

        Singleton<PlayMenu>.Shared.EnableVignettePause(true);
        teamMemberView.Doll.ChangeIsAssisting(true);

        pivot = Singleton<PlayMenu>.Shared.GetAssistPivot(teamMember);
        pivot.ApplyOffset(pivotOffset);
        pivot.PlayAssistSplash(this);

    }

    protected void Update()
    {
        // Entering lasts exactly one Update, so OnBegin runs on the frame after Activate and not
        // inside it.
        if (state == States.Entering)
        {
            state = States.Running;
            OnBegin();
        }
        // These are separate ifs rather than else-ifs, so a state just set to Running falls
        // straight through, and OnBegin and the first OnUpdate run in the same frame.
        if (state == States.Running)
        {
            if (pivot != null)
            {
                // World position and rotation are copied, but scale is copied as local scale.
                for (int i = 0; i < trackPivot.Length; ++i)
                {
                    var track = trackPivot[i];
                    if (track.Position)
                        track.Transform.position = pivot.DollPivot.position;
                    if (track.Rotation)
                        track.Transform.rotation = pivot.DollPivot.rotation;
                    if (track.Scale)
                        track.Transform.localScale = pivot.DollPivot.localScale;
                }
            }
            else
            {
                Debug.LogError("Assists require a pivot before updating");
            }

            OnUpdate();
        }
        if (state == States.CoolingDown)
        {
            cooldownTimer -= Time.deltaTime;
            // Any overshoot below zero is dropped. The assisting flag set on the doll in Activate
            // is cleared only here, after the cooldown, and not in End.
            if (cooldownTimer <= 0.0f)
            {
                cooldownTimer = 0.0f;
                state = States.Ready;

                teamMemberView.Doll.ChangeIsAssisting(false);
            }
        }
    }

    /// <summary>
    /// The pivot is cleared after OnEnd, so the hook can still read ActiveCharacter. After End,
    /// ActiveCharacter and ChangeDollSortLayer need another Activate before they can be used.
    /// </summary>
    public void End()
    {
        state = States.CoolingDown;
        cooldownTimer = CooldownDuration;
        OnEnd();

        pivot = null;

        Singleton<PlayMenu>.Shared.EnableVignettePause(false);

    }

    protected virtual void OnInit() { }
    protected virtual void OnBegin() { }
    protected virtual void OnUpdate() { }
    protected virtual void OnEnd() { }

    /// <summary>
    /// Samples without replacement: each pick removes the drop from the pool, so no drop repeats.
    /// For example, with 5 eligible drops, count 3 gives 3 distinct drops, and count 8 gives all 5
    /// in random order.
    /// </summary>
    protected static Drop[] SelectRandomDrops(int count)
    {
        var play = Singleton<Play>.Shared;

        var drops = new List<Drop>();
        for (int i = 0, dropCount = play.DropCount; i < dropCount; ++i)
        {
            var drop = play.GetDrop(i);
            if (!drop.IsEligibleForMatching)
                continue;
            drops.Add(drop);
        }

        var chosen = new List<Drop>();
        while (drops.Count > 0 && chosen.Count < count)
        {
            // The integer overload of Random.Range excludes its upper bound, so the index always
            // stays inside drops.
            var index = UnityEngine.Random.Range(0, drops.Count);
            var drop = drops[index];
            drops.RemoveAt(index);

            chosen.Add(drop);
        }

        return chosen.ToArray();
    }

    /// <summary>
    /// Entire returns every eligible drop. Bottom and Top use a box overlap and Inside a circle
    /// overlap. Outside returns every eligible drop minus those inside the outside-radius circle.
    /// Any other area leaves no colliders to gather from.
    /// </summary>
    protected static Drop[] GetDropsInArea(PlayEnvironment.Areas area, PlayEnvironment.AreaSizes size)
    {
        var play = Singleton<Play>.Shared;
        var environment = play.Environment;
        var chosen = new List<Drop>();

        if (area == PlayEnvironment.Areas.Entire)
        {
            for (int i = 0, dropCount = play.DropCount; i < dropCount; ++i)
            {
                var drop = play.GetDrop(i);
                if (!drop.IsEligibleForMatching)
                    continue;
                chosen.Add(drop);
            }
        }
        else
        {
            Collider2D[] colliders;

            if (area == PlayEnvironment.Areas.Bottom)
            {
                var shape = environment.GetBottomArea(size);
                colliders = Physics2D.OverlapAreaAll(shape.min, shape.max);
            }
            else if (area == PlayEnvironment.Areas.Top)
            {
                var shape = environment.GetTopArea(size);
                colliders = Physics2D.OverlapAreaAll(shape.min, shape.max);                
            }
            else if (area == PlayEnvironment.Areas.Inside)
            {
                colliders = Physics2D.OverlapCircleAll(environment.Center, environment.GetInsideRadius(size));
            }
            else if (area == PlayEnvironment.Areas.Outside)
            {
                colliders = Physics2D.OverlapCircleAll(environment.Center, environment.GetOutsideRadius(size));
            }
            else
            {
                colliders = new Collider2D[]{ };
            }

            if (area != PlayEnvironment.Areas.Outside)
            {
                PlayUtility.AppendEligibleDropsFromColliders(colliders, chosen);
            }
            else
            {
                // Outside is built as a complement: start with every eligible drop, then remove
                // those whose colliders fell inside the circle.
                for (int i = 0, dropCount = play.DropCount; i < dropCount; ++i)
                {
                    var drop = play.GetDrop(i);
                    if (!drop.IsEligibleForMatching)
                        continue;
                    chosen.Add(drop);
                }
                for (int i = 0; i < colliders.Length; ++i)
                {
                    var drop = colliders[i].GetComponent<Drop>();
                    // The implicit Unity bool check skips colliders that carry no Drop component.
                    if (drop && chosen.Contains(drop))
                        chosen.Remove(drop);
                }
            }
        }

        return chosen.ToArray();
    }
}
