/*
 * Chooses and persists quest instances. Daily quests are drawn at random from the pool of the
 * season matching the current day, and mainline quests are taken in order by campaign progress. A
 * new quest saves its asset name under the instance id. Loading reads that name back and finds the
 * matching asset, so the stored name and the asset names must stay in step. The loaded or created
 * clone then reads or writes its own fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ScoreQuest", menuName = "Chef Club/Quest Pool", order = 1000)]
public class QuestPool
  : ScriptableObject
{
  [Serializable]
  public class DailyQuestSeason
  {
    public Quest[] Pool;
    /// <summary>
    /// Last day of the season, exclusive. A value of 0 or less means the season has no end.
    /// </summary>
    public int EndDay;
  }

  [SerializeField] private DailyQuestSeason[] dailyQuestSeasons;

  [SerializeField] private Quest[] mainlineQuests;
  /// <summary>
  /// Number of quests at the end of the mainline list that repeat in a cycle once the list has been
  /// passed.
  /// </summary>
  [SerializeField] private int mainlineQuestTailLength;

  private static Quest LoadQuest(string instanceId, Quest questPrefab, Persistence.ISave save)
  {
    var result = questPrefab.Create(instanceId);
    result.Load(save);
    return result;
  }

  private static Quest SaveNewQuest(string instanceId, Quest questPrefab, Persistence.ISave save)
  {
    save.SetString(Quest.GetKeyForInstanceId(Quest.PrefabNameFormat, instanceId), questPrefab.name);
    var result = questPrefab.Create(instanceId);
    result.Save(save);
    return result;
  }

  /// <summary>
  /// Searches every season's pool in order and returns the first asset with the given name, or null
  /// if none matches.
  /// </summary>
  public Quest GetDailyQuestPrefab(string name)
  {
    for (int i = 0; i < this.dailyQuestSeasons.Length; ++i)
    {
      var season = this.dailyQuestSeasons[i];
      for (int j = 0; j < season.Pool.Length; ++j)
      {
        var quest = season.Pool[j];

        if (quest.name == name)
        {
          return quest;
        }
      }
    }
    return null;
  }

  private Quest GetRandomDailyQuestPrefab(Quest current, int currentDay)
  {
    int seasonIndex = 0;
    // Takes the first season whose end day is unset or later than the current day. If no earlier
    // season matches, the last season is used. With end days of 7, 14 and 0, day 10 picks the
    // second season and day 20 picks the third.
    for (; seasonIndex < this.dailyQuestSeasons.Length - 1; ++seasonIndex)
    {
      var season = this.dailyQuestSeasons[seasonIndex];
      if (season.EndDay <= 0 || season.EndDay > currentDay)
        break;
    }

    var selectedSeason = this.dailyQuestSeasons[seasonIndex];

    var candidates = new List<Quest>();
    foreach (var q in selectedSeason.Pool)
    {
      // Leaves out the current quest's type so that a reroll changes it. If that empties the list,
      // as with a pool holding only the current quest, the whole pool is used instead.
      if (current != null && q.name == current.name)
        continue;

      candidates.Add(q);
    }
    if (candidates.Count == 0)
      candidates.AddRange(selectedSeason.Pool);

    return candidates[UnityEngine.Random.Range(0, candidates.Count)];
  }

  public Quest LoadDailyQuest(string instanceId, Persistence.ISave save)
  {
    // Returns null when no name is stored for the id or when the name matches no daily asset.
    // Callers presumably create a new quest in that case.
    var name = Persistence.GetString(Quest.GetKeyForInstanceId(Quest.PrefabNameFormat, instanceId), string.Empty);
    if (string.IsNullOrEmpty(name))
      return null;

    var questPrefab = this.GetDailyQuestPrefab(name);
    if (!questPrefab)
      return null;

    return LoadQuest(instanceId, questPrefab, save);
  }

  public Quest CreateNewDailyQuest(string instanceId, bool avoidSameType, int currentDay, Persistence.ISave save)
  {
    Quest current = null;
    if (avoidSameType)
    {
      // The name stored under this id is read before it is overwritten, so the previous daily
      // quest's type can be left out of the draw.
      var name = Persistence.GetString(Quest.GetKeyForInstanceId(Quest.PrefabNameFormat, instanceId), string.Empty);
      if (!string.IsNullOrEmpty(name))
        current = this.GetDailyQuestPrefab(name);
    }

    var questPrefab = this.GetRandomDailyQuestPrefab(current, currentDay);

    return SaveNewQuest(instanceId, questPrefab, save);
  }


  private Quest GetMainlineQuestPrefab(int campaignProgress)
  {
    int i;
    // Below the list length, progress indexes the list directly. Past it, the last tail-length
    // quests repeat. With 10 quests and a tail of 3, progress 10, 11, 12 and 13 map to indices 7,
    // 8, 9 and 7.
    if (campaignProgress < this.mainlineQuests.Length)
    {
      i = campaignProgress;
    }
    else
    {
      int startTailShift = campaignProgress - this.mainlineQuests.Length;
      i = this.mainlineQuests.Length - this.mainlineQuestTailLength + startTailShift % this.mainlineQuestTailLength;
    }
    return this.mainlineQuests[i];
  }

  public Quest LoadMainlineQuest(string instanceId, int campaignProgress, Persistence.ISave save)
  {
    // The stored name must match the quest that campaign progress now selects. Otherwise null is
    // returned and the saved state is not used.
    var name = Persistence.GetString(Quest.GetKeyForInstanceId(Quest.PrefabNameFormat, instanceId), string.Empty);

    var questPrefab = this.GetMainlineQuestPrefab(campaignProgress);
    if (questPrefab.name != name)
      return null;

    return LoadQuest(instanceId, questPrefab, save);
  }

  public Quest CreateNewMainlineQuest(string instanceId, int campaignProgress, Persistence.ISave save)
  {
    var questPrefab = this.GetMainlineQuestPrefab(campaignProgress);
    return SaveNewQuest(instanceId, questPrefab, save);
  }
}
