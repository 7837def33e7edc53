using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayRecord
{
    /// <summary>
    /// Internal use only.
    /// </summary>
    public PlayRecord(Character[] teamMembers)
    {
        this.chains = new ChainRecord();
        this.teamMembers = teamMembers;
        // One counter per team member, so NotifyAssistUsed indexes must stay below the team size
        // given here.
        this.assistsUsed = new int[teamMembers.Length];
        this.bubblesPopped = 0;
        this.didExtendTime = false;
    }

    /// <summary>
    /// The number of characters in the team.
    /// </summary>
    public int TeamMemberCount { get { return teamMembers.Length; } }

    /// <summary>
    /// Gets the character of a team member at a particular index.
    /// </summary>
    /// <param name="teamMemberIndex">A team member index. Must be 0 (inclusive) to <see cref="PlayRecord.TeamMemberCount"> (exclusive).</param>
    /// <returns></returns>
    public Character GetTeamMember(int teamMemberIndex)
    {
        // Bounds are checked against assistsUsed, which is always created with the same length as
        // teamMembers.
        if (teamMemberIndex >= 0 && teamMemberIndex < assistsUsed.Length)
        {
            return teamMembers[teamMemberIndex];
        }
        else
        {
            // An out-of-range index returns null rather than throwing; callers must handle a
            // missing member.
            return null;
        }
    }

    /// <summary>
    /// The length of the play, in seconds.
    /// </summary>
    public float PlayDuration { get { return playDuration; } }

    /// <summary>
    /// The final score.
    /// </summary>
    public int Score { get { return score; } }

    /// <summary>
    /// Chain-related (drop-releasing) records.
    /// </summary>
    public ChainRecord Chains { get { return chains; } }

    /// <summary>
    /// The number of times a team member's assist ability was used.
    /// </summary>
    /// <param name="teamMemberIndex">A team member index. Must be 0 (inclusive) to <see cref="PlayRecord.TeamMemberCount"> (exclusive).</param>
    /// <returns></returns>
    public int GetAssistsUsed(int teamMemberIndex)
    {
        if(teamMemberIndex >= 0 && teamMemberIndex < assistsUsed.Length)
        {
            return assistsUsed[teamMemberIndex];
        }
        else
        {
            // Out-of-range indexes count as zero uses instead of throwing.
            return 0;
        }
    }
    
    /// <summary>
    /// The number of times all team member's assist abilities were used.
    /// </summary>
    public int TotalAssistsUsed
    {
        get
        {
            int total = 0;

            for(int i = 0; i < assistsUsed.Length; ++i)
            {
                total += assistsUsed[i];
            }

            return total;
        }
    }

    /// <summary>
    /// The number of bubbles destroyed.
    /// </summary>
    public int BubblesPopped { get { return bubblesPopped; } }

    /// <summary>
    /// Determines if the clock was extended during the game.
    /// </summary>
    public bool DidExtendTime { get { return didExtendTime; } }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public void NotifyAssistUsed(int teamMemberIndex)
    {
        // Unlike GetAssistsUsed, this does not check the index, so an out-of-range index throws.
        assistsUsed[teamMemberIndex]++;
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public void NotifyBubblePopped()
    {
        bubblesPopped++;
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public void NotifyTimeExtended()
    {
        didExtendTime = true;
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public void Finish(float playDuration, int score)
    {
        // Duration and score stay at zero until Finish is called, so read them only after the play
        // ends.
        this.playDuration = playDuration;
        this.score = score;
    }

    private Character[] teamMembers;
    private float playDuration;
    private int score;
    private ChainRecord chains;
    private int[] assistsUsed;
    private int bubblesPopped;
    private bool didExtendTime;   
}

[Serializable]
public class ChainRecord
{
    /// <summary>
    /// Internal use only.
    /// </summary>
    public ChainRecord()
    {
        chainsByLength = new List<int>();
        dropsMatched = 0;
    }

    /// <summary>
    /// The longest completed chain.
    /// </summary>
    public int LongestChain
    {
        // Index n holds the count of chains of length n, so the list length minus one is the
        // longest length recorded; with no chains this returns -1.
        get
        {
            // return the length of the last (longest) entry in the list
            return chainsByLength.Count - 1;
        }
    }

    /// <summary>
    /// The number of times a chain of a particular length was completed.
    /// </summary>
    /// <param name="length">The chain length.</param>
    /// <returns></returns>
    public int GetChainsWithLength(int length)
    {
        // Lengths beyond the longest recorded chain return zero instead of throwing.
        return (chainsByLength.Count > length) ? chainsByLength[length] : 0;
    }

    /// <summary>
    /// The number of drops that have been matched.
    /// </summary>
    public int DropsMatched { get { return dropsMatched; } }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public void RecordChain(int length)
    {
        // expand the list if it is too short;
        // the length of the list should be the longest chain + 1
        while (chainsByLength.Count <= length)
        {
            // Padding with zeros keeps every index equal to its chain length. Recording a length
            // of 5 into an empty list gives six entries, and only index 5 is then incremented.
            chainsByLength.Add(0);
        }

        // update the entry at the corresponding chain length index
        chainsByLength[length]++;

        // update the number of matched drops
        dropsMatched += length;
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public void NotifyUnchainedMatches(int count)
    {
        // These matches add to DropsMatched but are never counted in chainsByLength.
        dropsMatched += count;
    }

    private List<int> chainsByLength;
    private int dropsMatched;
}
