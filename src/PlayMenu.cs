/*
 * Drives the in-play HUD: Begin resets per-play state, the coin label and the assist team views,
 * LateUpdate checks the timer each frame to show and pulse a full-screen vignette once critical
 * time is reached, and thin methods forward to the foreground dim stack, buff timer,
 * time-extension view and assist pivot manager. The vignette fields (isFading, isFaded,
 * vignetteFadePaused, vignetteFadeRoutine) are shared by LateUpdate, the fade coroutine,
 * ClearVignette and EnableVignettePause. Register is called in Awake, and when the menu ends the
 * assist splash views are cleaned up.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

[RequireComponent(typeof(Menu))]
public class PlayMenu : Singleton<PlayMenu>, IMenuListener
{
    /// <summary>
    /// Pairs a character with its assist; Begin takes these in slot order, one per occupied team
    /// slot.
    /// </summary>
    public struct ActiveTeamMember
    {
        public Character Character;
        public Assist Assist;
    }

    [SerializeField]
    private AssistTeamMemberView[] assistTeamMemberViews;
    [SerializeField]
    private AssistPivotManager assistViewManager;
    [SerializeField]
    private TimerView timerView;
    [SerializeField]
    private ColorStack foregroundDimStack;
    public ColorStack.Instance foregroundDimInstance;

    [Header("Vignette")]
    [SerializeField]
    private Image vignette;
    [SerializeField]
    private Gradient vignettePulse;

    [Header("Buff")]
    [SerializeField]
    private TimerViewBuff buffTimer;

    [SerializeField]
    private TimeExtensionView addTimeView;
    
    [SerializeField]
    private float fadeInTime = 0.33f;

    /// <summary>
    /// True only while a fade cycle coroutine is running.
    /// </summary>
    [HideInInspector]
    public bool isFading = false;
    /// <summary>
    /// Flips at the end of each completed fade cycle, so it alternates across consecutive cycles;
    /// ClearVignette and Begin reset it to false.
    /// </summary>
    [HideInInspector]
    public bool isFaded = false;
    [HideInInspector]
    public Coroutine vignetteFadeRoutine;
    /// <summary>
    /// When true, LateUpdate neither shows the vignette nor starts fade cycles; set through
    /// EnableVignettePause or ClearVignette.
    /// </summary>
    private bool vignetteFadePaused = false;
    [SerializeField]
    private AudioClip vignetteFadeSound;

    /// <summary>
    /// Reset to 0 in Begin and accumulated by UpdateCoinsEarnt; the label is rewritten after each
    /// change.
    /// </summary>
    public int TotalCoinsEarnt;
    [SerializeField]
    private TextMeshProUGUI coinsEarntTMP;

    #region IMenuListener Interface
    void IMenuListener.OnBackClicked()
    {
        
    }
    void IMenuListener.OnBegan()
    {
        
    }
    void IMenuListener.OnEnded()
    {
        // The only listener callback with work: assist splash views are torn down when the menu
        // ends.
        assistViewManager.Cleanup();
    }
    void IMenuListener.OnResumed()
    {
       
    }
    void IMenuListener.OnSuspended()
    {
       
    }
    #endregion
    public AssistTeamMemberView[] AssistTeamMemberViews { get { return assistTeamMemberViews; } }
    public TimerViewBuff BuffTimer { get { return buffTimer; } }

    protected void Awake()
    {
        Register();
    }
    /// <summary>
    /// Call at the start of each play, since it resets the vignette flags and coin count left from
    /// the previous one. Views are matched to members by index: with 4 views and 2 members, views 0
    /// and 1 show those members and views 2 and 3 are hidden; members beyond the number of views
    /// are ignored.
    /// </summary>
    public void Begin(ActiveTeamMember[] activeTeamMembers)
    {
        isFading = false;
        isFaded = false;
        vignetteFadePaused = false;

        TotalCoinsEarnt = 0;
        coinsEarntTMP.text = "" + TotalCoinsEarnt;

        for (int i = 0; i < assistTeamMemberViews.Length; ++i)
        {
            AssistTeamMemberView assistTeamMemberView = assistTeamMemberViews[i];

            if (i < activeTeamMembers.Length)
            {
                ActiveTeamMember activeTeamMember = activeTeamMembers[i];
                assistTeamMemberView.gameObject.SetActive(true);
                assistTeamMemberView.ChangeCharacter(
                    teamMemberIndex: i,
                    character: activeTeamMember.Character,
                    assist: activeTeamMember.Assist);

                // Every shown doll starts the play not ready to assist.
                assistTeamMemberView.Doll.ChangeIsReadyToAssist(false, true);
            }
            else
            {
                assistTeamMemberView.gameObject.SetActive(false);
            }
        }
    }

    public void LateUpdate()
    {
        // The vignette is optional; with none assigned, no vignette logic runs.
        if (vignette != null)
        {
            VignetteColorUpdate();
        }
    }

    #region Vignette Methods

    private void VignettePulse()
    {
        float timeUntilCritical = timerView.TimeUntilCritical;

        Color color = vignettePulse.Evaluate(Mathf.Clamp01(timerView.TimeSinceTick));
        // Alpha is scaled from 0 when TimeUntilCritical equals fadeInTime up to full at 0 or
        // below: with fadeInTime 0.33 and 0.165 s left, InverseLerp gives 0.5; anything above
        // fadeInTime gives 0.
        color.a *= Mathf.InverseLerp(fadeInTime, 0, timeUntilCritical);
        vignette.color = color;
        vignette.enabled = color.a > 0f && !vignetteFadePaused;
    }

    private bool ReachedCriticalTime()
    {
        return timerView.TimeUntilCritical <= 0;
    }

    /// <summary>
    /// Stops any running fade, hides the image with transparent white and resets the fade flags;
    /// wasPaused becomes the new pause state, so a plain call also unpauses.
    /// </summary>
    public void ClearVignette(bool wasPaused = false)
    {
        if (vignetteFadeRoutine != null)
        {
            StopCoroutine(vignetteFadeRoutine);
        }

        vignetteFadeRoutine = null;
        vignetteFadePaused = wasPaused;
        vignette.color = new Color(1, 1, 1, 0);
        vignette.enabled = false;
        isFaded = false;
        isFading = false;
    }

    private bool CanEnableVignette()
    {
        // Visible only once the timer is at or past critical, while play isn't finished and the
        // vignette isn't paused.
        return ReachedCriticalTime() && Play.Shared.State != Play.States.Finished && !vignetteFadePaused;
    }

    private void VignetteColorUpdate()
    {
        // Visibility is recomputed every frame, so the fade coroutine only changes color and never
        // hides the image itself.
        vignette.enabled = CanEnableVignette();

        // A new fade cycle starts on frames where TimeSinceTick, clamped to 0..1, reads 0, that is
        // when it is zero or negative.
        if (!vignetteFadePaused && Mathf.Clamp01(timerView.TimeSinceTick) == 0)
        {
            vignetteFadeRoutine = StartCoroutine(VignetteFadeEffect());
        }
    }

    public void EnableVignettePause(bool pause = true)
    {
        // Pausing clears the vignette first; unpausing only lifts the flag and leaves LateUpdate
        // to restore visibility and fades.
        if (pause) ClearVignette(pause);

        vignetteFadePaused = pause;
    }

    /// <summary>
    /// One cycle lasts about a second of unscaled time, so it keeps its pace when Time.timeScale
    /// changes: alpha rises from 0.5 to 1 over 0.1 s, then falls back to 0.5 over 0.9 s.
    /// </summary>
    private IEnumerator VignetteFadeEffect()
    {
        // The sound plays only when a clip is set and the timer is already past critical.
        if (vignetteFadeSound != null && ReachedCriticalTime()) { SoundPlayer.Play(vignetteFadeSound); }

        isFading = true;

        for (float t = 0; t < 0.1f; t += Time.unscaledDeltaTime)
        {
            vignette.color = new Color(1, 1, 1, Mathf.Lerp(0.5f, 1f, t / 0.1f));
            yield return null;
        }

        for (float t = 0; t < 0.9f; t += Time.unscaledDeltaTime)
        {
            vignette.color = new Color(1, 1, 1, Mathf.Lerp(1f, 0.5f, t / 0.9f));
            yield return null;
        }

        isFading = false;
        isFaded = !isFaded;
    }

    #endregion

    public void UpdateCoinsEarnt(int amount)
    {
        TotalCoinsEarnt += amount;
        coinsEarntTMP.text = "" + TotalCoinsEarnt;
    }
    public AssistPivot GetAssistPivot(Character character)
    {
        return assistViewManager.GetAssistPivot(character);
    }

    public bool IsPlayingAssistSplash { get { return assistViewManager.IsRunning; } }

    protected void OnApplicationPause(bool isPausing)
    {
        // Outside the editor, backgrounding the app during a running play whose time isn't over,
        // with this menu as the key menu, opens the pause dialog.
        if (!Application.isEditor && isPausing && Game.Shared.State == Game.States.Playing && Play.Shared.State == Play.States.Running && !Play.Shared.IsPlayTimeOver &&
           MenuController.Shared.KeyMenu.gameObject == this.gameObject)
        {
            PauseDialog.Shared.Show();
        }
    }

    #region ForegroundDim
    /// <summary>
    /// The returned instance is the handle to pass back to RemoveForegroundDim; durations are
    /// forwarded unchanged to the ColorStack.
    /// </summary>
    public ColorStack.Instance CreateForegroundDim(Color color, float duration = 0)
    {
        return foregroundDimStack.CreateInstance(color, duration);
    }
    public void RemoveForegroundDim(ColorStack.Instance instance, float duration = 0)
    {
        foregroundDimStack.RemoveInstance(instance, duration);
    }
    public ColorStack GetForegroundDimStack() { return foregroundDimStack; }
    #endregion
    #region BuffTimer
    public void ShowBuffTimer(float time, TimerViewBuff.BuffIcon icon)
    {
        buffTimer.RunTimer(time, icon);
    }
    #endregion

    public void ShowAddTimeView(int time)
    {
        addTimeView.Show(time);
    }
}
