/*
 * Fills a title-screen quest panel with the description, a progress bar snapped to the current
 * progress, and the reward. Change takes an optional status to show instead of the quest's own.
 * AnimateTo hands back the bar's animation for a caller to run.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Displays a quest, including status, progress, and reward. Used on both the daily and mainline quest displays on the title screen.
/// </summary>
public class QuestView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private GameObject skipContainer;

    [SerializeField]
    private BasicButton skipButton;

    [SerializeField]
    private ProgressBar progressBar;

    [SerializeField]
    private EconomyAmountStatus rewardStatus;

    public void Change(Quest quest, QuestStatus? questStatus, bool isSlotSkippable)
    {
        description.text = quest.GetDescription();

        // The skip container is optional, so panels without one skip this step.
        if (skipContainer != null)
        {
            skipContainer.gameObject.SetActive(isSlotSkippable);
        }

        var status = questStatus != null ? questStatus.Value : quest.Status;
        // Reach-level quests never show less than their initial progress. For example, with
        // initial progress 5 and a status of 2, the bar snaps at 5.
        if (quest is ReachLevelQuest && status.Progress < quest.GetInitialProgress())
        {
            status.Progress = quest.GetInitialProgress();
        }

        progressBar.Snap(status.Progress, quest.TargetAmount);
        rewardStatus.Change(quest.Reward);
    }

    /// <summary>
    /// Returns the enumerator without starting it, so the caller must run it as a coroutine.
    /// </summary>
    public IEnumerator AnimateTo(QuestStatus questStatus, float duration)
    {
        return progressBar.AnimateTo(questStatus.Progress, duration);
    }
}
