/*
 * Holds the ordered list of characters chosen for play, capped by a member limit that grows with
 * the player's unlocked bonus slots. The selection is stored between sessions as a comma-separated
 * list of character asset names under one persistence key. Start reads that list back and drops
 * unknown or unowned names. Every method that changes the list calls Commit to rewrite it before
 * raising TeamMemberUpdated with the affected index. Awake only registers the singleton and
 * creates the list; Player is first read in Start.
 */
using UnityEngine;
using System.Collections.Generic;


public class Team : Singleton<Team>
{
    public enum TeamMemberUpdateModes
    {
        Replaced,
        Removed,
        SwappedDirect,
        SwappedIndirect
    }


    public delegate void TeamMemberUpdatedDelegate(int memberIndex, TeamMemberUpdateModes mode);
    
    public delegate void MemberLimitRaisedDelegate(int memberLimit);
    

    public event TeamMemberUpdatedDelegate TeamMemberUpdated;
    
    public event MemberLimitRaisedDelegate MemberLimitRaised;

    
    const string KeyPrefix = "Team.";
    const string SelectionKey = KeyPrefix + "Selection";


    [SerializeField]
    int baseMemberLimit;


    /// <summary>
    /// Equals the base limit alone after Awake; Start and OnBonusSlotUnlocked add
    /// Player.BonusSlotsUnlocked to it.
    /// </summary>
    int memberLimit;


    List<Character> members;

    
    #region computed properties

    public int MemberLimit
    {
        get { return memberLimit; }
    }

    #endregion


    [SerializeField]
    TeamSelectionMenu teamSelectionView;

    
    protected void Awake()
    {
        Register();
        memberLimit = baseMemberLimit;
        members = new List<Character>();
    }


    protected void Start()
    {
        memberLimit = baseMemberLimit + Player.Shared.BonusSlotsUnlocked;
        Player.Shared.BonusSlotUnlocked += OnBonusSlotUnlocked;

        bool needsCommit = false;
        string text = Persistence.GetString(SelectionKey, string.Empty);
        string[] names = text.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
        // Loading stops once the list reaches memberLimit, so surplus saved names are ignored and
        // do not trigger a rewrite.
        for (int i = 0; members.Count < memberLimit && i < names.Length; i++)
        {
            Character member = Shopdex.Main.GetCharacter(names[i]);
            // A name with no matching character, or one that is not owned, is skipped and forces a
            // Commit. Example: saved "a,b,c" where b is unowned loads a and c and saves "a,c".
            if (member == null)
            {
                needsCommit = true;
                continue;
            }

            CharacterRecord record = Player.Shared.GetRecord(member);
            if (!record.IsOwned)
            {
                needsCommit = true;
                continue;
            }

            members.Add(member);
        }
        
        if (needsCommit)
        {
            Commit();
        }
    }

    protected void OnDestroy()
    {
        Player.Shared.BonusSlotUnlocked -= OnBonusSlotUnlocked;
    }


    void OnBonusSlotUnlocked()
    {
        memberLimit = baseMemberLimit + Player.Shared.BonusSlotsUnlocked;
        if (MemberLimitRaised != null)
        {
            MemberLimitRaised(memberLimit);
        }
    }    


    /// <summary>
    /// Appends without checking memberLimit or duplicates. The event reports the new last index
    /// with mode Replaced.
    /// </summary>
    public void AddMember(Character member)
    {
        members.Add(member);
        Commit();
        if (TeamMemberUpdated != null)
        {
            TeamMemberUpdated(members.Count - 1, TeamMemberUpdateModes.Replaced);
        }
    }


    /// <summary>
    /// An index equal to Count appends instead of replacing, while a larger index makes List.Insert
    /// throw. The outgoing character's doll and portraits are unloaded before it is removed.
    /// </summary>
    public void ReplaceMember(int index, Character member)
    {
        if (index < members.Count)
        {
            Character character = members[index];
            character.UnloadDoll();
            character.UnloadPortraits();

            members.RemoveAt(index);
        }

        members.Insert(index, member);
        Commit();
        if (TeamMemberUpdated != null)
        {
            TeamMemberUpdated(index, TeamMemberUpdateModes.Replaced);
        }
    }


    public void RemoveMember(int index)
    {
        Character character = members[index];
        character.UnloadDoll();
        character.UnloadPortraits();

        members.RemoveAt(index);
        Commit();
        if (TeamMemberUpdated != null)
        {
            TeamMemberUpdated(index, TeamMemberUpdateModes.Removed);
        }
    }


    /// <summary>
    /// Saves once, then raises two events: SwappedDirect for the first index and SwappedIndirect
    /// for the second.
    /// </summary>
    public void SwapMembers(int indexDirect, int indexIndirect)
    {
        Character member = members[indexDirect];
        members[indexDirect] = members[indexIndirect];
        members[indexIndirect] = member;

        Commit();
        if (TeamMemberUpdated != null)
        {
            TeamMemberUpdated(indexDirect, TeamMemberUpdateModes.SwappedDirect);
        }

        if (TeamMemberUpdated != null)
        {
            TeamMemberUpdated(indexIndirect, TeamMemberUpdateModes.SwappedIndirect);
        }
    }


    /// <summary>
    /// Listeners get a Removed event for each former index from 0 upward, after the list is already
    /// empty and saved.
    /// </summary>
    public void Clear()
    {
        int count = members.Count;
        members.Clear();
        Commit();
        for (int i = 0; i < count; i++)
        {
            if (TeamMemberUpdated != null)
            {
                TeamMemberUpdated(i, TeamMemberUpdateModes.Removed);
            }
        }
    }


    /// <summary>
    /// Joins the members' object names with commas, the same format Start splits, inside a save
    /// scope that the using block disposes.
    /// </summary>
    void Commit()
    {
        using (Persistence.ISave save = Persistence.BeginSave())
        {
            List<string> text = new List<string>();
            for (int i = 0; i < members.Count; i++)
            {
                Character member = members[i];
                text.Add(member.name);
            }

            save.SetString(SelectionKey, string.Join(",", text.ToArray()));
        }
    }


    #region properties

    public int MemberCount
    {
        get { return members.Count; }
    }

    #endregion


    public Character GetMember(int index)
    {
        return members[index];
    }


    /// <summary>
    /// Overwrites positions 0 to chars.Length - 1 in place with no save and no events, and calls
    /// CycleAssist once per assigned member. chars must not be longer than the current list.
    /// </summary>
    public void SetMembers(Character[]chars)
    {
        for (int i = 0; i < chars.Length; i++)
        {
            members[i] = chars[i];
            Play.Shared.CycleAssist();
        }
       
    }


    /// <summary>
    /// Returns a copy, so changing the array leaves the team unchanged.
    /// </summary>
    public Character[] GetMembers()
    {
        return members.ToArray();
    }
    

    public bool Contains(Character member)
    {
        for (int i = 0; i < members.Count; i++)
        {
            if (members[i] == member)
            {
                return true;
            }
        }

        return false;
    }
}
