/*
 * Shows hint chains and live path highlights on drops by swapping their doll materials, with
 * dropsToHighlight recording which drops currently wear the highlight. Each frame Update counts
 * down its timers. Once PlayTimeRemaining is below 60, every three seconds it asks the nested
 * ChainFinder for up to three random same-character chains and passes the longest to
 * BeginHighlighting. EndHighlighting restores the default material. HighLightDropPaths highlights
 * every drop reachable from the head of the player's current chain, found by FindPaths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChainHighlighter : MonoBehaviour
{
    [SerializeField] private ParticleSystem[] highlightParticles;
    [SerializeField] private Material highlightDollMaterial;

    [SerializeField] private float searchDuration = 3;
    [SerializeField] private float searchCooldown = 1;
    [SerializeField] private float highlightDuration = 2;
    [SerializeField] private float highlightDropInterval = 0.1f;
    [SerializeField] private float goodChainLength = 5;

    /// <summary>
    /// BeginHighlighting does nothing while this list is non-empty and EndHighlighting does nothing
    /// while it is empty, so at most one hint shows at a time.
    /// </summary>
    public List<Drop> dropsToHighlight = new List<Drop>();

    /// <summary>
    /// Countdown to the next hint search; most paths reset it to 3 seconds, so a search runs only
    /// after three seconds without a reset.
    /// </summary>
    private float waitBeforeHintTime;
    private Character character;
    private float cooldown;
    private float duration;

    private Drop[] highlightChain;
    private float highlightChainTime;
    private ChainFinder finder = new ChainFinder();

    public bool IsActive { get { return duration > 0; } }

    public void BeginSearching(
        Character characterOverride = null,
        float durationOverride = -1)
    {
        this.duration = durationOverride != -1 ? durationOverride : searchDuration;
        enabled = true;
    }
    /// <summary>
    /// Starts the cooldown, with -1 meaning searchCooldown, and forgets the hint chain;
    /// dropsToHighlight and doll materials stay as they are.
    /// </summary>
    public void BeginCooldown(float cooldownOverride = -1)
    {
        this.cooldown = (cooldownOverride != -1 ? cooldownOverride : searchCooldown);
        if (highlightChain != null)
        {
            highlightChain = null;
        }
    }

    public void Update()
    {
        duration -= Time.deltaTime;
        cooldown -= Time.deltaTime;
        waitBeforeHintTime -= Time.deltaTime;
        // Holding the countdown at 3 while PlayTimeRemaining is 60 or more means the first hint
        // can come three seconds after it drops below 60.
        if (Play.Shared.PlayTimeRemaining >= 60)
        {
            waitBeforeHintTime = 3;
        }
        // Hints are cleared while a non-rainbow assist runs, unless this highlighter is the one searching for it, or
        // once play time is over; a copy of the list is passed because EndHighlighting replaces dropsToHighlight.
        if ((Play.Shared.IsAssistActive == true && Play.Shared.IsRainbowAssistActive == false && !IsActive) || Play.Shared.PlayTimeRemaining <= 0)
        {
            EndHighlighting(new List<Drop>(dropsToHighlight).ToArray());
        }

        if (waitBeforeHintTime <= 0)
        {
            waitBeforeHintTime = 3;
            Drop[] longest = null;
            // Up to three attempts, each needing a chain one drop longer than the best so far: if
            // the first finds 4 drops, the second needs at least 5. A failed attempt leaves the
            // best unchanged.
            for (int i = 0; i < 3; i++)
            {
                // With no character set, each attempt takes the character of a random drop, so
                // attempts may search different characters.
                Character character = this.character;
                if (character == null)
                {
                    if (Play.Shared.DropCount > 0)
                    {
                        var drop = Play.Shared.GetDrop(Random.Range(0, Play.Shared.DropCount));
                        if (drop != null)
                        {
                            character = drop.Character;
                        }
                    }
                }
                if (character == null)
                { 
                    break;
                }

                var chain = finder.SelectRandomChain(
                    character,
                    longest != null
                    ? longest.Length + 1
                    : 3);
                if (chain != null)
                {
                    longest = chain;
                    // A chain of goodChainLength (5 by default) or more ends the attempts early.
                    if (longest.Length >= goodChainLength)
                    {
                        break;
                    }
                }
            }
            if (longest != null && highlightChain == null)
            {
                BeginHighlighting(longest);
            }
        }
        
    }

    public void OnEnable()
    {}
    public void OnDisable()
    {
        if (highlightChain != null)
        {
            highlightChain = null;
        }
    }

    /// <summary>
    /// Builds one linear chain of a single character, growing it from a random seed drop. Its two
    /// lists are reused between calls, and the result is copied out with ToArray, so the next
    /// call's Clear cannot alter a returned chain.
    /// </summary>
    private class ChainFinder
    {
        List<Drop> drops = new List<Drop>();
        List<Drop> chain = new List<Drop>();
        public Drop[] SelectRandomChain(Character character, int minCount = 3)
        {
            drops.Clear();
            chain.Clear();
            for (int i = 0; i < Play.Shared.DropCount; i++)
            {
                Drop drop = Play.Shared.GetDrop(i);
                if (drop.Character == character)
                {
                    drops.Add(drop);
                }
            }
            if (drops.Count == 0)
            {
                return null;
            }

            this.chain.Add(
                drops[Random.Range(0, drops.Count)]);
            // Grows the front first, then the back. Each step takes the first unused drop, in drop
            // index order, that can bridge to the current end, so the result is greedy and not
            // necessarily the longest chain.
            while (true)
            {
                Drop next = SelectNext(chain[0], this.drops, this.chain);
                if (next == null)
                {
                    break;
                }
                this.chain.Insert(0, next);
            }
            while (true)
            {
                Drop next = SelectNext(this.chain[this.chain.Count - 1], this.drops, this.chain);
                if (next == null)
                {
                    break;
                }
                this.chain.Add(next);
            }
            // Chains shorter than minCount are dropped: with minCount 3, a seed with one neighbour
            // gives a 2-drop chain and null.
            if (this.chain.Count >= minCount)
            {
                return this.chain.ToArray();
            }
            return null;
        }
        Drop SelectNext(Drop drop, List<Drop> drops, List<Drop> exclude)
        {
            for (int i = 0; i < drops.Count; i++)
            {
                Drop next = drops[i];
                if (exclude.Contains(next))
                {
                    continue;
                }
                if (!Play.Shared.CanDropsBridge(drop, next))
                {
                    continue;
                }
                return next;
            }
            return null;
        }
    }
    
    void BeginHighlighting(Drop[] chain)
	{
        waitBeforeHintTime = 3;
        if (dropsToHighlight.Count > 0)
        {
            return;
        }
		highlightChain = chain;
		highlightChainTime = Time.time;
        dropsToHighlight = highlightChain.ToList();
		foreach (var drop in dropsToHighlight)
		{
			drop.Doll.ChangeAllMaterials(highlightDollMaterial);
		}
	}

	public void EndHighlighting(Drop[] chain)
	{
        waitBeforeHintTime = 3;
        if (dropsToHighlight.Count == 0)
        {
            return;
        }
		highlightChain = chain;
		highlightChainTime = Time.time;
        // The list is rebuilt from the array passed in, so materials are restored on those drops
        // rather than on the previous list.
        dropsToHighlight = highlightChain.ToList();
        // Walking backwards keeps each remaining index valid as items are removed, leaving the
        // list empty.
        for (int i = dropsToHighlight.Count - 1; i >= 0; i--)
		{
			dropsToHighlight[i].Doll.ChangeAllMaterials(Play.Shared.dollDefaultMaterial);
            dropsToHighlight.Remove(dropsToHighlight[i]);
        }
		highlightChain = null;
	}

	public void HighLightDropPaths(List<Drop> drops, bool animate = false)
	{
		var chain = Play.Shared.chain;

        // With no live chain the path highlight is cleared and the hint countdown restarts; dolls
        // already popping keep their current material.
        if (chain.Count == 0)
        {
            for(int i = 0; i < drops.Count; i++)
            {
                if (drops[i].ChainState != Doll.ChainStates.PopStarted &&
                    drops[i].ChainState != Doll.ChainStates.PopWaiting)
                {
                    drops[i].Doll.ChangeAllMaterials(Play.Shared.dollDefaultMaterial);
				}
            }
            dropsToHighlight.Clear();
            highlightChain = null;
            waitBeforeHintTime = 3;
            return;
        }
        dropsToHighlight = new List<Drop>();

        var allTypeDrops = new List<Drop>();
        for(int i = 0; i < drops.Count; i++)
        {
            if(drops[i].Character == chain.Head.Character)
            {
                allTypeDrops.Add(drops[i]);
            }
        }

        // FindPaths removes entries from allTypeDrops, which is why a fresh filtered list is built
        // above instead of passing drops.
        dropsToHighlight = FindPaths(allTypeDrops, chain.Head);
        if (dropsToHighlight.Count > 0)
        {
            List<Drop> notHighlighted = drops.Except(dropsToHighlight).ToList();
            foreach (var drop in dropsToHighlight)
            {
                drop.Doll.ChangeAllMaterials(highlightDollMaterial);
            }
            foreach (var drop in notHighlighted)
            {
                drop.Doll.ChangeAllMaterials(Play.Shared.dollDefaultMaterial);
            }
        }
    }
    /// <summary>
    /// Breadth-first flood fill from the chain head: pathFromChain grows while it is walked by
    /// index, so each newly added drop is searched from later. If the head bridges A and A bridges
    /// B, the walk gives [head, A, B]. The head is then removed and the drops of every chain link
    /// are appended. Drops already in the chain are never added by the fill.
    /// </summary>
    public List<Drop> FindPaths(List<Drop> allTypeDrops, Drop chainHead)
    {
        var chain = Play.Shared.chain;
        var pathFromChain = new List<Drop>();
        allTypeDrops.Remove(chainHead);
        pathFromChain.Add(chainHead);
        for (int i = 0; i < pathFromChain.Count; i++)
        {
            // Backwards, so removing a matched drop does not skip the next one.
            for (int j = allTypeDrops.Count - 1; j >= 0; j--)
            {
                if (Play.Shared.CanDropsBridge(pathFromChain[i], allTypeDrops[j]) && !chain.Contains(allTypeDrops[j]))
                {
                    pathFromChain.Add(allTypeDrops[j]);
                    allTypeDrops.Remove(allTypeDrops[j]);
                }
            }
        }
        pathFromChain.Remove(chainHead);
        for(int i = 0; i < chain.links.Count; i++)
        {
            pathFromChain.Add(chain.links[i].Drop);
        }
        return pathFromChain;
    }

}
