/*
 * Builds the chain of drops that the player links together. Each added drop gets a node sprite, a
 * connector sprite and an optional overlay, and the last link is the head. Every frame, each node
 * is placed on its drop and each connector is stretched to the next drop. The chain's length sets
 * each drop's chain state, the coin tally and the floating count text. EndOrDiscard closes the
 * chain: a long enough chain goes to End, which hands the drops to a chain pop and adds chef hats,
 * and a shorter one is dropped. NotifyPlayBegan sets the substantial threshold and should run
 * before play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Chain : MonoBehaviour
{
    [Serializable]
    public struct Link
    {
        public Drop Drop;
        public SpriteRenderer Node;
        public SpriteRenderer Connector;
    }

    /// <summary>
    /// Chains of this length or more earn coins.
    /// </summary>
    const int CoinsActivateLength = 4;

    [SerializeField] private ChainThumb pointerNodePrefab;
    [SerializeField] private SpriteRenderer nodePrefab;
    [SerializeField] private SpriteRenderer connectorPrefab;
    [SerializeField] private float connectorThickness;
    [SerializeField] private SpriteRenderer coinNodePrefab;
    [SerializeField] private DropOverlay overlayPrefab;
    [SerializeField] private ParticleSystem[] addParticles;
    public ChainPop chainPopPrefab;
    public ChainPop chainPopSubstantialPrefab;
    /// <summary>
    /// A chain becomes substantial at substantialLength links, and End adds another chef hat for
    /// every further substantialBonusPeriod links.
    /// </summary>
    [SerializeField] private int baseSubstantialLength;
    [SerializeField] private int substantialBonusPeriod;
    /// <summary>
    /// Set only in NotifyPlayBegan. Until then it is zero, so SubstantialReached is true for any
    /// chain.
    /// </summary>
    private int substantialLength;

    [SerializeField] private int minimumLength = 3;

    [SerializeField] private AudioClip[] linkSounds;
    [SerializeField] private TextMeshProUGUI chainLinksText;

    public event Action OnChainChanged;

    public List<Vector2> chefHatPositions;

    public List<Link> links;
    public Coins coins;

    [SerializeField]
    private AudioClip popSound;

    private Vector2 pointerPosition;
    private ChainThumb pointerNode;

    public bool MinimumLengthReached => links.Count >= minimumLength;

    public bool SubstantialReached => links.Count >= substantialLength;

    /// <summary>
    /// Creates the link list and a zeroed coin tally, which every other method relies on.
    /// </summary>
    protected void Awake()
    {
        links = new List<Link>();
        coins = new Coins
        {
            Length = 0
        };
    }

    protected void Start()
    {
        if (pointerNode == null && pointerNodePrefab != null)
        {
        }
    }

    /// <summary>
    /// Example: with a base of 6 and the MoreHats boost active with a modifier of 1, chains become
    /// substantial at 7 links.
    /// </summary>
    public void NotifyPlayBegan()
    {
        substantialLength = baseSubstantialLength;

        if (Boosts.Shared.GetState(BoostNames.MoreHats))
            substantialLength += Boosts.Shared.MoreHatsChainLengthModifier;
    }

    /// <summary>
    /// The length passed in is the one the chain will have after the new link. Example: length 3
    /// gives a plain node and length 4 gives a coin node, as long as both prefabs are set.
    /// </summary>
    private SpriteRenderer InstantiateNode(int length)
    {
        // Either prefab stands in for the other when only one is set.
        return (length < CoinsActivateLength && nodePrefab != null) || coinNodePrefab == null ? Instantiate(nodePrefab) : Instantiate(coinNodePrefab);
    }

    /// <summary>
    /// The order matters. The old head loses its head modifier before the link is appended, and the
    /// new head gains it afterwards, so only one drop carries it at a time.
    /// </summary>
    public void Add(Drop drop)
    {
        SpriteRenderer newNode = null, connector = null;

        if (nodePrefab != null || coinNodePrefab != null)
        {
            // Count + 1 is the length once this link is added, so the fourth link already gets a
            // coin node.
            newNode = InstantiateNode(links.Count + 1);
            Hierarchy.ChangeParent(newNode, this, false);
            newNode.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            // The node starts at the origin; UpdateLinkedDrop moves it onto the drop a few lines
            // below.
            newNode.transform.SetLocalXY(Vector2.zero);
        }

        if (connectorPrefab != null)
        {
            connector = Instantiate(connectorPrefab);
            Hierarchy.ChangeParent(connector, this, false);
            connector.transform.SetLocalXY(Vector2.zero);
        }

        if (overlayPrefab != null)
        {
            var overlay = Instantiate(overlayPrefab);
            Hierarchy.ChangeParent(overlay, drop.GetVisualsTransform(), false);
            overlay.Initialise(drop);
        }

        for (int i = 0; i < addParticles.Length; i++)
        {
            addParticles[i].transform.position = drop.transform.position;
            addParticles[i].Play();
        }

        // Gives the drop the chain sort modifier. DisposeLink removes the same modifier when the
        // link goes.
        drop.Doll.AppendSortModifier(Doll.SortModifier.Chain);

        NotifyHeadChanging();
        links.Add(new Link
        {
            Drop = drop,
            Node = newNode,
            Connector = connector
        });
        // Positions the new node and connector at once instead of waiting for the next Update.
        UpdateLinkedDrop(links.Count - 1);
        NotifyHeadChanged();

        NotifyChainChanged();

        NumberAboveDrop(drop);

        UpdateEarntCoins(links.Count);
    }

    /// <summary>
    /// Removes only the head link. It expects at least two links, because it then reads the new
    /// last link to place the count text.
    /// </summary>
    public void Pop()
    {
        NotifyHeadChanging();
        DisposeLink(links[links.Count - 1]);
        links.RemoveAt(links.Count - 1);
        NotifyChainChanged();
        NotifyHeadChanged();
        NumberAboveDrop(links[links.Count - 1].Drop);

        UpdateEarntCoins(links.Count);
    }

    private void UpdateEarntCoins(int length)
    {
        // Chains shorter than CoinsActivateLength earn nothing. Length 3 stores 0, and length 4
        // stores 4.
        coins.Length = length < CoinsActivateLength ? 0 : length;
    }

    /// <summary>
    /// Shows the link count 0.45 units above the drop. The text then rises a further 0.35 units
    /// over 0.43 seconds.
    /// </summary>
    private void NumberAboveDrop(Drop drop)
    {
        chainLinksText.fontSize = 50;
        chainLinksText.gameObject.transform.position = drop.gameObject.transform.position;
        chainLinksText.gameObject.SetActive(true);
        chainLinksText.SetText(string.Empty + links.Count);
        var currentHeight = drop.transform.position.y + 0.45f;
        Vector2 chainLinksTextPosition = chainLinksText.gameObject.transform.position;
        chainLinksTextPosition.y = currentHeight;
        chainLinksText.gameObject.transform.position = chainLinksTextPosition;
        var yFinalPosition = currentHeight + 0.35f;
        iTween.MoveTo(chainLinksText.gameObject, new Vector3(chainLinksText.transform.position.x, yFinalPosition, chainLinksText.transform.position.z), 0.43f);
    }

    /// <summary>
    /// Pairs with NotifyHeadChanged. These two calls must bracket any change to the links, so the
    /// head modifier moves with the head.
    /// </summary>
    private void NotifyHeadChanging()
    {
        Drop head = Head;
        if (head == null)
            return;

        head.Doll.RemoveSortModifier(Doll.SortModifier.ChainHead);
    }

    private void NotifyHeadChanged()
    {
        Drop head = Head;
        if (head == null)
            return;

        head.Doll.AppendSortModifier(Doll.SortModifier.ChainHead);
        // The head's index picks the link sound, so the pitch sequence follows the chain's length.
        PlayLinkSound(links.Count - 1);
    }

    /// <summary>
    /// Recomputes every linked drop's state from the current length. Substantial is checked before
    /// minimum and so wins. Example: with a minimum of 3 and a substantial length of 7, a 5-link
    /// chain is Minimum and a 7-link chain is Substantial.
    /// </summary>
    private void NotifyChainChanged()
    {
        OnChainChanged?.Invoke();

        for (int i = 0; i < links.Count; i++)
        {
            links[i].Drop.ChangeChainState(SubstantialReached ? Doll.ChainStates.Substantial :
                MinimumLengthReached ? Doll.ChainStates.Minimum : Doll.ChainStates.Insuffient);
            if (links[i].Drop == Head)
                links[i].Drop.Doll.IsChainHead(true);
            else
                links[i].Drop.Doll.IsChainHead(false);
        }
    }

    public bool IsOnSubstantialThreshold(int dropIndex)
    {
        // Works on one-based positions. Example: with a substantial length of 7 and a period of 5,
        // indices 6 and 11 (the 7th and 12th drops) return true, and index 8 returns false.
        return dropIndex + 1 >= substantialLength && (dropIndex + 1 - substantialLength) % substantialBonusPeriod == 0;
    }

    public int Count => links.Count;

    public Drop Head => links.Count > 0 ? links[links.Count - 1].Drop : null;

    public bool Contains(Drop drop)
    {
        for (int i = 0; i < links.Count; i++)
            if (links[i].Drop == drop)
                return true;
        return false;
    }

    public int IndexOf(Drop drop)
    {
        for (int i = 0; i < links.Count; i++)
            if (links[i].Drop == drop)
                return i;
        return -1;
    }

    public void EndOrDiscard()
    {
        // A non-null tutorial chain limit replaces minimumLength as the length needed to end the
        // chain.
        int reqLength = Tutorial.State.Play.ChainLimit ?? minimumLength;

        chainLinksText.gameObject.SetActive(false);

        if (links.Count >= reqLength)
            End();
        else
            Discard();
    }

    public void Discard()
    {
        chainLinksText.gameObject.SetActive(false);
        ClearLinks();
        NotifyChainChanged();
    }

    public void End()
    {
        // The drops are copied first because ClearLinks empties the list that CreateChainPop and
        // the hat loop need.
        Drop[] drops = new Drop[links.Count];
        for (int i = 0; i < links.Count; i++)
            drops[i] = links[i].Drop;

        ClearLinks();
        Play.Shared.CreateChainPop(drops, substantialLength);

        // Example: with a substantial length of 7, a period of 5 and 13 drops, i takes the values
        // 7 and 12. That makes two hats, recorded at drops[6] and drops[11].
        for (int i = substantialLength; i <= drops.Length; i += substantialBonusPeriod)
        {
            Play.Shared.CreateChefHat();
            chefHatPositions.Add(drops[i - 1].transform.localPosition);
        }

        // ClearLinks leaves the coin tally alone, so the bonus still reflects the length of the
        // chain that just ended.
        PlayMenu.Shared.UpdateCoinsEarnt(coins.Bonus);

        NotifyChainChanged();
    }

    /// <summary>
    /// Discards any chain pops still parented under this object.
    /// </summary>
    public void Clean()
    {
        var pops = GetComponentsInChildren<ChainPop>();
        for (int i = 0; i < pops.Length; i++)
            pops[i].Discard();
    }

    /// <summary>
    /// The head modifier is removed once, up front. NotifyHeadChanged is not called, because no
    /// head remains afterwards.
    /// </summary>
    private void ClearLinks()
    {
        NotifyHeadChanging();
        for (int i = 0; i < links.Count; i++)
        {
            Link link = links[i];
            DisposeLink(link);
        }
        links.Clear();
    }

    /// <summary>
    /// Undoes what Add did to the drop, then destroys the node and connector when they exist.
    /// </summary>
    private void DisposeLink(Link link)
    {
        link.Drop.Doll.RemoveSortModifier(Doll.SortModifier.Chain);
        link.Drop.ChangeChainState(Doll.ChainStates.NoChain);
        if (link.Node != null)
            Destroy(link.Node.gameObject);
        if (link.Connector != null)
            Destroy(link.Connector.gameObject);
    }

    protected void Update()
    {
        // Update live links
        for (int i = 0; i < links.Count; i++)
            UpdateLinkedDrop(i);
    }

    /// <summary>
    /// The connector sits at the midpoint between this drop and the next, rotated by atan2 of the
    /// gap. Its x scale is distance / (2 × extents.x), which is distance divided by the sprite
    /// width, so it spans the gap exactly. Example: a sprite 1 unit wide with a distance of 2 gives
    /// a scale of 2. For the head, both ends are the same drop, so its connector has zero length.
    /// </summary>
    private void UpdateLinkedDrop(int index)
    {
        Link link = links[index];

        Vector2 fromPosition = link.Drop.transform.position;
        Vector2 toPosition;
        if (index < links.Count - 1)
        {
            toPosition = links[index + 1].Drop.Transform.position;
        }
        else
        {
            toPosition = link.Drop.transform.position;
        }

        link.Node.transform.SetLocalXY(fromPosition);

        Vector2 delta = toPosition - fromPosition;
        link.Connector.transform.SetLocalXY(Vector2.Lerp(fromPosition, toPosition, 0.5f));
        link.Connector.transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);

        var connectorBounds = link.Connector.sprite.bounds;
        link.Connector.transform.localScale = new Vector3(
            Vector2.Distance(fromPosition, toPosition) / connectorBounds.extents.x * 0.5f,
            connectorThickness / connectorBounds.extents.y * 0.5f,
            1);
    }

    /// <summary>
    /// Stores the pointer and refreshes the head link straight away.
    /// </summary>
    public void MovePointerPosition(Vector2 pointerPosition)
    {
        this.pointerPosition = pointerPosition;
        if (links.Count > 0)
            UpdateLinkedDrop(links.Count - 1);
    }

    private void PlayLinkSound(int linkIndex)
    {
        if (linkSounds.Length > 0)
        {
            // Sounds cycle with link index. Example: with 3 clips, link index 4 plays clip 1.
            int linkSoundIndex = linkIndex % linkSounds.Length;
            SoundPlayer.Play(linkSounds[linkSoundIndex]);
        }
    }

    /// <summary>
    /// Maps chain length to a coin bonus. Lengths 4, 5–6, 7–9, 10–13, 14–29 and 30 or more give 1,
    /// 2, 3, 8, 10 and 12. UpdateEarntCoins stores 0 for shorter chains, which gives no bonus.
    /// </summary>
    public struct Coins
    {
        public int Length;

        public int Bonus
        {
            get
            {
                if (Length >= 30) return 12;
                else if (Length >= 14) return 10;
                else if (Length >= 10) return 8;
                else if (Length >= 7) return 3;
                else if (Length > 4) return 2;
                else if (Length == 4) return 1;
                else return 0;
            }
        }
    }
}
