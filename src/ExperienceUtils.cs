using UnityEngine;
using System.Collections.Generic;

public static class ExperienceUtils
{
	public delegate int GetExperienceRequiredDelegate(int levelIndex);
	
	/// <summary>
	/// Adds gainAmount across as many levels as it covers, updating experience and levelIndex in
	/// place. The result holds one entry per level touched; experience beyond the cap is reported
	/// as wasted.
	/// </summary>
	public static ExperienceGainResult GainExperience(
		int gainAmount,
		ref int experience,
		ref int levelIndex,
		int levelIndexMax,
		GetExperienceRequiredDelegate getExperienceRequired)
	{
		int runningAmount = gainAmount;
		List<int> experienceGainedPerLevel = new List<int>();

		while (true)
		{
			if (levelIndex >= levelIndexMax)
			{
				// level was capped
				runningAmount += experience;
				experience = 0;
				experienceGainedPerLevel.Add(0);
				break;
			}

			// see if we can gain X experience without levelling up
			int experienceRequired = getExperienceRequired(levelIndex);
			int experienceToNextLevel = experienceRequired - experience;

			// there shouldn't be negative experience required to level up, this is an issue with mofified character authoring data
			int experienceToNextLevelClamped = Mathf.Max(experienceToNextLevel, 0);
			
			// Equality levels up, so an exact amount leaves experience at 0 on the next level.
			if (runningAmount < experienceToNextLevelClamped)
			{
				// no levelling up!
				experience += runningAmount;
				experienceGainedPerLevel.Add(runningAmount);
				runningAmount = 0;
				break;
			}
			else
			{
				// NOW WE ARE LEVELLING UP!
				experience = 0;
				levelIndex++;
				// Example: 0 of 100 with 250 gained and no cap yields entries 100, 100, 50 and two
				// levels gained.
				runningAmount -= experienceToNextLevelClamped;
				experienceGainedPerLevel.Add(experienceToNextLevelClamped);
			}
		}

		bool didHitCap = levelIndex >= levelIndexMax;
		int wastedExperience = runningAmount;

		return new ExperienceGainResult(
			experienceGainedPerLevel.ToArray(),
			didHitCap,
			wastedExperience);
	}
}
