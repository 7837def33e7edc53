using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Control class for the dialog that opens after a user opens a jar.
/// </summary>
[RequireComponent(typeof(Menu))]
public class UnjarDialog : Singleton<UnjarDialog>, BasicButton.IClickHandler, IMenuListener {
  private Menu menu;

  [SerializeField]
  private Jar jar;
  [SerializeField]
  private MeshRenderer backgroundRenderer;

  [SerializeField]
  private RectTransform panel;
  [SerializeField]
  private TextMeshProUGUI nameText;
  [SerializeField]
  private TextMeshProUGUI assistDescriptionText;
  [SerializeField]
  private TextMeshProUGUI messageText;
  [SerializeField]
  private Image messageIcon;
  [SerializeField]
  private BasicButton closeButton;

  [SerializeField]
  private Image rarityBadge;
  [SerializeField]
  private Image scannedCheckbox;
  [SerializeField]
  private TextMeshProUGUI scannedLabel;

  [SerializeField]
  private RectTransform scannedBadge;

  [SerializeField]
  private Image portraitEdge;

  [SerializeField]
  private Sprite onSprite;
  [SerializeField]
  private Sprite offSprite;

  [SerializeField]
  private string newMessage;
  [SerializeField]
  private string duplicateMessage;

  [SerializeField]
  private ParticleStorm coinStorm;

  [SerializeField]
  private ParticleStorm gemStorm;

  [SerializeField]
  private AudioClip coinSound;

  [SerializeField]
  private ParticleSystem unjarIdleParticles;
  private ParticleSystem unjarParticles;

  // Received from jar
  private Market.JarBuyResult result;
  private Market.JarBuyOption option;

  private CancelablePromise coinPromise;
  private CancelablePromise gemPromise;
  private Character character;
  private int gemCount;
  private int coinCount;
  private bool isFinishing;

  public UnjarDialog() { }

  #region Protocol: IMenuListener

  void IMenuListener.OnBegan() { }
  void IMenuListener.OnEnded() {
    // Stops any running prepare, popped or finish coroutine so a hidden dialog never keeps fading
    // the backdrop or flying rewards.
    StopAllCoroutines();
    isFinishing = false;
  }
  void IMenuListener.OnSuspended() { }
  void IMenuListener.OnResumed() { }

  /// <summary>
  /// Handles attempts to back out of the dialog.
  /// </summary>
  void IMenuListener.OnBackClicked() {
    // Backing out mid-animation would hide the dialog before the storms reach the counters.
    if (IsAnimationRunning) { return; } // Won't let us back out while animating
    Finish();
  }
  #endregion

  #region Protocol: BasicButton.IClickHandler
  /// <summary>
  /// Handles taps on basic buttons that originate within this menu.
  /// </summary>
  /// <param name="source">Source of the click</param>
  /// <returns>Indicates that the click was handled and no later responders should receive it.</returns>
  bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
    // Returning true swallows the click so no later responder acts on it while rewards are in
    // flight.
    if (IsAnimationRunning) { return true; } // Won't let us press buttons while animating

    if (source == closeButton) {
      // The particle copy is not parented to the dialog, so it has to be destroyed by hand before
      // leaving.
      if (unjarParticles != null) { Destroy(unjarParticles.gameObject); }
      Singleton<Tutorial>.Shared.IncrementFTUProgress();
      Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);
      Finish();
      return true;
    }

    return false;
  }
  #endregion

  public bool IsAnimationRunning {
    // The reward storms and the finish until the dialog hides count as animation; the jar pop and
    // backdrop fades do not block input.
    get { return isFinishing || CancelablePromise.IsRunning(coinPromise) || CancelablePromise.IsRunning(gemPromise); }
  }

  protected void Awake() {
    Register();
    menu = GetComponent<Menu>();
  }

  /// <summary>
  /// Show the jar and allow unjarring to begin.
  /// </summary>
  protected void OnEnable() {
    jar.gameObject.SetActive(true);
    // Uses whatever ChangeResult stored last; if nothing was stored, StartUnjar returns early and
    // the jar opens with stale or empty text.
    StartUnjar();

    var panelCanvas = panel.GetComponent<Canvas>();
    if (panelCanvas != null) {
      panelCanvas.overrideSorting = true;
      // During team member assignment the panel must draw on the tutorial layer, otherwise the
      // tutorial overlay would cover it.
      panelCanvas.sortingLayerName = Tutorial.State.NavigationMode == Tutorial.NavigationModes.TeamMemberAssignment ? "Tutorial" : "UI";
      panelCanvas.sortingOrder = 1;
    }
  }

  /// <summary>
  /// Reset to state before popped animation
  /// </summary>
  protected void OnDisable() {
    // Null checks guard teardown order, when referenced objects may already be destroyed.
    if (jar != null) {
      jar.gameObject.SetActive(false);
    }

    if (character != null) {
      character.UnloadDoll();
    }

    if (unjarParticles != null) { Destroy(unjarParticles.gameObject); }
  }

  /// <summary>
  /// Response to receiving information about the most recent unjar (as opposed to the one playing now).
  /// </summary>
  /// <param name="result">Result of the jar buy transaction</param>
  /// <param name="option">Option of jar buy to play</param>
  public void ChangeResult(Market.JarBuyResult result, Market.JarBuyOption option) {
    // Only stores the result; nothing is shown until the next OnEnable calls StartUnjar.
    this.result = result;
    this.option = option;
  }

  /// <summary>
  /// Load all prepared resources and begin the unjarring animation.
  /// </summary>
  private void StartUnjar() {
    // Without both a result and an option there is nothing to play, and the dialog keeps its
    // previous contents.
    if (result == null || option == null) { return; }

    // Only one currency is ever received, so at most one of the two counts is nonzero and FinishIE
    // plays at most one storm.
    gemCount = 0;
    if (result.Received.Currency == Currencies.Gems) { gemCount = result.Received.Count; }

    coinCount = 0;
    if (result.Received.Currency == Currencies.Coins) { coinCount = result.Received.Count; }

    // Load the dialog with information about the character and unjar method
    character = result.Character;
    CharacterRecord charRecord = Singleton<Player>.Shared.GetRecord(result.Character);
    jar.Begin(result.Character, option);

    // Pre-fill information about the character captured
    nameText.text = result.Character.DisplayName;
    nameText.fontSharedMaterial = result.Character.Rarity.NameFontMaterial;
    assistDescriptionText.text = charRecord.Description;
    // Duplicates name the coin payout inline, for example a 50 coin refund reads as the localized
    // text plus " 50 coins!".
    messageText.text = result.WasDuplicate ? ScriptLocalization.Get(duplicateMessage) + " " + coinCount + " coins!" : ScriptLocalization.Get(newMessage);
    messageIcon.gameObject.SetActive(result.WasDuplicate);

    // Hide all UI until the box pops open, then show
    panel.gameObject.SetActive(false);

    // rarity
    if( Application.systemLanguage == SystemLanguage.Spanish )
    {
      rarityBadge.sprite = result.Character.Rarity.BadgeSpriteES;
    }
    else
    {
      rarityBadge.sprite = result.Character.Rarity.BadgeSprite;
    }

    // Sprite scannedBadge
    scannedBadge.gameObject.SetActive(charRecord.IsScanned);
    portraitEdge.color = result.Character.Rarity.RarityColor;

    scannedCheckbox.sprite = charRecord.IsScanned || charRecord.IsRevealed
      ? onSprite : offSprite;

    scannedLabel.text = charRecord.Character.Availability == CharacterAvailabilities.RecipeOnly
      ? ScriptLocalization.Get( "Revealed" ) : ScriptLocalization.Get( "Scanned" );

    Debug.Log(">>> UNJAR: " + character.name);
    // Restarting cancels a popped routine left over from a previous unjar before the backdrop
    // fades in again.
    StopCoroutine("PoppedRoutine");
    StartCoroutine("PrepareRoutine");
  }

  /// <summary>
  /// Response to the popping of the jar.
  /// </summary>
  public void NotifyPopped() {
    // Popping cancels the fade-in, so the fade-out starts from whatever alpha was reached.
    StopCoroutine("PrepareRoutine");
    StartCoroutine("PoppedRoutine");
  }

  /// <summary>
  /// Coroutine: Begin presenting backdrop
  /// </summary>
  protected IEnumerator PrepareRoutine() {
    backgroundRenderer.enabled = true;

    // Backdrop fades
    float timer = 0f;
    // Unscaled time keeps the 0.5 second fade running when the game is paused with a time scale of
    // zero.
    while (timer < 0.5f) {
      float lerp = Mathf.Clamp01(timer / 0.5f);
      backgroundRenderer.material.color = new Color(1f, 1f, 1f, lerp);

      yield return null;
      timer += Time.unscaledDeltaTime;
    }

    // The loop exits before alpha reaches exactly 1, so it is set explicitly.
    backgroundRenderer.material.color = new Color(1f, 1f, 1f, 1f);
  }

  /// <summary>
  /// Coroutine which plays out while popping, then fades backdrop back out.
  /// </summary>
  protected IEnumerator PoppedRoutine() {
    // Wait for a moment before jar opens
    {
      float timer = 0f;
      // With a zero limit this wait ends at once; raising the limit adds a pause before the
      // fade-out.
      while (timer < 0f) {
        yield return null;
        timer += Time.unscaledDeltaTime;
      }
    }

    // Backdrop fades back
    {
      float timer = 0f;
      while (timer < 0.25f) {
        float lerp = Mathf.Clamp01(timer / 0.25f);
        backgroundRenderer.material.color = new Color(1f, 1f, 1f, 1f - lerp);

        yield return null;
        timer += Time.unscaledDeltaTime;
      }
    }

    this.backgroundRenderer.enabled = false;
    // Restarts the menu enter animation from frame zero, so the panel animates in after the
    // backdrop is gone.
    this.menu.Animator.Play(Menu.EnterStateId, 0, 0f);
    SharedElementsConfiguration sharedElements = this.menu.SharedElements;
    sharedElements.BackButton = true;
    sharedElements.BackViaDialogFade = true;
    // The configuration is modified and then handed back to MenuController, because changes to the
    // copy only take effect through that call.
    Singleton<MenuController>.Shared.ChangeSharedElements(sharedElements);

    // Show the panel
    this.panel.gameObject.SetActive(true);

    // Show the particle effects
    ShowParticleEffect();
  }

  /// <summary>
  /// Response to the acknowledgement button being pressed.  If we're animating coins earned, perform the animation, then
  /// dismiss.
  /// </summary>
  private void Finish() {
    isFinishing = true;
    StartCoroutine(FinishIE());
  }

  private IEnumerator FinishIE() {
    // Gems play before coins; each storm is followed by 2 seconds of real time so the counters
    // update before the dialog hides.
    if (gemCount > 0) {
      // cool: storm from this dialog's close button to the gem counter's center point
      gemPromise = gemStorm.CreateAndPlay(closeButton.transform, Singleton<MenuController>.Shared.GemCounter.CenterPivot, 0.5f, gemCount);
      // play coin sound
      SoundPlayer.Play(coinSound);
      // play jiggle animation on this gem counter
      Singleton<MenuController>.Shared.AnimateEconomyUpdate();

      yield return new WaitForRealSeconds(2f);
    }

    if (coinCount > 0) {
      // cool: storm from this dialog's close button to the counter's center point
      coinPromise = coinStorm.CreateAndPlay(closeButton.transform, Singleton<MenuController>.Shared.CoinCounter.CenterPivot, 0.5f, coinCount);
      // play coin sound
      SoundPlayer.Play(coinSound);
      // play jiggle animation on this coin counter
      Singleton<MenuController>.Shared.AnimateEconomyUpdate();

      yield return new WaitForRealSeconds(2f);
    }

    // Hiding runs OnDisable, which hides the jar, unloads the doll and destroys the particles.
    Singleton<MenuController>.Shared.Hide(this);
    isFinishing = false;
  }

  private void ShowParticleEffect() {
    if (unjarIdleParticles == null) {
      return;
    }

    // Prevents a second particle copy when popping happens again before the old one was destroyed.
    if (unjarParticles != null) {
      Destroy(unjarParticles.gameObject);
    }

    unjarParticles = Instantiate(unjarIdleParticles);
    unjarParticles.gameObject.layer = LayerMask.NameToLayer("UI");
    // GetComponentsInChildren includes the root, so the line above is repeated here; every child
    // must be on the UI layer for the UI camera to render it.
    foreach (Transform child in unjarParticles.gameObject.GetComponentsInChildren<Transform>()) {
      child.gameObject.layer = LayerMask.NameToLayer("UI");
    }

    Vector3 localPosition = unjarParticles.transform.localPosition;
    // Pushes the particles toward the camera so they draw in front of the panel.
    localPosition.z = -40.5f;
    unjarParticles.transform.localPosition = localPosition;

    unjarParticles.Play();
  }
}
