/*
 * Gives an assist a serialized array of per-level settings. Any level index is clamped into the
 * array's range, and the assist's cooldown comes from the chosen entry.
 */
using UnityEngine;

public abstract class BasicAssist<LevelDataTy> : Assist
    where LevelDataTy : BasicAssistLevel
{
    [SerializeField] private LevelDataTy[] levelDatas;

    public LevelDataTy GetLevelData(int levelIndex)
    {
        // Out-of-range indices fall back to the nearest end. With three entries, -1 gives entry 0
        // and 5 gives entry 2. An empty array throws.
        return levelDatas[Mathf.Clamp(levelIndex, 0, levelDatas.Length - 1)];
    }

    public LevelDataTy CurrentLevel => GetLevelData(LevelIndex);

    public override float CooldownDuration => GetLevelData(LevelIndex).CooldownDuration;
}
