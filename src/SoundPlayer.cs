/*
 * Plays pooled one-shot sound effects and a single crossfaded music track, routing each through an
 * AudioMixer group whose volume follows the persisted user settings. User volumes live in static
 * fields loaded before the first scene, so they can be read and changed before any SoundPlayer
 * exists. The instance registered in Awake applies them to the mixer and serves Play calls. Effect
 * sources move from pooledEffects to playingEffects when obtained, and back once Update sees they
 * have stopped. Music clips are swapped by a coroutine that fades out, switches the clip and fades
 * back in.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class SoundPlayer : MonoBehaviour {
    public const string KeyPrefix = "SoundPlayer.";
    private static float effectsUserVolume;
    /// <summary>
    /// Mixer attenuation range in decibels: a user volume of 0 maps to VolumeDBMin and 1 maps to
    /// VolumeDBMax.
    /// </summary>
    private const float VolumeDBMin = -80f;
    private const float VolumeDBMax = 0f;
    public const string EffectsUserVolumeKey = "SoundPlayer.EffectsUserVolume";
    public const string MusicUserVolumeKey = "SoundPlayer.MusicUserVolume";
    public enum AudioClipNames {
        ButtonPress,
        ButtonRelease,
        Stir,
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init() {
        // Stored values are clamped to 0..1, and a missing key defaults to full volume.
        effectsUserVolume = Mathf.Clamp01(Persistence.GetFloat(EffectsUserVolumeKey, 1f));
        musicUserVolume = Mathf.Clamp01(Persistence.GetFloat(MusicUserVolumeKey, 1f));
    }

    public static float EffectsUserVolume { get { return effectsUserVolume; } }
    #region public
    public static void ChangeEffectsUserVolume(float value, Persistence.ISave save) {
        value = Mathf.Clamp01(value);
        // An unchanged value returns early, so nothing is saved or pushed to the mixer.
        if (Mathf.Approximately(effectsUserVolume, value)) { return; }
        effectsUserVolume = value;
        // A null save changes the volume for this session without persisting it.
        if (save != null) { save.SetFloat(EffectsUserVolumeKey, effectsUserVolume); }
        // Without a live SoundPlayer the new value is still kept, and Awake applies it when one
        // starts.
        if (shared) { shared.UpdateEffectsVolume(); }
    }
    private static bool AreEffectsMuted { get { return effectsUserVolume < Mathf.Epsilon; } }
    #endregion

    private static float musicUserVolume;
    public static float MusicUserVolume { get { return musicUserVolume; } }
    #region public
    public static void ChangeMusicUserVolume(float value, Persistence.ISave save) {
        value = Mathf.Clamp01(value);
        // Same flow as the effects setter, ending in UpdateMusicVolume, which also pauses or
        // resumes the music source.
        if (Mathf.Approximately(musicUserVolume, value)) { return; }
        musicUserVolume = value;
        if (save != null) { save.SetFloat(MusicUserVolumeKey, musicUserVolume); }
        if (shared) { shared.UpdateMusicVolume();}
    }
    public static bool IsMusicMuted { get { return musicUserVolume < Mathf.Epsilon; } }
    #endregion

    private static SoundPlayer shared;
    /// <summary>
    /// Number of effect sources built and pooled in Awake before any sound is requested.
    /// </summary>
    [SerializeField]private int prewarmingAmount;
    private List<AudioSource> playingEffects;
    private List<AudioSource> pooledEffects;
    [SerializeField]private AudioMixerGroup effectsGroup;
    [SerializeField]private AudioSource musicSource;
    [SerializeField]private AudioMixerGroup musicGroup;
    /// <summary>
    /// Indexed by (int)AudioClipNames, so the element order must match the enum's declaration
    /// order.
    /// </summary>
    [SerializeField, NamedArrayElements(typeof(AudioClipNames))]private AudioClip[] namedAudioClips;
    [SerializeField]private AudioClip menuMusic;
    [SerializeField]private AudioClip gameMusic;
    #region Unity lifecycle
    protected void Awake() {
        shared = this;
        // The lists must exist before WarmPool runs, and syncing the mixer here makes volumes
        // changed before this object woke take effect.
        playingEffects = new List<AudioSource>();
        pooledEffects = new List<AudioSource>();
        UpdateEffectsVolume();
        UpdateMusicVolume();
        WarmPool();
    }
    protected void WarmPool() {
        for (int i = 0; i < prewarmingAmount; ++i) {
            // Fresh sources go straight into the pool, which also leaves them inactive until Play
            // reactivates them.
            RecycleEffect(CreateEffect());
        }
    }

    private AudioSource CreateEffect() {
        GameObject go = new GameObject("SoundEffect");
        go.hideFlags |= HideFlags.DontSave;
        var effect = go.AddComponent<AudioSource>();
        effect.loop = false;
        effect.outputAudioMixerGroup = effectsGroup;
        Hierarchy.ChangeParent(effect, this);
        return effect;
    }

    /// <summary>
    /// Reuses the oldest pooled source if there is one, otherwise builds a new one; either way the
    /// source is tracked in playingEffects so Update can recycle it.
    /// </summary>
    private AudioSource ObtainEffect() {
        AudioSource effect;
        if (pooledEffects.Count > 0) {
            effect = pooledEffects[0];
            pooledEffects.RemoveAt(0);
            Hierarchy.ChangeParent(effect, null);
        } else {
            effect = CreateEffect();
        }
        playingEffects.Add(effect);
        return effect;
    }

    /// <summary>
    /// Moves the source back under this player and deactivates its object before pooling; Play
    /// reactivates it.
    /// </summary>
    private void RecycleEffect(AudioSource effect) {
        Hierarchy.ChangeParent(effect, this);
        effect.gameObject.SetActive(false);
        pooledEffects.Add(effect);
    }

    private void UpdateEffectsVolume() {
        // Example: a user volume of 0.0625 gives 0.0625^0.25 = 0.5, which lerps to -40 dB, and 0.5
        // gives about 0.84, roughly -12.7 dB. The fourth root keeps low slider values from falling
        // to near silence.
        float effectsVolume = Mathf.Pow(effectsUserVolume, 0.25f);
        effectsGroup.audioMixer.SetFloat("EffectsVolume", Mathf.Lerp(VolumeDBMin, VolumeDBMax, effectsVolume));
    }

    private void UpdateMusicVolume() {
        // Any positive volume sets the mixer level and resumes the music. Zero pauses rather than
        // stops, so playback continues from the same point when unmuted.
        if (musicUserVolume > 0) {
            float musicVolume = Mathf.Pow(musicUserVolume, 0.25f);
            musicGroup.audioMixer.SetFloat("MusicVolume", Mathf.Lerp(VolumeDBMin, VolumeDBMax, musicVolume));
            // A clip swap while muted left the source faded to 0.
            musicSource.volume = 1f;
            if (!musicSource.isPlaying) {
                musicSource.Play();
            }
        }
        else{
            musicSource.Pause();
        }
    }
    
    protected void Update() {
        // Walks playingEffects every frame; each removal is paired with i-- so the element that
        // shifts into slot i is not skipped.
        for (int i = 0; i < playingEffects.Count; ++i) {
            var effect = playingEffects[i];
            // Unity's bool check treats destroyed sources as false; these are dropped without
            // being pooled.
            if (!effect) {
                playingEffects.RemoveAt(i--);  // Destroyed by another destroyer.
            }
            else if (!effect.isPlaying) {
                RecycleEffect(effect);
                playingEffects.RemoveAt(i--);
            }
        }
    }
    #endregion

    /// <summary>
    /// Stops every tracked effect playing this clip, and Update recycles them on the next frame. A
    /// SoundPlayer must have run Awake first.
    /// </summary>
    public static void StopClip(AudioClip clip){
        foreach(var effect in shared.playingEffects){
            if(effect.clip == clip){
                effect.Stop();
            }
        }
    }
    public static void Play(AudioClip clip, float volume = 1f, float pitch = 1f, Vector3? position = null,
                            Transform parent = null) {
        // Returns silently when no player exists or the clip is null.
        if (!shared) { return; }
        if (!clip) { return; }
        var effect = shared.ObtainEffect();
        effect.clip = clip;
        effect.volume = volume;
        effect.pitch = pitch;
        // A position makes the sound fully 3D at that point; without one it plays as 2D.
        effect.spatialBlend = position.HasValue ? 1f : 0f;
        Hierarchy.ChangeParent(effect, parent);
        if (position.HasValue) {
            var effectTransform = effect.GetComponent<Transform>();
            effectTransform.position = position.Value;
        }
        // Pooled sources are inactive, and an AudioSource on an inactive object cannot play, so
        // activation must come before Play.
        effect.gameObject.SetActive(true);
        effect.Play();
    }
    public static void Play(AudioClipNames name, float volume = 1f, float pitch = 1f, Vector3? position = null,
                            Transform parent = null) {
        // Unlike Play(AudioClip), this reads shared before any check, so a SoundPlayer must have
        // woken first.
        Play(shared.namedAudioClips[(int)name], volume, pitch, position, parent);
    }
    /// <summary>
    /// Builds a standalone source on the effects mixer group, so the effects volume applies to it.
    /// It is neither pooled nor tracked, so Update never recycles it.
    /// </summary>
    public static AudioSource CreateCustomAudioSource(AudioClip clip) {
        GameObject go = new GameObject("CustomAudioSource");
        go.hideFlags |= HideFlags.DontSave;
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.outputAudioMixerGroup = shared.effectsGroup;
        Hierarchy.ChangeParent(source, shared);
        return source;
    }

    public static void PlayMenuMusic(){
        // Starts a 0.3 s swap only when the menu track is not already loaded, so repeated calls do
        // not restart it.
        if (shared.musicSource.clip != shared.menuMusic) {
            shared.StartCoroutine(shared.SwapMusicClipIE(shared.menuMusic, swapTime: 0.3f, timeInClip: 0f, loop: true));
        }
    }
    public static void PlayGameMusic() {
        if (shared.musicSource.clip != shared.gameMusic) {
            shared.StartCoroutine(shared.SwapMusicClipIE(shared.gameMusic, swapTime: 0.3f, timeInClip: 0f, loop: true));
        }
    }
    
    public static void SwapMusicClip(AudioClip newMusicClip, float swapTime = 0.3f, float timeInClip = 0f, bool loop = true){
        // Unlike the menu and game helpers, this always starts a swap, even to the clip that is
        // already loaded.
        shared.StartCoroutine(shared.SwapMusicClipIE(newMusicClip, swapTime, timeInClip, loop));
    }
    
    /// <summary>
    /// Half of swapTime fades out and half fades in; with the default 0.3 s, each fade takes 0.15
    /// s. Both tweens and the wait ignore Time.timeScale, so swaps still complete while the game is
    /// paused.
    /// </summary>
    private IEnumerator SwapMusicClipIE(AudioClip newMusicClip, float swapTime, float timeInClip, bool loop) {
        float originalVolume = IsMusicMuted ? 0f : 1f; //If the music is muted, we want to swap and stay muted the volume level.
        iTween.AudioTo(musicSource.gameObject, iTween.Hash(
            "volume", 0f,
            "pitch", musicSource.pitch,
            "time", swapTime / 2,
            "ignoretimescale", true));

        yield return new WaitForRealSeconds(swapTime / 2f);

        // The clip, start time and loop flag are set while the source is silent, then Play
        // restarts it from timeInClip.
        musicSource.clip = newMusicClip;
        musicSource.time = timeInClip;
        musicSource.loop = loop;
        musicSource.Play();

        iTween.AudioTo(musicSource.gameObject, iTween.Hash(
            "volume", originalVolume,
            "pitch", musicSource.pitch,
            "time", swapTime / 2,
            "ignoretimescale", true));
    }

    public static float GetCurrentMusicPos()
    {
        // Playback position of the current music clip, in seconds.
        return shared.musicSource.time;
    }
}

// Causes C# IEnumerators to yield for a number of seconds in real time (as opposed to Time scale)
public sealed class WaitForRealSeconds : CustomYieldInstruction {
    private readonly float _endTime;

    public WaitForRealSeconds(float seconds) {
        // The deadline is fixed at construction from unscaled time since startup, so the wait
        // counts from when the instruction is created, not from when it is yielded.
        _endTime = Time.realtimeSinceStartup + seconds;
    }

    public override bool keepWaiting {
        // Keeps the coroutine suspended until real time reaches the deadline; a zero or negative
        // duration finishes at the first check.
        get { return _endTime > Time.realtimeSinceStartup; }
    }
}
