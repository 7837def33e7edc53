/*
 * Mirrors the player's lives as a row of icons, drawing the current state once on Start and then
 * following lives and growth-timer events until it is destroyed. Below the icon count it shows a
 * countdown to the next life, at the count it hides that status, and above it the status shows the
 * surplus as "+N". The status is reparented onto the icon matching the current lives.
 * PlaySpendAnimation runs a cancelable coroutine that scales and fades the first icon, and it
 * replaces any animation already running.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LifeCounter : MonoBehaviour
{
    [SerializeField]
    private RectTransform growthStatus;
    [SerializeField]
    private TextMeshProUGUI growthTimerText;
    [SerializeField]
    private GridLayoutGroup gridLayoutGroup;
    [SerializeField]
    private Image[] icons;
    [SerializeField]
    private Sprite readySprite;
    [SerializeField]
    private Sprite usedSprite;
    [SerializeField]
    private BasicButton buyButton;
    [SerializeField]
    private LifeSpendAnimation.Config lifeSpendAnimationConfig;
    private LifeSpendAnimation lifeSpendAnimation;

    public BasicButton BuyButton
    {
        get
        {
            return buyButton;
        }
    }

    protected void Start()
    {
        // Draws the current lives before subscribing, so the display is correct before the first
        // change event arrives.
        OnLivesChanged(Singleton<Player>.Shared.Lives, Player.EconomyEvents.Init);
        Singleton<Player>.Shared.LivesChanged += OnLivesChanged;
        Singleton<Player>.Shared.GrowthTimerTicked += OnGrowthTimerTicked;
    }

    protected void OnDestroy()
    {
        Singleton<Player>.Shared.LivesChanged -= OnLivesChanged;
        Singleton<Player>.Shared.GrowthTimerTicked -= OnGrowthTimerTicked;
    }

    public void ResetAnimation()
    {
        if (lifeSpendAnimation != null)
        {
            lifeSpendAnimation.Cancel();
            lifeSpendAnimation.Reset();
        }
    }

    private void OnLivesChanged(int lives, Player.EconomyEvents source)
    {
        // With 3 lives and 5 icons, icons 0–2 are enabled and icons 3–4 are disabled.
        for (int i = 0; i < icons.Length; i++)
        {
            Image icon = icons[i];
            if (i < lives)
            {
                icon.enabled = true;
            }
            else
            {
                icon.enabled = false;
            }
        }
        if (lives == icons.Length)
        {
            growthStatus.gameObject.SetActive(false);
        }
        else if (lives < icons.Length)
        {
            growthStatus.gameObject.SetActive(true);
            // Fills in the countdown now rather than waiting for the next timer tick.
            OnGrowthTimerTicked(Singleton<Player>.Shared.CalculateGrowthSecondsRemaining());
        }
        else
        {
            growthStatus.gameObject.SetActive(true);
            // With 7 lives and 5 icons this shows "+2".
            growthTimerText.text = "+" + (lives - icons.Length);
        }
        UpdateGrowthStatusPosition();
    }

    private void UpdateGrowthStatusPosition()
    {
        // With 5 icons, 3 lives parents the status onto icon 3, the first empty slot. Lives of 5
        // or more clamp to icon 4, and negative values clamp to icon 0.
        RectTransform parent = icons[Mathf.Clamp(Singleton<Player>.Shared.Lives, 0, icons.Length - 1)].rectTransform;
        growthStatus.SetParent(parent, false);
    }

    protected void Update()
    {
        UpdateGrowthStatusPosition();
        // Repositions once more on the first frame after Start, then disables itself so this does
        // not run every frame.
        this.enabled = false;
    }

    private void OnGrowthTimerTicked(int? secondsRemaining)
    {
        // Ticks are ignored at or above the maximum, so the "+N" text is not overwritten. Negative
        // remaining time is shown as zero.
        if ((Singleton<Player>.Shared.Lives < icons.Length) && secondsRemaining.HasValue)
        {
            growthTimerText.text = Formatting.FormatLongTimer(Mathf.Max(secondsRemaining.Value, 0), Formatting.ShortElementCount);
        }
    }

    public CancelablePromise PlaySpendAnimation()
    {
        LifeSpendAnimation animation = new LifeSpendAnimation(this, icons[0], lifeSpendAnimationConfig);
        if (lifeSpendAnimation != null)
        {
            // Cancelling the earlier animation resets the first icon and ends that animation's
            // promise as cancelled.
            lifeSpendAnimation.Cancel();
        }
        lifeSpendAnimation = animation;
        return animation;
    }

    public class LifeSpendAnimation : CancelablePromise.Invokable
    {
        private MonoBehaviour runner;
        private Image icon;
        private Config config;
        /// <summary>
        /// Kept so cancellation can stop this exact coroutine instance.
        /// </summary>
        private IEnumerator routine;

        public LifeSpendAnimation(MonoBehaviour runner, Image icon, Config config)
        {
            this.runner = runner;
            this.icon = icon;
            this.config = config;
            runner.StartCoroutine(routine = Routine());
        }

        protected IEnumerator Routine()
        {
            // Unscaled time keeps the animation running while the game's time scale is paused. At
            // timer 0.25 with Duration 0.5, both curves are evaluated at 0.5, and the scale lerps
            // between 1 and Scaling. A Duration of zero skips this loop.
            for (
                float timer = 0;
                timer < config.Duration;
                timer += Time.unscaledDeltaTime
            )
            {
                float lerp = Mathf.Clamp01(timer / config.Duration);
                icon.transform.localScale =
                    (Vector3.one * Mathf.Lerp(1, config.Scaling, config.ScaleCurve.Evaluate(lerp)));
                icon.color = new Color(1, 1, 1, config.AlphaCurve.Evaluate(lerp));
                yield return null;
            }
            for (
                float timer = 0;
                timer < config.HangTime;
                timer += Time.unscaledDeltaTime
            )
            {
                yield return null;
            }
            // Reports normal completion; the icon keeps its final scale and alpha until Reset is
            // called.
            RaiseDidEnd(false);
        }

        protected override void DidBeginCancelling()
        {
            base.DidBeginCancelling();
            // Stops the coroutine, restores the icon, and then ends the promise with the cancelled
            // flag set.
            runner.StopCoroutine(routine);
            Reset();
            RaiseDidEnd(true);
        }

        public void Reset()
        {
            icon.transform.localScale = Vector3.one;
            icon.color = Color.white;
        }

        [Serializable]
        public struct Config
        {
            public float Duration;
            public float Scaling;
            public AnimationCurve ScaleCurve;
            public AnimationCurve AlphaCurve;
            public float HangTime;
        }
    }
}
