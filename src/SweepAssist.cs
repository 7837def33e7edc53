/*
 * An assist that marks drops overlapped by tracked collider shapes and then pops them or swaps
 * them for drops of another source. BeginMarking adds a tracked shape for a pivot, using either
 * the default collider node or an override collider, and EndMarking removes every shape for that
 * pivot. Each OnUpdate overlaps every shape, appends the drops it touches and marks those that
 * pass the select rate and mode. Marked drops are flushed as soon as any are added when
 * flushInstantly is set, and otherwise when the assist ends. Flushing clears their marking
 * visuals, may spawn a chef hat, and then consumes or releases them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SweepAssist : BasicAssist<SweepAssist.Level>, IAssistManaged, IAssistMarking
{
    [System.Serializable]
    public class Level : BasicAssistLevel
    {
    }

    [System.Serializable]
    public struct ColliderShape
    {
        public Transform Node;
        public Collider2D[] Colliders;

        /// <summary>
        /// Shapes that fail this are skipped by BeginMarking and logged as errors in OnUpdate.
        /// </summary>
        public bool IsValid => Node != null && Colliders.Length > 0;
    }

    [System.Serializable]
    public struct TrackingInstance
    {
        public ColliderShape Shape;
        /// <summary>
        /// EndMarking uses the pivot as the key to remove this instance.
        /// </summary>
        public Transform Pivot;
    }

    public enum SelectModes
    {
        All,
        SingleType
    }

    public enum Outcomes
    {
        Pop,
        ChangeType
    }

    [SerializeField] private SelectModes select;
    [SerializeField] private Outcomes outcome;
    [SerializeField] private bool flushInstantly;
    [SerializeField] private bool reverseFlushOrder;

    [SerializeField] protected DropOverlay dropOverlayPrefab;

    [SerializeField] private ParticleSystem[] registerParticles;
    [SerializeField] private ParticleSystem[] markingParticles;
    [SerializeField] private ParticleSystem[] activeParticles;

    [SerializeField] private AssistPop popEffectPrefab;

    [SerializeField] private Transform colliderNode;
    /// <summary>
    /// The cap is checked against the number already marked before each addition.
    /// </summary>
    [SerializeField] private int maxCount = 1000;
    /// <summary>
    /// With a rate of N, only drops at every Nth index of touchedDrops can be selected. Example: a
    /// rate of 3 allows indices 0, 3, 6 and so on.
    /// </summary>
    [SerializeField] private int selectRate = 1;

    /// <summary>
    /// Stays at its default, with no node, when colliderNode is unset. BeginMarking without an
    /// override then adds nothing.
    /// </summary>
    private ColliderShape defaultShape;
    private List<TrackingInstance> markings = new List<TrackingInstance>();
    private List<Drop> markedDrops = new List<Drop>();
    private List<Drop> inspectedDrops = new List<Drop>();
    /// <summary>
    /// Collects every drop overlapped during an activation, plus replacement drops from ChangeType.
    /// It is cleared only in OnEnd.
    /// </summary>
    private List<Drop> touchedDrops = new List<Drop>();
    /// <summary>
    /// Reset in OnBegin and chosen at the first ChangeType flush, so every flush in one activation
    /// uses the same replacement source.
    /// </summary>
    private int replaceSourceId = -1;

    void IAssistManaged.End()
    {
        End();
    }

    public Outcomes Outcome => outcome;

    public override bool CanBlockPlayFinish => true;

    public bool IsMarking => markings.Count > 0;

    /// <summary>
    /// Builds the default shape before running the base Awake.
    /// </summary>
    public void Awake()
    {
        if (colliderNode != null)
            defaultShape = new ColliderShape
            {
                Node = colliderNode,
                Colliders = colliderNode.GetComponentsInChildren<Collider2D>()
            };

        base.Awake();
    }

    protected override void OnBegin()
    {
        replaceSourceId = -1;
        SetEnabled(activeParticles, true);
        base.OnBegin();
    }

    protected override void OnUpdate()
    {
        int addCount = 0;

        for (int i = 0; i < markings.Count; i++)
        {
            TrackingInstance instance = markings[i];
            // The count before overlapping lets the loop below examine only the drops appended for
            // this marking.
            int fromCount = touchedDrops.Count;
            if (instance.Shape.IsValid)
                foreach (Collider2D col in instance.Shape.Colliders)
                {
                    Collider2D[] overlaps = PlayUtility.Overlap(col);

                    PlayUtility.AppendEligibleDropsFromColliders(overlaps, touchedDrops);
                }
            else
                Debug.LogError("No shape for marking");

            for (int j = fromCount; j < touchedDrops.Count; j++)
            {
                if (markedDrops.Count > maxCount)
                    continue;

                Drop drop = touchedDrops[j];

                // j indexes the whole touchedDrops list, so the select-rate sampling runs across
                // every pass and marking, not per pass.
                if (!IsSelected(touchedDrops, j, select))
                    continue;

                markedDrops.Add(drop);
                RegisterDrop(drop, true);
                addCount++;
            }
        }

        if (addCount > 0 && flushInstantly)
            FlushMarked();

        base.OnUpdate();
    }

    /// <summary>
    /// Groups drops by Character and returns the most frequent. Ties go to the group met first,
    /// because OrderByDescending is stable. The list must not be empty, since First throws
    /// otherwise.
    /// </summary>
    private Character GetHighestOccurenceInDrops(List<Drop> drops)
    {
        var groups =
            from x in drops
            group x by x.Character into g
            select new
            {
                Character = g.Key,
                Count = g.Count()
            };

        var ordered = groups.OrderByDescending(x => x.Count);
        return ordered.First().Character;
    }

    private bool IsSelected(List<Drop> drops, int index, SelectModes select)
    {
        if (selectRate > 1 && index % selectRate != 0)
            return false;

        switch (select)
        {
            case SelectModes.All:
                return true;
            case SelectModes.SingleType:
                // The favoured Character is recomputed from all touched drops so far, so it can
                // change as more drops are touched.
                return drops[index].Character == GetHighestOccurenceInDrops(drops);
            default:
                throw new System.NotImplementedException("Unsupported selection mode: " + select);
        }
    }

    /// <summary>
    /// Flushes whatever is still marked. It then clears the touched list so the next activation
    /// starts afresh.
    /// </summary>
    protected override void OnEnd()
    {
        FlushMarked();
        touchedDrops.Clear();
        SetEnabled(activeParticles, false);
        base.OnEnd();
    }

    /// <summary>
    /// Passing false reverses the chain state, sort modifier and outline set by passing true.
    /// </summary>
    private void RegisterDrop(Drop drop, bool enable)
    {
        if (enable)
        {
            for (int i = 0; i < registerParticles.Length; i++)
            {
                registerParticles[i].transform.position = drop.GetVisualsTransform().transform.position;
                registerParticles[i].Play();
            }

            drop.ChangeChainState(Doll.ChainStates.PopWaiting);
            drop.SetOutlineMode(Drop.OutlineModes.Glow);
            drop.Doll.AppendSortModifier(Doll.SortModifier.Chain);

            if (dropOverlayPrefab != null)
            {
                var overlay = Instantiate(dropOverlayPrefab);
                Hierarchy.ChangeParent(overlay, drop.GetVisualsTransform(), false);
                overlay.Initialise(drop);
            }
        }
        else
        {
            drop.ChangeChainState(Doll.ChainStates.NoChain);
            drop.Doll.RemoveSortModifier(Doll.SortModifier.Chain);
            drop.SetOutlineMode(Drop.OutlineModes.None);
        }
    }

    /// <summary>
    /// An override collider forms a one-collider shape centred on the pivot. OnUpdate runs at once,
    /// so drops already under the new shape are marked without waiting a frame. Marking particles
    /// switch only when the count of tracked shapes moves between zero and nonzero.
    /// </summary>
    public void BeginMarking(Transform pivot, Collider2D colliderOverride = null)
    {
        var shape = colliderOverride == null
            ? defaultShape
            : new ColliderShape
            {
                Node = pivot,
                Colliders = new[] { colliderOverride }
            };

        bool wasMarking = IsMarking;
        if (shape.IsValid)
        {
            markings.Add(new TrackingInstance
            {
                Shape = shape,
                Pivot = pivot
            });
            OnUpdate();
        }
        if (wasMarking != IsMarking)
            NotifyMarkingStateChanged(IsMarking);
    }

    public void EndMarking(Transform pivot)
    {
        bool wasMarking = IsMarking;
        for (int i = 0; i < markings.Count; i++)
            if (markings[i].Pivot == pivot)
                markings.RemoveAt(i--);
        if (wasMarking != IsMarking)
            NotifyMarkingStateChanged(IsMarking);
    }

    private void NotifyMarkingStateChanged(bool enabled)
    {
        SetEnabled(markingParticles, enabled);
    }

    /// <summary>
    /// Play is called in both cases. Switching emission on or off then decides whether new
    /// particles appear.
    /// </summary>
    private void SetEnabled(ParticleSystem[] particles, bool enabled)
    {
        for (int i = 0; i < particles.Length; i++)
        {
            var emission = particles[i].emission;
            emission.enabled = enabled;
            particles[i].Play();
        }
    }

    /// <summary>
    /// Returns the number of drops flushed, or 0 when none are marked.
    /// </summary>
    public int FlushMarked()
    {
        if (markedDrops.Count == 0)
            return 0;

        Debug.Log(name + " affected: " + markedDrops.Count);

        int count = markedDrops.Count;
        // When there are at least 7 drops, this position is replaced by the seventh drop's
        // position below. A created hat therefore always sits on that drop.
        Vector3 hatPosition = Play.Shared.GetRandomSpawnPosition();
        PlayMenu.Shared.RemoveForegroundDim(PlayMenu.Shared.foregroundDimInstance, 0f);
        PlayMenu.Shared.foregroundDimInstance = null;

        // Reversing happens before the copy, so the hat position and the pop effect follow the
        // reversed order.
        if (reverseFlushOrder)
            markedDrops.Reverse();

        // The drops are copied and the marked list is cleared before any outcome runs.
        var affectedDrops = markedDrops.ToArray();
        markedDrops.Clear();

        for (int i = 0; i < affectedDrops.Length; i++)
        {
            if (i == 6)
                hatPosition = affectedDrops[i].transform.localPosition;
            RegisterDrop(affectedDrops[i], false);
        }

        if (count >= 7)
        {
            Debug.LogFormat("___ CREATING DROP HAT: {0}", count);
            var drop = Play.Shared.CreateAssistChefHat();
            if (drop)
                drop.transform.localPosition = hatPosition;
        }

        AssistPop popInstance = null;
        bool hadPopped = false;
        if (popEffectPrefab != null && affectedDrops.Length > 0)
        {
            popInstance = Instantiate(popEffectPrefab);
            popInstance.Initialise(affectedDrops);
            hadPopped = true;
        }

        switch (outcome)
        {
            case Outcomes.ChangeType:
                if (popInstance != null)
                    popInstance.RequireImpassable(int.MaxValue);

                // The least common source among the flushed drops is chosen once per activation.
                // If none is found, source 0 is used.
                if (replaceSourceId == -1)
                    replaceSourceId = GetLeastPopularSourceIndex(affectedDrops);
                if (replaceSourceId == -1)
                {
                    replaceSourceId = 0;
                    Debug.LogWarning("Unable to find suitable source index! Using " + replaceSourceId);
                }

                for (int i = 0; i < affectedDrops.Length; i++)
                {
                    Drop drop = affectedDrops[i];
                    Drop newDrop = Play.Shared.ObtainDrop(replaceSourceId);
                    if (newDrop != null)
                    {
                        newDrop.Launch(drop.transform.position);
                        // Adding replacements to the touched list means a later OnUpdate examines
                        // only entries appended after them, so they are not treated as newly
                        // touched.
                        touchedDrops.Add(newDrop);
                    }
                }
                break;
            case Outcomes.Pop:
                Play.Shared.ConsumeDrops(affectedDrops, new Play.ConsumeDropsInfo
                {
                    IsAssisted = true,
                    DontReleaseDrops = hadPopped
                }, UserScoreChainEvent.ProviderTypes.Assist);
                hadPopped = true;
                break;
        }

        // Reached only for ChangeType with no pop effect. The old drops are then released
        // directly.
        if (!hadPopped)
        {
            for (int i = 0; i < affectedDrops.Length; i++)
            {
                Drop drop = affectedDrops[i];
                Play.Shared.ReleaseDrop(drop);
            }
            hadPopped = true;
        }

        return affectedDrops.Length;
    }

    /// <summary>
    /// Static, so it is shared by all instances. Only source indices 0 to 9 are counted; any others
    /// are ignored.
    /// </summary>
    private static int[] _workingCount = new int[10];

    private int GetLeastPopularSourceIndex(Drop[] drops)
    {
        for (int i = 0; i < _workingCount.Length; i++)
            _workingCount[i] = 0;
        for (int i = 0; i < drops.Length; i++)
        {
            Drop drop = drops[i];
            int sourceId = drop.SourceIndex;
            if (sourceId >= 0 && sourceId < _workingCount.Length)
                _workingCount[sourceId]++;
        }

        int leastId = -1;
        // Starts at index 1, so source 0 is never chosen here and appears only as the caller's
        // fallback. Ties go to the lowest index. Example: counts of 5, 3, 0 and 1 for sources 0 to
        // 3 give source 3.
        for (int i = 1; i < _workingCount.Length; i++)
        {
            int count = _workingCount[i];
            if (count > 0)
                if (leastId == -1 || count < _workingCount[leastId])
                    leastId = i;
        }

        return leastId;
    }
}
