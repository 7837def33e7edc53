/*
 * Immutable record of one experience gain: the amount added at each level, whether the level cap
 * was hit, and the amount wasted past it.
 */
using UnityEngine;

[System.Serializable]
public class ExperienceGainResult
{
    [SerializeField]
	private int[] experienceGainedPerLevel;
    [SerializeField]
	private bool didHitCap;
    [SerializeField]
	private int levelsGained;
    [SerializeField]
	private int experienceGained;
    [SerializeField]
	private int experienceWasted;

	public ExperienceGainResult(int[] experienceGainedPerLevel, bool didHitCap, int experienceWasted)
	{
		this.experienceGainedPerLevel = experienceGainedPerLevel;
		this.didHitCap = didHitCap;
		// The array holds one entry for the starting level plus one per level gained. Example:
		// [30, 50, 10] gives 2 levels and 90 experience; an empty array gives -1 levels.
		this.levelsGained = experienceGainedPerLevel.Length - 1;
		for (int i = 0; i < experienceGainedPerLevel.Length; i++)
		{
			this.experienceGained += experienceGainedPerLevel[i];
		}
		this.experienceWasted = experienceWasted;
	}

	public int[] ExperienceGainedPerLevel
	{
		get
		{
			return experienceGainedPerLevel;
		}
	}

	public bool DidHitCap
	{
		get
		{
			return didHitCap;
		}
	}

	public int LevelsGained
	{
		get
		{
			return levelsGained;
		}
	}

	public int ExperienceGained
	{
		get
		{
			return experienceGained;
		}
	}

	public int ExperienceWasted
	{
		get
		{
			return experienceWasted;
		}
	}

	public bool DidChange
	{
		get
		{
			// False only when no level was gained and no experience was added.
			return levelsGained != 0 || experienceGained != 0;
		}
	}
}
