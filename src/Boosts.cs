/*
 * Keeps the catalog of boosts and which ones are switched on for the next run. Each lookup casts a
 * BoostNames value to an int and uses it as an index into the inspector-set records array, so the
 * array order must match the enum order. ChangeState is the one method here that flips a record's
 * state; it recomputes the cached TotalCost before raising BoostDidChangeState, so listeners read
 * an up-to-date cost. The other fields are tuning values exposed as read-only properties, plus a
 * weighted table for random coin bonuses.
 */
using UnityEngine;
using System;


public class Boosts : Singleton<Boosts>
{
    public delegate void BoostDidChangeStateDelegate(BoostNames name, bool state);


    [Serializable]
    public class BoostRecord
    {
        [SerializeField]
        string description;

        [SerializeField]
        int coinCost;

        [SerializeField]
        int requiredLevelIndex;

        /// <summary>
        /// Has no SerializeField, so it is not part of the inspector data and starts false at
        /// runtime.
        /// </summary>
        bool state;


        public string Description
        {
            get { return description; }
        }

        public int CoinCost
        {
            get { return coinCost; }
        }

        public int RequiredLevelIndex
        {
            get { return requiredLevelIndex; }
        }

        public bool State
        {
            get { return state; }
            set { state = value; }
        }
    }


    [Serializable]
    public struct CoinBonusRange
    {
        public float value;

        public float probability;
    }

    /// <summary>
    /// Clear walks indices 0 to 5 and casts each one to BoostNames, so this must equal the number
    /// of boosts.
    /// </summary>
    public const int BoostNameCount = 6;


    public event BoostDidChangeStateDelegate BoostDidChangeState;
    

    [SerializeField]
    int moreScorePer100;

    [SerializeField]
    int moreCoinsPer100;

    [SerializeField]
    int moreExperiencePer100;

    [SerializeField]
    int moreTimeAmount;

    [SerializeField]
    int moreHatsChainLengthModifier;

    [SerializeField]
    int moreAssistsPer100;

    bool fourCallarixInBowl;

    [SerializeField]
    CoinBonusRange[] coinBonus;

    [SerializeField]
    BoostRecord[] records;

    /// <summary>
    /// Sum of CoinCost over every enabled record, rebuilt from scratch by RecalculateCost.
    /// </summary>
    int totalCost =0;


    #region properties

    public int MoreScorePer100
    {
        get { return moreScorePer100; }
    }


    public int MoreCoinsPer100
    {
        get { return moreCoinsPer100; }
    }


    public int MoreExperiencePer100
    {
        get { return moreExperiencePer100; }
    }


    public int MoreTimeAmount
    {
        get { return moreTimeAmount; }
    }

    
    public int MoreHatsChainLengthModifier
    {
        get { return moreHatsChainLengthModifier; }
    }


    public int MoreAssistsPer100
    {
        get { return moreAssistsPer100; }
    }

    
    public bool FourCallarixInBowl
    {
        get { return fourCallarixInBowl; }
    }

    
    #endregion


    protected void Awake()
    {
        Register();
    }


    public string GetDescription(BoostNames name)
    {
        int index = (int) name;
        BoostRecord record = records[index];
        return record.Description;
    }
    
    
    public int GetCoinCost(BoostNames name)
    {
        int index = (int) name;
        BoostRecord record = records[index];
        return record.CoinCost;
    }
  
        public bool GetState(BoostNames name)
    {
        int index = (int) name;
        BoostRecord record = records[index];
        return record.State;
    }


    /// <summary>
    /// Does nothing when the record already has the requested state, so repeated calls neither
    /// recalculate nor fire the event. Example: enabling a boost costing 50 while one costing 30 is
    /// on makes TotalCost 80 before listeners hear about it.
    /// </summary>
    public void ChangeState(BoostNames name, bool state)
    {        
        int index = (int) name;
        BoostRecord record = records[index];
        if (record.State != state)
        {
            record.State = state;
            RecalculateCost();
            if (BoostDidChangeState != null)
            {
                BoostDidChangeState(name, state);
            }
        }
    }


    /// <summary>
    /// Returns false while no Player is registered. Otherwise a level index of 3 meets a
    /// requirement of 3.
    /// </summary>
    public bool IsAvailable(BoostNames name)
    {
        if (Player.Shared == null)
        {
            return false;
        }

        int index = (int) name;
        BoostRecord record = records[index];
        return Player.Shared.AccountLevelIndex >= record.RequiredLevelIndex;
    }


    public int TotalCost
    {
        get { return totalCost; }
    }


    void RecalculateCost()
    {
        totalCost = 0;
        for (int i = 0; i < records.Length; i++)
        {
            BoostRecord record = records[i];
            if (record.State)
            {
                totalCost += record.CoinCost;
            }
        }
    }


    public int GetRequiredLevelIndex(BoostNames boostName)
    {
        int index = (int) boostName;
        BoostRecord record = records[index];
        return record.RequiredLevelIndex;
    }

    
    /// <summary>
    /// Picks one CoinBonusRange, using its probability field as the weight, and returns that
    /// entry's value.
    /// </summary>
    public float CalculateCoinBonus()
    {
        Func<CoinBonusRange, float> weightGetter = delegate(CoinBonusRange record)
        {
            return record.probability;
        };



        CoinBonusRange chance = RandomUtils.PickRandomWeighted(coinBonus, weightGetter);        
        return chance.value;
    }


    /// <summary>
    /// Goes through ChangeState, so TotalCost is recalculated and an event fires only for boosts
    /// that were on.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < BoostNameCount; i++)
        {
            ChangeState((BoostNames) i, false);
        }
    }
}
