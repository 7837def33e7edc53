/*
 * Shows one daily quest's description, progress and reward, plus a countdown to the end of the
 * day. ChangeQuest moves the ProgressGained and RewardClaimed subscriptions from the old quest to
 * the new one, then refreshes every field at once. After that, quest events redraw only the
 * progress and reward, and the player's daily timer event redraws only the countdown. OnDestroy
 * drops both kinds of subscription, passing null to ChangeQuest for the quest's.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the state of the daily quest.
/// </summary>
public class DailyQuestStatus : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private TextMeshProUGUI progressText;

    [SerializeField]
    private Slider progressSlider;

    [SerializeField]
    private TextMeshProUGUI timerText;

    [SerializeField]
    private EconomyAmountStatus rewardStatus;

    private Quest quest;

    /// <summary>
    /// The timer subscription is removed in OnDestroy, with the quest's.
    /// </summary>
    protected void Start()
    {
        Player.Shared.DailyTimerTicked += OnTimerTicked;
    }

    protected void OnDestroy()
    {
        Player.Shared.DailyTimerTicked -= OnTimerTicked;
        ChangeQuest(null);
    }

    public void ChangeQuest(Quest quest)
    {
        // Passing the quest already shown returns early, so its handlers are never added twice.
        if (this.quest == quest)
        {
            return;
        }

        if (this.quest)
        {
            this.quest.ProgressGained -= OnProgressGained;
            this.quest.RewardClaimed -= OnRewardsClaimed;
        }

        this.quest = quest;
        if (quest)
        {
            quest.ProgressGained += OnProgressGained;
            quest.RewardClaimed += OnRewardsClaimed;
            descriptionText.text = quest.GetDescription();
            UpdateProgress();
            // Fills the countdown now instead of leaving it blank until the next timer tick.
            OnTimerTicked(Player.Shared.GetTimeLeftInDay(DateTime.Now));
        }
    }

    private void OnProgressGained(int progress)
    {
        UpdateProgress();
    }

    private void OnRewardsClaimed()
    {
        UpdateProgress();
    }

    private void OnTimerTicked(int timeLeftInDay)
    {
        timerText.text = Formatting.FormatLongTimer(timeLeftInDay, Formatting.LongElementCount);
    }

    /// <summary>
    /// Runs only while a quest is set, because it is called from ChangeQuest and from the current
    /// quest's own events.
    /// </summary>
    private void UpdateProgress()
    {
        if (quest.IsRewardClaimed)
        {
            progressText.text = "Complete";
            // The range is set before the value, so the value is not held inside the old range.
            // For example, progress 3 of target 5 shows "3 / 5" with the slider at 3 on a 0..5
            // range.
            progressSlider.minValue = 0;
            progressSlider.maxValue = 1;
            progressSlider.value = 1;
            rewardStatus.gameObject.SetActive(false);
        }
        else
        {
            progressText.text = quest.Progress + " / " + quest.TargetAmount;
            progressSlider.minValue = 0;
            progressSlider.maxValue = quest.TargetAmount;
            progressSlider.value = quest.Progress;
            rewardStatus.gameObject.SetActive(true);
            rewardStatus.Change(quest.Reward);
        }
    }
}
