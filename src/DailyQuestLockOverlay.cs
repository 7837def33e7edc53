using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the overlay image and extra objects only while the tutorial reports the daily quest as
/// locked, re-checking the flag every frame.
/// </summary>
public class DailyQuestLockOverlay : MonoBehaviour
{
    [SerializeField]
    private Image overlayImage;

    /// <summary>
    /// Additional game objects to toggle active state based on the locked state of the daily quest.
    /// </summary>
    [SerializeField]
    private GameObject[] additionalObjects;

    protected void OnEnable()
    {
        UpdateVisuals();
    }

    protected void Update()
    {
        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        // The "== true" comparison is kept so the line also compiles if the flag is a nullable
        // bool, where null counts as unlocked.
        bool newState = Tutorial.State.IsDailyQuestLocked == true;
        overlayImage.enabled = newState;

        for (int i = 0; i < additionalObjects.Length; i++)
        {
            additionalObjects[i].SetActive(newState);
        }
    }
}
