/*
 * Drives a level and experience bar: Snap and SnapToMax set it instantly, while the AnimateTo
 * coroutine replays a gain level by level. It fills one segment per level, fires level-up effects
 * and a callback between segments, and ends at MAX if the cap was hit. The slider holds either raw
 * experience over the level requirement or a 0 to 1 fraction, and the percent label is clamped to
 * 0 to 99, so a full bar never reads 100%.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ExperienceBar : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private TextMeshProUGUI levelNumber;
    [SerializeField]
    private TextMeshProUGUI experienceNumber;
    [SerializeField]
    private Slider experienceSlider;
    [SerializeField]
    private ParticleSystem experienceBurnParticles;
    [SerializeField]
    private ParticleSystem levelUpParticles;
    [SerializeField]
    private AudioClip barFillSound;
    [SerializeField]
    private AudioClip levelUpSound;
    [SerializeField]
    private TextBumpAnimation.Config textBumpAnimationConfig;
    private TextBumpAnimation textBumpAnimation;
    private int levelIndex;
    private int current;

    #endregion

    #region Properties

    public Transform LevelNumberPivot { get { return this.levelNumber.transform; } }

    #endregion

    #region Functions

    protected void Start()
    {
    }
    /// <summary>
    /// Cancels a running bump animation so that it does not outlive the disabled bar.
    /// </summary>
    protected void OnDisable()
    {
        if (textBumpAnimation != null)
            textBumpAnimation.Cancel();
    }
    /// <summary>
    /// The level index is zero-based, so the label shows index plus one; max must be nonzero
    /// because UpdateExperience divides by it.
    /// </summary>
    public void Snap(int levelIndex, int current, int max)
    {
        this.levelIndex = levelIndex;
        this.current = current;
        if (levelNumber)
            levelNumber.text = (levelIndex + 1).ToString();
        UpdateExperience(current, max);
    }
    public void SnapToMax(int levelIndex)
    {
        this.levelIndex = levelIndex;
        if (levelNumber)
            levelNumber.text = (levelIndex + 1).ToString();
        UpdateExperience(1f);
        if (experienceNumber)
            experienceNumber.text = "MAX";
    }
    /// <summary>
    /// Expects at least one entry in ExperienceGainedPerLevel, one for each level touched. Example:
    /// LevelsGained 1, gains [30, 20] and a requirement of 100 at the start level give
    /// startExperience 70; the bar fills from 70 to 100 of 100, levels up, then fills from 0 to 20
    /// of the next level's requirement. With no levels gained, gains [25] and endExperience 60
    /// start the bar at 35.
    /// </summary>
    public IEnumerator AnimateTo(ExperienceGainResult result, int endLevelIndex, int endExperience, GetExperienceRequiredDelegate getExperienceRequired, LevelUpDelegate levelUpCallback = null)
    {
        // Wait a brief moment.
        yield return new WaitForSeconds(0.2f);

        SoundPlayer.Play(barFillSound);

        // Setup starting point.
        this.levelIndex = endLevelIndex;
        this.current = endExperience;
        var startLevelIndex = endLevelIndex - result.LevelsGained;
        var startExperience = (result.LevelsGained > 0) ? getExperienceRequired(startLevelIndex) - result.ExperienceGainedPerLevel[0] : endExperience - result.ExperienceGainedPerLevel[0];
        Snap(startLevelIndex, startExperience, getExperienceRequired(startLevelIndex));

        // Animate each level segment.
        for (var i = 0; i < result.ExperienceGainedPerLevel.Length; i++)
        {
            var start = i == 0 ? startExperience : 0;
            var end = start + result.ExperienceGainedPerLevel[i];
            yield return StartCoroutine(this.AnimateExperience(start, end, getExperienceRequired(startLevelIndex + i)));

            // Check for interval
            if (i < result.ExperienceGainedPerLevel.Length - 1)
            {
                // Start Bump animation.
                if (textBumpAnimation != null)
                    textBumpAnimation.Cancel();
                textBumpAnimation = new TextBumpAnimation(this, levelNumber, textBumpAnimationConfig);

                if (levelUpParticles != null)
                    levelUpParticles.Play();
                SoundPlayer.Play(levelUpSound);

                // Callback
                if (levelUpCallback != null)
                    levelUpCallback(startLevelIndex + i + 1);

                // Snap to new level
                this.Snap(startLevelIndex + i + 1, 0, 1);
            }
        }
        if (result.DidHitCap)
            this.SnapToMax(endLevelIndex);
    }
    private IEnumerator AnimateExperience(int start, int end, int max)
    {
        return AnimateExperience((float)start / max, (float)end / max);
    }
    /// <summary>
    /// Advances the fraction by unscaled time, so a full bar takes about one second whatever the
    /// time scale. It finishes by setting the exact end value, because the last value drawn in the
    /// loop is below it.
    /// </summary>
    private IEnumerator AnimateExperience(float start, float end)
    {
        SetEnabled(experienceBurnParticles, true);
        var val = start;
        while (val <= end)
        {
            UpdateExperience(val);
            yield return null;
            val += Time.unscaledDeltaTime;
        }

        UpdateExperience(end);
        SetEnabled(experienceBurnParticles, false);
    }
    private void SetEnabled(ParticleSystem particleSystem, bool enabled)
    {
        if (particleSystem != null)
        {
            var emission = particleSystem.emission;
            emission.enabled = enabled;
        }
    }
    private void UpdateExperience(int current, int max)
    {
        experienceSlider.minValue = 0;
        experienceSlider.maxValue = max;
        experienceSlider.value = current;
        if (experienceNumber)
            experienceNumber.text = (Mathf.Clamp((current * 100 / max), 0, 99)) + "%";
    }
    private void UpdateExperience(float progress)
    {
        experienceSlider.minValue = 0;
        experienceSlider.maxValue = 1;
        experienceSlider.value = progress;
        if (experienceNumber)
            experienceNumber.text = (Mathf.Clamp((int)(progress * 100), 0, 99)) + "%";
    }

    #endregion

    #region Delegates

    public delegate int GetExperienceRequiredDelegate(int levelIndex);
    public delegate void LevelUpDelegate(int levelIndex);

    #endregion
}
