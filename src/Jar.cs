/*
 * Drives a jar-opening reveal. Begin resets the animator to Idle, textures the jar, picks the lid
 * particle material and can arm a timer. A pointer click or that timer then calls OpenJar, which
 * sets the animator's IsOpening flag. Update polls the animator's base layer: on entering the
 * Opening state it shows the character, and once that state finishes it notifies UnjarDialog and
 * hides the jar renderers. All clips share one AudioSource through coroutines, and a tap label
 * appears one second after enabling unless an opening hides it first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class Jar : MonoBehaviour, IPointerClickHandler
{
    private static readonly int IdleId = Animator.StringToHash("Idle");
    private static readonly int IsOpeningId = Animator.StringToHash("IsOpening");
    private static readonly int OpeningId = Animator.StringToHash("Opening");

    private Animator animator;

    [SerializeField]
    private GameObject tapParticles;

    [SerializeField]
    private ParticleSystem lidRemovedParticles;
    private Material baseLidRemovedParticleMaterial;

    [SerializeField]
    private Collider lidCollider;

    [SerializeField]
    private Transform lidTransform;

    [SerializeField]
    private TeamMemberView characterView;

    [SerializeField]
    private Camera jarCamera;

    [SerializeField]
    private Renderer[] renderers;

    [SerializeField]
    private AudioClip jarRattleClip;

    [SerializeField]
    private AudioClip jarOpeningClip;

    [SerializeField]
    private AudioClip jarCelebrateClip;

    private AudioSource jarAudioSource;

    [SerializeField]
    private Renderer jarLidRenderer;

    [SerializeField]
    private Renderer jarBodyRenderer;

    private enum States
    {
        Idle,
        Opening,
        Popped
    }

    private Character character;

    private States state;

    private bool isRevealed;
    private bool isNotified;

    private float jarOpenTimer;


    [SerializeField]
    private bool openJarAfterDelay = true;

    [SerializeField]
    private float jarOpenDelay = 4;

    [SerializeField]
    private Transform jarOpenTapTransform; // where is perceived move of the jar opening coming from

    [SerializeField]
    private Canvas tapCanvas;

    [SerializeField]
    private RectTransform tapLabel;

    private Coroutine showTapLabelRoutine;

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // The hit point is pulled half a unit back toward the pressing camera, so the tap
        // particles spawn in front of the surface that was clicked.
        OpenJar(eventData.pointerPressRaycast.worldPosition + (eventData.pressEventCamera.transform.forward * -0.5f));
    }

    protected void Awake()
    {
        animator = GetComponent<Animator>();
        // Begin restores this scene material whenever a character has no FeatureParticleMaterial
        // of its own.
        baseLidRemovedParticleMaterial = lidRemovedParticles.GetComponent<ParticleSystemRenderer>().sharedMaterial;
    }

    public void Begin(Character character, Market.JarBuyOption option)
    {
        PlayJarAudioClip(jarRattleClip, true);
        this.character = character;

        state = States.Idle;
        animator.SetBool(IsOpeningId, false);
        // Forcing Idle at normalized time 0 restarts the animation for a reused jar, so Update
        // cannot see a leftover Opening state.
        AnimatorUtils.PlayAnimation(animator, 0, IdleId, 0);

        characterView.isUnlockView = true;
        characterView.ChangeCharacter(null);
        isRevealed = false;
        isNotified = false;

        jarCamera.enabled = true;
        jarLidRenderer.material.mainTexture = option.JarLidTexture;
        jarBodyRenderer.material.mainTexture = option.JarLidTexture;
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = true;
        }

        tapParticles.gameObject.SetActive(false);

        lidRemovedParticles.Stop();
        Material newParticleMaterial = baseLidRemovedParticleMaterial;
        if (character.FeatureParticleMaterial != null)
        {
            newParticleMaterial = character.FeatureParticleMaterial;
        }
        lidRemovedParticles.GetComponent<ParticleSystemRenderer>().sharedMaterial = newParticleMaterial;

        // A zero timer means disarmed. For example, Begin at Time.time 10 with the default delay
        // of 4 opens the jar on the first frame after 14, unless a tap opened it first.
        if (openJarAfterDelay)
        {
            jarOpenTimer = Time.time + jarOpenDelay;
        }
    }

    protected void OnLidRemoved()
    {
        var emission = lidRemovedParticles.emission;
        emission.enabled = true;
        lidRemovedParticles.Play();

        PlayJarAudioClip(jarCelebrateClip);
    }

    private void OpenJar(Vector3 pos)
    {
        // After the first open the state is no longer Idle, so repeated taps and a late timer have
        // no effect.
        if (state == States.Idle)
        {
            Singleton<Tutorial>.Shared.IncrementFTUProgress();
            Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);

            tapParticles.transform.position = pos;
            tapParticles.gameObject.SetActive(true);
            animator.SetBool(IsOpeningId, true);
            state = States.Opening;
            PlayJarAudioClip(jarOpeningClip, false, 0.3f);
            HideTapTextLabel();
        }
    }

    public void TriggerUnjar()
    {
        // Update compares with a strict greater-than, so the jar opens on a following frame rather
        // than immediately.
        jarOpenTimer = Time.time;
        tapCanvas.gameObject.SetActive(false);
    }

    protected void Update()
    {
        if (jarOpenTimer > 0 && Time.time > jarOpenTimer)
        {
            jarOpenTimer = 0;
            OpenJar(jarOpenTapTransform.position + (jarCamera.transform.forward * -0.5f));
        }

        // Once both flags are set, the animator is no longer queried each frame.
        if ((!isRevealed || !isNotified))
        {
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.shortNameHash == OpeningId)
            {
                // Once the animator enters Opening, the character is swapped in a single time,
                // before the clip finishes.
                if (!isRevealed)
                {
                    isRevealed = true;
                    characterView.ChangeCharacter(character);
                    characterView.Doll.ChangeIsReadyToAssist(true, true);
                }
                // A normalized time close to 1 means the first pass of the Opening clip has
                // completed.
                if (!isNotified && stateInfo.normalizedTime > 1 - Mathf.Epsilon)
                {
                    isNotified = true;
                    Singleton<UnjarDialog>.Shared.NotifyPopped();
                    // These renderers stay hidden until the next Begin turns them back on.
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        renderers[i].enabled = false;
                    }
                    var emission = lidRemovedParticles.emission;
                    emission.enabled = false;
                }
            }
        }
    }

    private void PlayJarAudioClip(AudioClip clip, bool loop = false, float delay = 0.0f)
    {
        StartCoroutine(PlayJarAudioIE(clip, loop, delay));
    }

    private IEnumerator PlayJarAudioIE(AudioClip clip, bool loop, float delay = 0.0f)
    {
        // The source is created with the first clip and then reused. The looping rattle therefore
        // keeps playing through the 0.3 second delay and stops only when the opening clip replaces
        // it.
        if (jarAudioSource == null)
        {
            jarAudioSource = SoundPlayer.CreateCustomAudioSource(clip);
        }

        yield return new WaitForSeconds(delay);

        jarAudioSource.loop = loop;
        jarAudioSource.clip = clip;
        jarAudioSource.Play();
    }

    private void OnEnable()
    {
        tapCanvas.gameObject.SetActive(true);
        // The handle is kept so HideTapTextLabel can cancel the label before its one-second delay
        // runs out.
        showTapLabelRoutine = StartCoroutine(ShowTapTextLable());
    }

    private void OnDisable()
    {
        tapCanvas.gameObject.SetActive(false);
        HideTapTextLabel();
    }

    private IEnumerator ShowTapTextLable()
    {
        yield return new WaitForSeconds(1.0f);
        tapLabel.gameObject.SetActive(true);
    }

    private void HideTapTextLabel()
    {
        tapLabel.gameObject.SetActive(false);
        // Clearing the handle makes a second call, such as from OnDisable after an open, skip
        // StopCoroutine.
        if (showTapLabelRoutine != null)
        {
            StopCoroutine(showTapLabelRoutine);
            showTapLabelRoutine = null;
        }
    }
}
