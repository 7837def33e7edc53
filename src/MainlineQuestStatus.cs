/*
 * Shows the mainline quest's description, progress and reward, and offers a gem-paid skip.
 * ChangeQuest moves the quest event subscriptions to the new quest and redraws everything.
 * Progress and claim events then redraw only the progress and reward. OnSkipClicked asks the
 * market to skip the quest: on success the economy counters animate, and on failure the gem
 * counter warns and the gem purchase page opens.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the state of the mainline quest and lets the player skip it with gems.
/// </summary>
public class MainlineQuestStatus : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private TextMeshProUGUI progressText;

    [SerializeField]
    private ProgressBar progressBar;
    
    [SerializeField]
    private EconomyAmountStatus rewardStatus;

    private Quest quest;

    public void ChangeQuest(Quest quest)
    {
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

    private void UpdateProgress()
    {
        if (quest.IsRewardClaimed)
        {
            progressText.text = "Complete";
            // A claimed quest snaps the bar full (1 of 1) whatever its stored progress, and hides
            // the reward.
            progressBar.Snap(1, 1);
            rewardStatus.gameObject.SetActive(false);
        }
        else
        {
            progressText.text = quest.Progress + " / " + quest.TargetAmount;
            // For example, progress 2 with target 4 shows "2 / 4" and snaps the bar half full.
            progressBar.Snap(quest.Progress, quest.TargetAmount);
            rewardStatus.gameObject.SetActive(true);
            rewardStatus.Change(quest.Reward);
        }
    }

    public void OnSkipClicked()
    {
        // The outcome is known only through WasSuccessful, and a failure is treated as not having
        // enough gems.
        var result = Market.Shared.AttemptSkipMainlineQuest();
        if (result.WasSuccessful)
        {
            MenuController.Shared.AnimateEconomyUpdate();
        }
        else
        {
            MenuController.Shared.GemCounter.Warn();
            BuyDialog.Shared.Show(BuyDialog.Pages.Gems);
        }
    }
}
