/*
 * Runs one round of the chain-matching play mode. BeginRun builds per-member assists, pooled drops
 * for each character and a chef hat source. After that, LateUpdate launches drops on a timer and
 * steps the entry countdown, round timer, finish grace periods and continue offer while the state
 * is Running. Pointer handlers let one pointer start, extend and end a chain of same-character
 * drops, and CreateChainPop passes chains to ConsumeDrops for score and assist charge. Drops move
 * between per-source pools and the active list by source index. Finish records and presents the
 * result, then CleanFinishedRun or DiscardRun tears down and returns to NotReady.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0219, 0414

public class Play : Singleton<Play>,
	IPointerDownHandler,
	IInitializePotentialDragHandler,
	IDragHandler,
	IEndDragHandler,
	IPointerUpHandler
{
	/// <summary>
	/// CreateChainPop tints each consumed doll with DollDim_Color over DollDim_InDuration seconds.
	/// </summary>
	public const float DollDim_InDuration = 0.05f;
	public const float DollDim_OutDuration = 0.05f;
	public static readonly Color DollDim_Color = new Color (0.7f, 0.7f, 0.7f, 1f);
	public static readonly Color DollHighlight_Color = new Color (1f, 1f, 1f, 1f);
	/// <summary>
	/// Sentinel for chainPointerId meaning no pointer owns a chain; real pointer ids are small
	/// integers, so events never match it and drag or release events are ignored while it is set.
	/// </summary>
	const int InvalidPointerId = int.MinValue;

	/// <summary>
	/// Caches the Animator hash of the ChainSubstantial parameter so Chain_OnChanged can set it by
	/// integer id.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void Init () {
		ChainSubstantialId = Animator.StringToHash ("ChainSubstantial");
	}

	public static int ChainSubstantialId { get; private set; }

	/// <summary>
	/// Off has the same value as NotReady, so a comparison against either name gives the same
	/// result.
	/// </summary>
	public enum States {
		NotReady,
		Running,
		Finished,
		// The name Game uses for the idle state.
		Off = NotReady
	}

	States state;

	public States State {
		get {
			return state;
		}
	}

	[Header ("Components")]

	[SerializeField]
	PlayEnvironment environment;

	public PlayEnvironment Environment {
		get {
			return environment;
		}
	}

	[SerializeField]
	Animator animator;

	[Header ("Team Members")]

	[SerializeField]
	int teamMemberCount;

	[System.Serializable]
	class TeamMember {

		public Character Character;
		public Assist Assist;
		public int LevelIndex;
		public AssistTeamMemberView View;

	}

	/// <summary>
	/// One entry per team member, rebuilt by BeginRun and CycleAssist and emptied by CleanRun;
	/// Assist is null for members whose character has none, so loops that touch Assist test it
	/// first.
	/// </summary>
	TeamMember[] teamMembers = new TeamMember[0];

	/// <summary>
	/// Reports the serialized inspector value, not the length of teamMembers, which BeginRun sizes
	/// from the Team singleton.
	/// </summary>
	public int TeamMemberCount {
		get {
			return teamMemberCount;
		}
	}

	/// <summary>
	/// Returns null for an index at or past the end of teamMembers, which includes any index before
	/// BeginRun while the array is empty.
	/// </summary>
	public Assist GetAssist (int index) {
		if (teamMembers.Length > index)
			return teamMembers[index].Assist;

		return null;
	}

	/// <summary>
	/// Set once stock is above zero so member particles play only on that transition;
	/// UpdateAssistChargeViews clears it when stock falls back to zero.
	/// </summary>
	bool assistHasPlayedAnimation = false;

	[Header ("Drops")]

	[SerializeField]
	int dropTypeCount;

	/// <summary>
	/// Drops of the chain most recently passed to ConsumeDrops, handed to the score counter by
	/// AddScore; each ConsumeDrops call replaces the list.
	/// </summary>
	List<Drop> dropToAddScore = new List<Drop> ();

	[System.Serializable]
	public class DropSource {
		public Drop Prefab;
		public List<Drop> Pool;
	}

	[SerializeField]
	DropSpawn dropSpawn;

	[SerializeField]
	Drop baseDropPrefab;

	/// <summary>
	/// Character drop sources indexed by source index, built by BeginRun from its dropCharacters
	/// argument; GetDropSource maps the index equal to their count to chefHatSource.
	/// </summary>
	DropSource[] dropSources;

	/// <summary>
	/// Stack of forced drop type ids; UpdateDropLaunching uses the most recently added one while
	/// any remain and the tutorial allows assists.
	/// </summary>
	readonly List<int> dropTypeOverrides = new List<int> ();

	/// <summary>
	/// Seconds of accumulated frame time per launched drop, counted only while fewer drops than the
	/// limit are active.
	/// </summary>
	[SerializeField]
	float dropPeriod;

	[SerializeField]
	int dropDesiredCount;

	/// <summary>
	/// Fraction of each source's even share of dropDesiredCount that BeginRun creates in advance.
	/// </summary>
	[SerializeField]
	float dropPoolWarmingFactor;

	/// <summary>
	/// BeginRun starts dropTimer at minus this value, so with a delay of 1 and dropPeriod 0.5 the
	/// first drop comes after 1.5 seconds spent below the drop limit.
	/// </summary>
	[SerializeField]
	float initialDropDelay;

	/// <summary>
	/// Drops currently in play, in registration order; RegisterDrop appends to it and ReleaseDrop
	/// removes from it.
	/// </summary>
	List<Drop> drops;

	List<Drop> dropsTransitioning;

	public int DropTypeCount {
		get {
			return dropTypeCount;
		}
		set {
			dropTypeCount = value;
		}
	}

	public int DropCount {
		get {
			return drops.Count;
		}
	}

	public Drop GetDrop (int index) {
		return drops[index];
	}

	[SerializeField]
	DollSimpleAnimator dollSimpleAnimator;

	float dropTimer;

	[SerializeField]
	float dropScaleWide;

	[SerializeField]
	float dropScaleTall;

	[SerializeField]
	ChainHighlighter highlighter;

	/// <summary>
	/// Material taken from the first registered drop's first sprite renderer and reapplied to each
	/// drop as it is registered or consumed; defaultMaterialSet stops it being replaced until Awake
	/// runs again.
	/// </summary>
	[HideInInspector]
	public Material dollDefaultMaterial;

	bool defaultMaterialSet = false;

	[SerializeField]
	Material highlightDollMaterial;

	[Header ("Chef Hat")]

	Drop queuedChefHat;

	[SerializeField]
	Drop chefHatDropPrefab;

	DropSource chefHatSource;

	ParticleSystem chefHatParticles;

	/// <summary>
	/// Scale of the first chef hat ScaleDrop sees; any chef hat whose scale already differs from it
	/// is not scaled again.
	/// </summary>
	Vector3 defaultChefHatSize = new Vector3 (0f, 0f, 0f);

	bool hasSetDefaultChefHatSize = false;

	[Header ("Touching")]

	[SerializeField]
	float touchRadius;

	[SerializeField]
	float dragBridgeDistance;

	/// <summary>
	/// Reused result buffers for the non-allocating physics queries, sized 16 in Awake; hits beyond
	/// that count are not reported.
	/// </summary>
	Collider2D[] touchHits;

	RaycastHit2D[] dragHits;

	/// <summary>
	/// Pointer id that started the current chain, or InvalidPointerId; drag, end-drag and
	/// pointer-up events from any other pointer are ignored.
	/// </summary>
	int chainPointerId;

	public Chain chain;

	[SerializeField]
	int minimumChainLength;

	/// <summary>
	/// chainScoresPer100 is indexed by chain length minus one, and chains longer than the table use
	/// its last entry.
	/// </summary>
	[Header ("Scoring")]

	[SerializeField]
	int[] chainScoresPer100;

	/// <summary>
	/// Sum of every member's GetScorePer100, set by BeginRun or CycleAssist; ConsumeDrops divides
	/// by 100, so a total of 100 acts as a factor of one.
	/// </summary>
	int teamScorePer100;

	int score;

	[SerializeField]
	public ScoreCounter scoreCounter;

	[Header ("Timing")]

	[SerializeField]
	float initialPlayEntryTime;

	[SerializeField]
	int countdownDelay;

	[SerializeField]
	float playTimeDuration;

	/// <summary>
	/// Seconds left in the pre-round countdown. While it is positive the round timer does not run
	/// and OnAssistButtonPressed is ignored. Chain starts are also refused, unless the tutorial has
	/// paused the timer.
	/// </summary>
	float playEntryTime;

	bool hasPlayedCountdown = false;

	/// <summary>
	/// Length the timer view treats as the full session: the base duration after BeginRun, and the
	/// raised remaining time after OnExtendedPlaySession.
	/// </summary>
	float currentSessionDuration;

	float playTimeRemaining;

	[SerializeField]
	TimerViewCountdown timerView;

	[SerializeField]
	AudioClip timeEndingAudio;

	[SerializeField]
	float timeEndingTime;

	enum CurrentMusic {
		Menu,
		Game,
		TimeEnding
	}

	CurrentMusic currentMusic = CurrentMusic.Menu;

	/// <summary>
	/// Position of the time-ending clip when a pause switched to menu music, so PlayTimeEndingMusic
	/// resumes from there; reset to zero at round start and on extension.
	/// </summary>
	float timeEndingMusicPlaybackPosition = 0;

	public bool IsInteractable {
		get {
			return !IsPlayTimeOver;
		}
	}

	public bool IsPlayTimeOver {
		get {
			return playTimeRemaining <= 0f;
		}
	}

	public float PlayTimeRemaining {
		get {
			return playTimeRemaining;
		}
	}

	[Header ("Assist")]

	[SerializeField]
	int assistCapacity;

	[SerializeField]
	float assistChargePerDrop;

	[SerializeField]
	AudioClip assistSound;

	[SerializeField]
	UnityEngine.UI.Image assistScreenDim;

	/// <summary>
	/// Whole assist uses banked, clamped to assistCapacity; assistCharge holds the fractional
	/// progress toward the next one, between 0 and 1.
	/// </summary>
	int assistStock;

	float assistCharge;

	[SerializeField]
	AssistMeter assistMeter;

	[Header ("Finish")]

	[SerializeField]
	float finishEventPeriod;

	[SerializeField]
	float finishFinalDuration;

	/// <summary>
	/// Finish grace timer: it counts from finishEventPeriod down to zero, then from zero down to
	/// minus finishFinalDuration; UpdatePlaySequence resets it while a held chain or the continue
	/// dialog keeps the round open.
	/// </summary>
	float finishExtraTime;

	/// <summary>
	/// Becomes true once the continue dialog has been shown in this run, so it is offered at most
	/// once.
	/// </summary>
	bool presentedContinue;

	[Header ("Substantial Chain")]

	[SerializeField]
	ParticleSystem chefHatSpawnParticles;

	[SerializeField]
	ParticleSystem[] substantialChainParticles;

	[SerializeField]
	AnimationCurve substantialChainParticlesRatePerLink;

	[Header ("Recording")]

	PlayRecord playRecord;

	public int AssistStock {
		get {
			return assistStock;
		}
	}

	public float AssistCharge {
		get {
			return assistCharge;
		}
	}

	public bool IsAssistActive {
		get {
			for (int i = 0; i < teamMembers.Length; i++) {
				// A member whose character has no assist is skipped.
				if (teamMembers[i].Assist && teamMembers[i].Assist.IsRunning)
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Like IsAssistActive, but counts only running assists that are DropModifierAssist.
	/// </summary>
	public bool IsRainbowAssistActive {
		get {

			for (int i = 0; i < teamMembers.Length; i++) {

				if (teamMembers[i].Assist && teamMembers[i].Assist.IsRunning
					&& (teamMembers[i].Assist is DropModifierAssist))
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// While this is true, UpdatePlaySequence skips its timer branch and takes the finish-sequence
	/// branch instead.
	/// </summary>
	public bool IsActiveAssistPausingTime {
		get {
			for (int i = 0; i < teamMembers.Length; i++) {
				if (teamMembers[i].Assist && teamMembers[i].Assist.PausesTime
					&& teamMembers[i].Assist.IsRunning)
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// True once the entry countdown has reached Mathf.Epsilon or below, or while the tutorial
	/// pauses the timer.
	/// </summary>
	public bool IsAssistPressAllowed {
		get {
			return
				playEntryTime <= Mathf.Epsilon
				|| Tutorial.State.Play.IsTimerPaused;
		}
	}

	public PlayRecord PlayRecord {
		get { return playRecord; }
	}

	/// <summary>
	/// At -1 the one-shot view refresh in LateUpdate is off; OnExtendedPlaySession sets it to 0 so
	/// the next LateUpdate refreshes once and moves it to 1.
	/// </summary>
	int framesSinceExtendedPlaySession;

	[Header ("Other")]

	[SerializeField]
	AudioClip stirSound;

	Vector2 worldPosition;

	/// <summary>
	/// Starts with empty collections and no chain owner, so DropCount, GetAssist and the assist
	/// checks return empty results before BeginRun.
	/// </summary>
	protected void Awake () {
		Register ();
		state = States.NotReady;
		teamMembers = new TeamMember[0];
		drops = new List<Drop> ();
		touchHits = new Collider2D[16];
		dragHits = new RaycastHit2D[16];
		chainPointerId = InvalidPointerId;
		defaultMaterialSet = false;
	}

	/// <summary>
	/// The handler stays subscribed only while the component is enabled; OnDisable removes the same
	/// handler, so a disabled Play gets no chain notifications.
	/// </summary>
	public void OnEnable () {
		chain.OnChainChanged += Chain_OnChanged;
	}

	public void OnDisable () {
		chain.OnChainChanged -= Chain_OnChanged;
	}

	/// <summary>
	/// The timers copy this value in the next BeginRun, but IncreaseTimer's cap and the duration
	/// Finish records read it right away.
	/// </summary>
	public void SetPlayTimeDuration (float playTimeDuration) {
		this.playTimeDuration = playTimeDuration;
	}

	/// <summary>
	/// Starts a round and must run before the first Running LateUpdate. Team members are built
	/// first because PlayMenu.Begin receives their assists. Character sources are built before the
	/// chef hat source, which gets dropSources.Length as its argument, the index GetDropSource maps
	/// to chefHatSource.
	/// </summary>
	public void BeginRun (Character[] dropCharacters) {
		state = States.Running;

		timeEndingMusicPlaybackPosition = 0;

		environment.ChangeElementVisibility (true);

		teamScorePer100 = 0;

		teamMembers = new TeamMember[Singleton<Team>.Shared.MemberCount];

		for (int i = 0; i < Singleton<Team>.Shared.MemberCount; i++) {

			Character character = Singleton<Team>.Shared.GetMember (i);

			CharacterRecord record = Player.Shared.GetRecord (character);

			Assist assist = null;

			if (character.Assist) {

				// Each run gets its own instantiated copy of the character's assist, parented
				// under Play, so CleanRun can end and destroy the copy while the character keeps
				// its own.
				assist = Instantiate (character.Assist);

				assist.Init(0); //NOTE: 0 is just a 'safe fallback'

				Hierarchy.ChangeParent (assist, this, false);
			}

			teamScorePer100 += record.GetScorePer100 ();

			// Views are matched to members by index, so PlayMenu's AssistTeamMemberViews needs at
			// least MemberCount entries.
			AssistTeamMemberView teamMemberView = Singleton<PlayMenu>.Shared.AssistTeamMemberViews[i];
			teamMemberView.BeginPlay ();

			teamMembers[i] = new TeamMember () {
				Character = character,
				Assist = assist,
				LevelIndex = record.LevelIndex,
				View = teamMemberView
			};
		}

		var activeTeamMembers = new PlayMenu.ActiveTeamMember[teamMembers.Length];

		for (int i = 0; i < teamMembers.Length; i++) {

			TeamMember teamMember = teamMembers[i];

			activeTeamMembers[i] = new PlayMenu.ActiveTeamMember () {
				Character = teamMember.Character,
				Assist = teamMember.Assist
			};
		}

		Singleton<PlayMenu>.Shared.Begin (activeTeamMembers);

		dropSources = new DropSource[dropCharacters.Length];

		for (int i = 0; i < dropSources.Length; i++) {

			var dropSource = new DropSource () {
				Pool = new List<Drop> ()
			};

			Drop prefab = baseDropPrefab.CreatePrefab (dropCharacters[i], i);
			Hierarchy.ChangeParent (prefab, this, false);
			dropSource.Prefab = prefab;

			// Each pool gets an even share of the desired count scaled by the warming factor: 20
			// desired, 4 characters and a factor of 1.5 give (int)(5 * 1.5) = 7 drops per source,
			// scaled here once and reused by ObtainDrop without scaling again.
			int count = (int) (((float) dropDesiredCount / dropSources.Length) * dropPoolWarmingFactor);
			for (int j = 0; j < count; j++) {
				Drop drop = prefab.Create ();
				drop.gameObject.SetActive (false);

				dropSource.Pool.Add (drop);

				ScaleDrop (drop);

				Hierarchy.ChangeParent (drop, this, false);
			}

			dropSources[i] = dropSource;
		}

		chefHatSource = new DropSource () { Pool = new List<Drop> () };
		chefHatSource.Prefab = chefHatDropPrefab.CreatePrefab (dropSources.Length);
		Hierarchy.ChangeParent (chefHatSource.Prefab, this, false);

		StartCountDownTimer ();

		currentSessionDuration = playTimeDuration;
		playTimeRemaining = playTimeDuration;

		// The MoreTime boost only extends playTimeRemaining; currentSessionDuration stays at the
		// base duration.
		if (Singleton<Boosts>.Shared.GetState(BoostNames.MoreTime))
			playTimeRemaining += Singleton<Boosts>.Shared.MoreTimeAmount;

		timerView.ShowTime (playTimeRemaining, currentSessionDuration, false);

		score = 0;
		scoreCounter.Reset ();

		//assists
		assistCharge = 0;
		assistStock = 0;
		assistMeter.Clear (assistCapacity);

		//launching
		dropTimer = -initialDropDelay;

		//recording
		Character[] team = new Character[Singleton<Team>.Shared.MemberCount];
		for (int i = 0; i < Singleton<Team>.Shared.MemberCount; i++) {
			team[i] = Singleton<Team>.Shared.GetMember (i);
		}
		// The record gets its own array of the current team and collects chains, extensions and
		// assist use until Finish.
		playRecord = new PlayRecord (team);

		// Primes the finish grace timer and allows one continue offer in this run.
		finishExtraTime = finishEventPeriod;
		presentedContinue = false;

		chain.NotifyPlayBegan ();

		// music
		PlayGameMusic ();


		//extended play session
		framesSinceExtendedPlaySession = -1;
	}


	/// <summary>
	/// Rebuilds assists and views like BeginRun, and the team's score multiplier from the new
	/// members.
	/// </summary>
	public void CycleAssist () {
		teamScorePer100 = 0;

		teamMembers = new TeamMember[Singleton<Team>.Shared.MemberCount];

		for (int i = 0; i < Singleton<Team>.Shared.MemberCount; i++) {

			Character character = Singleton<Team>.Shared.GetMember (i);

			CharacterRecord record = Player.Shared.GetRecord (character);

			Assist assist = null;

			if (character.Assist) {

				assist = Instantiate (character.Assist);

				assist.Init(0); //NOTE: 0 is just a 'safe fallback'

				Hierarchy.ChangeParent (assist, this, false);
			}

			// ConsumeDrops reads the new total from here on, so later chains score with the new
			// team's multiplier.
			teamScorePer100 += record.GetScorePer100 ();

			AssistTeamMemberView teamMemberView = Singleton<PlayMenu>.Shared.AssistTeamMemberViews[i];
			teamMemberView.BeginPlay ();

			teamMembers[i] = new TeamMember () {
				Character = character,
				Assist = assist,
				LevelIndex = record.LevelIndex,
				View = teamMemberView
			};
		}

		var activeTeamMembers = new PlayMenu.ActiveTeamMember[teamMembers.Length];

		for (int i = 0; i < teamMembers.Length; i++) {

			TeamMember teamMember = teamMembers[i];

			activeTeamMembers[i] = new PlayMenu.ActiveTeamMember () {
				Character = teamMember.Character,
				Assist = teamMember.Assist
			};
		}
	}


	/// <summary>
	/// Destroys everything the run created: the chain is discarded and cleaned, active drops are
	/// destroyed, pools and prefabs go through CleanDropSource, and assists are ended before their
	/// objects are destroyed. The state is set by the callers.
	/// </summary>
	void CleanRun () {
		timerView.StopCountdown ();

		environment.ChangeElementVisibility (false);

		DiscardChain ();
		chain.Clean ();

		dollSimpleAnimator.Discard ();

		// Active drops are destroyed directly rather than released, because their pools are
		// destroyed just after.
		for (int i = 0; i < drops.Count; i++) {
			Destroy (drops[i].gameObject);
		}
		drops.Clear ();

		for (int i = 0; i < dropSources.Length; i++) {

			DropSource dropSource = dropSources[i];

			CleanDropSource (dropSource);
		}

		dropSources = new DropSource[0];

		CleanDropSource (chefHatSource);
		chefHatSource = null;

		for (int i = 0; i < teamMembers.Length; i++) {

			TeamMember teamMember = teamMembers[i];

			Assist assist = teamMember.Assist;

			if (assist && assist.IsRunning)
				assist.End ();

			if (assist)
				Destroy (assist.gameObject);
		}

		teamMembers = new TeamMember[0];

		scoreCounter.ManualDestroyTMP ();

		SoundPlayer.PlayMenuMusic();
	}

	/// <summary>
	/// Unloads the doll and portrait assets of the source's character when there is one, then
	/// destroys the prefab and each pooled drop immediately.
	/// </summary>
	void CleanDropSource (DropSource dropSource) {
		Character dropCharacter = dropSource.Prefab.Character;

		if (dropCharacter != null) {
			dropCharacter.UnloadDoll ();
			dropCharacter.UnloadPortraits ();
		}

		if (dropSource.Prefab.gameObject != null)
			DestroyImmediate (dropSource.Prefab.gameObject);

		for (int j = 0; j < dropSource.Pool.Count; j++) {
			if (dropSource.Pool != null && dropSource.Pool[j] != null)
				DestroyImmediate (dropSource.Pool[j].gameObject);
		}
	}

	public void CleanFinishedRun () {
		CleanRun ();
		state = States.NotReady;
	}

	/// <summary>
	/// CleanFinishedRun follows Finish, while this abandons a run in progress and discards the
	/// chain first.
	/// </summary>
	public void DiscardRun () {
		DiscardChain ();
		CleanRun ();
		state = States.NotReady;
	}

	/// <summary>
	/// Ends the round. The chain is ended or discarded and the assists stop. The play record is
	/// finished with the base playTimeDuration and handed to Player.ConsumePlay, and a coroutine
	/// presents the result. The state stays Finished until CleanFinishedRun.
	/// </summary>
	public void Finish () {
		EndOrDiscardChain ();

		state = States.Finished;

		foreach (TeamMember teamMember in teamMembers) {

			Assist assist = teamMember.Assist;

			if (assist == null)
				continue;

			if (assist.IsRunning)
				assist.End ();

			// Reached once for each member that has an assist; members without one skip it through
			// the continue above.
			Singleton<PlayMenu>.Shared.BuffTimer.ClearRainbowEffect ();
		}

		Singleton<PlayMenu>.Shared.ClearVignette (wasPaused: false);

		// PresentPlayResult removes this dim once the post-game screen is shown.
		Singleton<PlayMenu>.Shared.foregroundDimInstance =
			Singleton<PlayMenu>.Shared.CreateForegroundDim (new Color (0f, 0f, 0f, 0.8f));

		playRecord.Finish (
			playDuration: playTimeDuration,
			score: score
		);

		PlayResult playResult =
			Player.Shared.ConsumePlay (playRecord);

		StartCoroutine (PresentPlayResult (playResult));

		SoundPlayer.PlayMenuMusic();
	}

	/// <summary>
	/// Every member's post-game animation starts at once and the loop below waits on each in turn,
	/// so the total wait is the longest animation; 1.5 more seconds follow when there was at least
	/// one member.
	/// </summary>
	protected IEnumerator PresentPlayResult (PlayResult playResult) {
		yield return new WaitForRealSeconds (0.1f);

		var yields = new List<YieldInstruction> ();

		/* there are too many variations to have a static preset number of
		 * animations. It may be worthwhile to use something like
		 * bool TeamMemberView.Animating { get; } to loop wait
		 */
		bool anyTeamMember = false;

		int memberIndex = 0;
		while (memberIndex < teamMembers.Length) {

			TeamMember member = teamMembers[memberIndex];

			member.View.RemoveDollCanvasComponent ();

			yields.Add (StartCoroutine (member.View.AnimatePostGame (
				result: playResult,
				memberIndex: memberIndex
			)));

			anyTeamMember = true;

			memberIndex++;
		}

		foreach (var yieldable in yields) {
			yield return yieldable;
		}

		if (anyTeamMember) { yield return new WaitForRealSeconds (1.5f); }

		Singleton<Game>.Shared.ShowPostGame (playResult);

		Singleton<PlayMenu>.Shared.RemoveForegroundDim (
			Singleton<PlayMenu>.Shared.foregroundDimInstance);
	}

	/// <summary>
	/// With framesSinceExtendedPlaySession at 0 the first block runs once and moves it to 1; at -1
	/// it never runs. Launching and the round sequence advance only while Running.
	/// </summary>
	protected void LateUpdate () {

		if (framesSinceExtendedPlaySession >= 0
			&& framesSinceExtendedPlaySession < 1) {

			framesSinceExtendedPlaySession += 1;

			// this way we don't need to wait on a button input to show changes.
			UpdateAssistChargeViews (0.0f);
		}


		if (state == States.Running) {
				UpdateDropLaunching ();
				UpdatePlaySequence ();
		}
	}

	/// <summary>
	/// Pushes a forced drop type and returns its id for a later RemoveDropTypeOverride; -1 picks a
	/// random character source from 0 to dropSources.Length - 1.
	/// </summary>
	public int CreateDropTypeOverride (int typeId = -1) {
		if (typeId == -1) { typeId = Random.Range (0, dropSources.Length); }

		dropTypeOverrides.Add (typeId);

		return typeId;
	}

	/// <summary>
	/// List.Remove drops the first equal id, which is the same as any later duplicate, so
	/// overlapping overrides of one type each need their own removal.
	/// </summary>
	public void RemoveDropTypeOverride (ref int typeId) {
		dropTypeOverrides.Remove (typeId);

		//remove ref for simplicity on callers side
		typeId = -1;
	}


	/// <summary>
	/// Launches drops while fewer than the limit are active, with the tutorial's DropLimit taking
	/// precedence over dropDesiredCount. The source index comes from the tutorial override first,
	/// then the newest drop type override, then a random character source.
	/// </summary>
	void UpdateDropLaunching () {
		var limit =
			Tutorial.State.Play.DropLimit ?? dropDesiredCount;

		if (drops.Count < limit) {
			// independent timer, with drops.Count as soft maximum
			dropTimer += Time.deltaTime;
			while (dropTimer > dropPeriod) {
				dropTimer -= dropPeriod;

				int prefabIndex;

				if (Tutorial.State.Play.PrefabIndexOverride != null) {
					prefabIndex =
						Tutorial.State.Play.PrefabIndexOverride.Value;
				}
				else if (!Tutorial.State.Play.PreventAssists
					&& dropTypeOverrides.Count > 0) {
					prefabIndex = dropTypeOverrides[dropTypeOverrides.Count - 1];
				} else { prefabIndex = Random.Range (0, dropSources.Length); }

				Drop drop = ObtainDrop (prefabIndex);

				if (drop != null) { LaunchDrop (drop); }

				// ObtainDrop adds at most one drop to a count that started below the limit, so
				// this holds after the first pass: one drop launches per frame at most, and extra
				// accumulated time is discarded.
				if (limit >= drops.Count) {
					// no need to account for remaining time
					dropTimer = 0f;
					break;
				}
			}
		}
	}


	public Vector3 GetRandomSpawnPosition () {
		return dropSpawn.GetNextSpawnPosition ();
	}

	/// <summary>
	/// Launch an existing Drop (could be new or recycled)
	/// </summary>
	public void LaunchDrop (Drop drop) {
		// ForceConsistentSpawning places drops in fixed slots. The drop being launched is already
		// registered, so with DropLimit 3 and this drop as the only active one, slot 0 of 3 is
		// used.
		Vector3 position;

		if (Tutorial.State.Play.ForceConsistentSpawning) {

			int upperBound =
				Mathf.Max(Tutorial.State.Play.DropLimit ?? 1, 1);

			position = dropSpawn.GetConsistentSpawnPosition(
				// subtract one from idx to account for recently removed drop
				Mathf.Clamp (drops.Count - 1, 0, upperBound),
				upperBound
			);
		} else { position = GetRandomSpawnPosition (); }

		LaunchDrop (drop, position);
	}

	/// <summary>
	/// Launch an existing Drop (could be new or recycled) at a given
	/// position
	/// </summary>
	public void LaunchDrop (Drop drop, Vector3 position) {
		if (drop == null) { return; }

		drop.Launch (position);
	}

	/// <summary>
	/// Advances the round on each Running frame. The first branch runs while time remains and no
	/// running assist pauses time, and handles tutorial pauses, the entry countdown, the round
	/// timer and the music. Otherwise the finish sequence runs: it waits while the owning pointer
	/// still holds links, then lets the grace timer run down and waits for assists that can block
	/// the finish. After the final duration it offers the continue dialog once, or calls Finish.
	/// </summary>
	void UpdatePlaySequence () {
		if (!IsPlayTimeOver && (!IsAssistActive || !IsActiveAssistPausingTime)) {
			if (Tutorial.State.Play.IsTimerPaused) { return; }

			// pausing countdown while dialog is open
			if (Tutorial.State.Play.PauseTimerDuringDialog
				&& Singleton<TutorialOverlay>.Shared.IsDialogOpen) {
				return;
			}

			if (playEntryTime > 0f) {
				playEntryTime -= Time.deltaTime;

				//only set once per round
				if (!hasPlayedCountdown) {
					// Passes the countdown view the remaining entry time minus countdownDelay
					// rounded to whole seconds: about 4 seconds with a delay of 1 gives 3.
					timerView.RunCountDown (Mathf.RoundToInt(playEntryTime - countdownDelay), countdownDelay);
					hasPlayedCountdown = true;
				}
				return;
			}

			playTimeRemaining -= Time.deltaTime;
			// Ending the chain the moment time runs out, and priming the grace timer, means the
			// finish sequence starts on the next frame with a full grace period.
			if (IsPlayTimeOver) {
				EndOrDiscardChain ();
				finishExtraTime = finishEventPeriod;
			}

			timerView.ShowTime (playTimeRemaining, currentSessionDuration);

			// Below timeEndingTime the time-ending clip starts. A zero timeScale switches to menu
			// music and remembers the time-ending position. With 10 or more seconds left, as after
			// extra time, game music returns.
			if (PlayTimeRemaining <= timeEndingTime
				&& currentMusic != CurrentMusic.TimeEnding
				&& Time.timeScale != 0) {
				PlayTimeEndingMusic();
			} else if (Time.timeScale == 0 && currentMusic != CurrentMusic.Menu) {

				if (currentMusic == CurrentMusic.TimeEnding) {
					timeEndingMusicPlaybackPosition = SoundPlayer.GetCurrentMusicPos();
				}
				PlayMenuMusic();

			} else if (PlayTimeRemaining >= 10.0f
				&& currentMusic != CurrentMusic.Game
				&& Time.timeScale != 0) {
				PlayGameMusic ();
			}
		} else {
			// stop chain if player has it going
			if (chainPointerId != InvalidPointerId && chain.Count > 0) {
				finishExtraTime = finishEventPeriod; // shouldn't jump right to this after
				return;
			} else if (chainPointerId != InvalidPointerId || chain.Count > 0) {
				EndOrDiscardChain ();
			}

			// soft wait
			if (finishExtraTime > 0f) {
				// With finishEventPeriod 1 and finishFinalDuration 0.5, about 1 second passes
				// here. Any blocking assists are then waited out, and the timer runs from 0 to
				// -0.5 before the continue check.
				finishExtraTime -= Time.deltaTime;
				return;
			}

			// soft wait for any assists still fulfilling their rule
			for (int i = 0; i < teamMembers.Length; i++) {
				TeamMember teamMember = teamMembers[i];

				Assist assist = teamMember.Assist;

				if (!assist) { continue; }

				if (assist.IsRunning && assist.CanBlockPlayFinish) {
					return;
				}
			}

			//ends when it reaches below -finishFinalDuration
			if (finishExtraTime > -finishFinalDuration) {
				finishExtraTime -= Time.deltaTime;
				return;
			}

			// While the continue dialog is open this branch is taken each time the final duration
			// runs out, and zeroing finishExtraTime repeats the final wait instead of finishing.
			// Once the dialog closes without extra time, presentedContinue prevents a second offer
			// and Finish runs.
			if (Singleton<ContinueDialog>.Shared.Menu.IsBegun
				//let there be ONE chance for state 1 to move to 2
				|| (!presentedContinue
				&& !Tutorial.State.Play.PreventContinue
				&& Singleton<ContinueDialog>.Shared.ShowIfReady())) {

				for (int i = 0; i < teamMembers.Length; i++) {
					TeamMember teamMember = teamMembers[i];

					//so invisible people don't with when canvas outlives doll-simple-anim
					teamMember.View.RemoveDollCanvasComponent ();
				}

				// past a certain point, we don't want to pause at all
				presentedContinue = true;

				// let players keep chaining
				finishExtraTime = 0;

				//stop 'time ending' music, go back to menu music
				PlayMenuMusic ();


			} else {
				Finish ();
			}
		}
	}

	/// <summary>
	/// These wrappers keep currentMusic matched to what SoundPlayer plays, and UpdatePlaySequence
	/// reads it so it does not restart the same track every frame.
	/// </summary>
	void PlayMenuMusic () {
		SoundPlayer.PlayMenuMusic ();
		currentMusic = CurrentMusic.Menu;
	}

	void PlayGameMusic () {
		SoundPlayer.PlayGameMusic ();
		currentMusic = CurrentMusic.Game;
	}

	void PlayTimeEndingMusic () {
		SoundPlayer.SwapMusicClip (timeEndingAudio, 0.2f, timeEndingMusicPlaybackPosition);
		currentMusic = CurrentMusic.TimeEnding;
	}

	/// <summary>
	/// Restarts the entry countdown from initialPlayEntryTime, and lets UpdatePlaySequence start
	/// the countdown view again.
	/// </summary>
	public void StartCountDownTimer () {
		playEntryTime = initialPlayEntryTime;
		hasPlayedCountdown = false;
	}

	/// <param name="time">restores play timer to this value when continuing
	/// and in timers-extended mode</param>
	public void OnExtendedPlaySession (float time) {
		//game music
		SoundPlayer.PlayGameMusic();
		timeEndingMusicPlaybackPosition = 0;

		playEntryTime = 0.5f;
		// Remaining time only grows: with 2 seconds left and a time of 30, play resumes at 30,
		// which also becomes the full session length for the timer view. StartCountDownTimer,
		// called last, sets the entry countdown to initialPlayEntryTime.
		playTimeRemaining = Mathf.Max (playTimeRemaining, time);
		currentSessionDuration = playTimeRemaining;
		timerView.ShowTime(playTimeRemaining, currentSessionDuration);

		playRecord.NotifyTimeExtended ();

		// for resetting the assist charge view
		framesSinceExtendedPlaySession = 0;

		StartCountDownTimer ();
	}



	/// <summary>
	/// While the score counter is still animating, the chef hat is deferred through QueueChefHat
	/// and null is returned, so callers must handle null. Otherwise a pooled chef hat is registered
	/// and scaled here but not launched.
	/// </summary>
	public Drop CreateChefHat () {
		if (scoreCounter.remainingTime > 0f) {
			StartCoroutine (QueueChefHat (scoreCounter.remainingTime));
			return null;
		}

		Drop drop = ObtainDrop (chefHatSource);
		ScaleDrop (drop);
		return drop;
	}

	/// <summary>
	/// Unlike CreateChefHat, this never waits for the score counter.
	/// </summary>
	public Drop CreateAssistChefHat () {
		Drop drop = ObtainDrop(chefHatSource);
		ScaleDrop(drop);
		return drop;
	}

	/// <summary>
	/// After the wait, launches a chef hat with spawn particles at the first position in
	/// chain.chefHatPositions and removes that position, so each queued hat uses up one stored
	/// position in order. The particle system is created on first use and reused after that.
	/// </summary>
	IEnumerator QueueChefHat (float time) {
		yield return new WaitForRealSeconds (time);

		queuedChefHat = ObtainDrop (chefHatSource);

		if (chefHatParticles == null)
			chefHatParticles = Instantiate (chefHatSpawnParticles);
		
		Hierarchy.ChangeParent (chefHatParticles, this, false);
		chefHatParticles.transform.position = chain.chefHatPositions[0];
		chefHatParticles.Play ();
		ScaleDrop(queuedChefHat);
		LaunchDrop (queuedChefHat, chain.chefHatPositions[0]);
		chain.chefHatPositions.Remove (chain.chefHatPositions[0]);
	}

	/// <summary>
	/// Maps a source index to its pool: 0 to Length - 1 are character sources, Length is the chef
	/// hat, and any other value, negatives included, gives null. With 4 characters, index 4 is the
	/// chef hat and 5 is null.
	/// </summary>
	DropSource GetDropSource (int sourceIndex) {
		int index = sourceIndex;
		if (index < 0)
			return null;

		if (index < dropSources.Length)
			return dropSources[index];
		index -= dropSources.Length;

		if (index == 0)
			return chefHatSource;
		index -= 1;

		return null;
	}

	public Character GetDropCharacter (int sourceIndex) {
		DropSource dropSource = GetDropSource (sourceIndex);
		return dropSource != null ? dropSource.Prefab.Character : null;
	}

	public Drop ObtainDrop (int sourceIndex) {
		DropSource dropSource = GetDropSource (sourceIndex);
		return dropSource != null ? ObtainDrop (dropSource) : null;
	}

	/// <summary>
	/// Takes the first pooled drop, reactivating it and resetting its recycled state and doll
	/// animation, or creates one from the prefab when the pool is empty; either way the drop is
	/// registered as active. A null source or pool gives null.
	/// </summary>
	public Drop ObtainDrop (DropSource source) {
		if (source == null || source.Pool == null)
			return null;

		Drop drop;

		if (source.Pool.Count == 0) {
			drop = source.Prefab.Create ();
			Hierarchy.ChangeParent (drop, this, false);
		} else {
			drop = source.Pool[0];
			source.Pool.RemoveAt (0);
			drop.gameObject.SetActive (true);

			drop.WillRecycle ();
			dollSimpleAnimator.RestoreDefaults (drop.Doll);
		}

		RegisterDrop (drop);

		return drop;
	}

	public void RegisterDrop (Drop drop) {
		drops.Add (drop);

		if(defaultMaterialSet == false)
		{
			dollDefaultMaterial = drop.Doll.SpriteRenderers[0].material;
			defaultMaterialSet = true;
		}
		drop.Doll.ChangeAllMaterials (dollDefaultMaterial);

		// The sort modifier comes from drops.Count after the append, so the nth registered active
		// drop gets modifier n.
		drop.Doll.AppendSortModifier (Doll.SortModifier.DropInstanceIndex (drops.Count));

		// Make chefhat appear like other drops
		if (drop is ChefHatDrop) {
			var chefhatDrop = drop as ChefHatDrop;
			chefhatDrop.chefHatBase.sortingLayerName = "Body";
			chefhatDrop.chefHatBase.sortingOrder = 4500;
			chefhatDrop.chefHatBubble.sortingLayerName = "Body";
			chefhatDrop.chefHatBubble.sortingOrder = 4500;
		}
	}

	/// <summary>
	/// Multiplies x and y by the wide or tall factor, so a second call on a regular drop compounds
	/// the scale. Chef hats are guarded: the first one's scale is remembered, and any chef hat that
	/// already differs from it is left unchanged. With a starting scale of 1 and a factor of 0.8, a
	/// new chef hat becomes 0.8 and a recycled one at 0.8 is skipped.
	/// </summary>
	public void ScaleDrop (Drop drop) {
		if (drop == null) {
			return;
		}
		if (drop is ChefHatDrop) {
			if (hasSetDefaultChefHatSize == false)
			{
				defaultChefHatSize = drop.gameObject.transform.localScale;
				hasSetDefaultChefHatSize = true;
			}
			if (drop.gameObject.transform.localScale != defaultChefHatSize)
			{
				return;
			}
		}
		if (ScreenUtils.IsWide) {
			float x = drop.gameObject.transform.localScale.x * dropScaleWide;
			float y = drop.gameObject.transform.localScale.y * dropScaleWide;
			drop.gameObject.transform.localScale = new Vector3 (x,y,drop.gameObject.transform.localScale.z);
		} else {
			float x = drop.gameObject.transform.localScale.x * dropScaleTall;
			float y = drop.gameObject.transform.localScale.y * dropScaleTall;
			drop.gameObject.transform.localScale = new Vector3 (x,y,drop.gameObject.transform.localScale.z);
		}
	}

	/// <summary>
	/// Returns the drop, deactivated, to its source's pool, or destroys it when its SourceIndex
	/// maps to no source.
	/// </summary>
	public void ReleaseDrop (Drop drop) {
		drops.Remove (drop);
		DropSource source = GetDropSource (drop.SourceIndex);
		if (source != null) {
			source.Pool.Add (drop);
			drop.gameObject.SetActive (false);
		} else {
			Debug.Log (drop.name + " is not pooled");
			Destroy (drop.gameObject);
		}
	}

	/// <summary>
	/// Makes the body of each drop with a character dynamic again; drops without a Character or a
	/// Rigidbody2D are skipped.
	/// </summary>
	public void GravityOn () {
		foreach (Drop drop in drops) {
			if (drop.Character != null) {
				Rigidbody2D body = drop.gameObject.GetComponent<Rigidbody2D> ();
				if (body != null)
					body.isKinematic = false;
			}
		}
	}

	/// <summary>
	/// Freezes drops with a character below world height 3.5 by making their bodies kinematic, and
	/// leaves higher drops falling.
	/// </summary>
	public void GravityOff () {
		foreach (Drop drop in drops) {
			if (drop.Character != null) {
				Rigidbody2D body = drop.gameObject.GetComponent<Rigidbody2D> ();
				if (drop.transform.position.y < 3.5f && body != null) {
					body.isKinematic = true;
				}
			}
		}
	}

	/// <summary>
	/// IsAssisted scores at a flat 100 per 100 and gives no assist charge. DontReleaseDrops leaves
	/// the drops active, with their release left to the caller. Delay postpones the assist meter
	/// update.
	/// </summary>
	public struct ConsumeDropsInfo {
		public bool IsAssisted;
		public bool DontReleaseDrops;
		public float Delay;
	}

	/// <summary>
	/// Scores a consumed chain. Materials are reset, low drops are frozen unless a chef hat is in
	/// the chain, and drops are released unless told otherwise. Score, records and charge then
	/// follow only while Running.
	/// </summary>
	public void ConsumeDrops (Drop[] chain, ConsumeDropsInfo info, int addType) {
		dropToAddScore = new List<Drop> ();

		for (int i = 0; i < chain.Length; i++) {
			dropToAddScore.Add (chain[i]);

			// remove moving chain materials (based off chain size)
			chain[i].Doll.ChangeAllMaterials (dollDefaultMaterial);
		}

		bool isContainChef = false;

		foreach (Drop drop in chain) {
			if(drop is ChefHatDrop){
				isContainChef = true;
			}
		}
		if (!isContainChef)
		{
			GravityOff();
		}

		if (!info.DontReleaseDrops) {
			for (int i = 0; i < chain.Length; i++) {
				Drop drop = chain[i];
				ReleaseDrop (drop);
			}
		}

		// Release happens before this check, so drops still return to their pools after the round
		// stops running, just without score or charge.
		if (state != States.Running) { return; }

		// gain score from matching
		int chainScorePer100;
		if (!info.IsAssisted) {
			chainScorePer100 = chainScoresPer100[
				Mathf.Min (chain.Length - 1, chainScoresPer100.Length - 1)];
		} else {
			chainScorePer100 = 100;
		}

		int teamScorePer100 = Tutorial.State.Play.TeamScoreOverridePer100 ?? this.teamScorePer100;

		// Computed in long and divided by 100 twice: 5 drops at 150 per 100 with a team total of
		// 250 give 5 * 150 * 250 = 187500, then 1875, then 18 points.
		int scoreDelta =
			(int)((long)chain.Length * chainScorePer100 * teamScorePer100 / 100 / 100);

		AddScore (scoreDelta, addType);

		// gain assists from matching
		if (!info.IsAssisted) {
			Analytics.ReportFirstTimeUserFlow (Tutorial.FunnelProgress);

			playRecord.Chains.RecordChain (chain.Length);
		} else {
			playRecord.Chains.NotifyUnchainedMatches (chain.Length);
		}

		if (!info.IsAssisted) {
			GainAssistCharge (chain.Length * assistChargePerDrop, info.Delay);
		}
	}

	/// <summary>
	/// Shows the addition with the current dropToAddScore, so a call from outside ConsumeDrops
	/// reuses the drops of the last consumed chain.
	/// </summary>
	public void AddScore (int scoreDelta, int addType) {
		score += scoreDelta;
		scoreCounter.ShowAddition (scoreDelta, score, dropToAddScore, addType);
	}
	/// <summary>
	/// An amount of exactly -1 resets charge and stock. Otherwise whole units of charge move into
	/// stock, up to assistCapacity, and the fraction stays: 0.7 plus 0.5 gives 1.2, so stock rises
	/// by one and charge becomes 0.2. A full stock clears charge to 0.
	/// </summary>
	public void GainAssistCharge (float amount, float delay = 0) {

		if (Tutorial.State.Play.PreventAssistChargeGain) { return; }

		// -1 resets the charge and stock
		if (amount == -1f) {
			assistCharge = 0;
			assistStock = 0;
			UpdateAssistChargeViews (delay);
			return;
		}

		assistCharge += amount;
		int charge = (int)assistCharge;
		if (charge > 0) {
			assistCharge = Mathf.Clamp (assistCharge - charge, 0f, 1f);
			assistStock = Mathf.Clamp (assistStock + charge, 0, assistCapacity);
		}

		if (assistStock >= assistCapacity) { assistCharge = 0; }

		UpdateAssistChargeViews (delay);
	}

	/// <summary>
	/// Updates the meter, then marks each member's doll ready while stock is positive; member
	/// particles play only on the call where stock goes from zero to positive.
	/// </summary>
	void UpdateAssistChargeViews (float delay = 0) {
		assistMeter.Change (assistStock, assistCharge, assistCapacity, delay);

		if (assistStock == 0) { assistHasPlayedAnimation = false; }

		// for each assist, update view based on whether it should be available
		for (int i = 0; i < teamMembers.Length; i++) {
			TeamMember member = teamMembers[i];

			if (member.View) {
				member.View.Doll.ChangeIsReadyToAssist (assistStock > 0, false);
			}

			if (assistStock > 0 && !assistHasPlayedAnimation) {
				member.View.PlayParticles ();
			}
		}
		if (assistStock > 0) {
			assistHasPlayedAnimation = true;
		}
	}

	/// <summary>
	/// Button entry point: ignored during the entry countdown, then subject to every check in
	/// ActivateAssist.
	/// </summary>
	public void OnAssistButtonPressed (int teamMemberIndex) {
		if (state != States.Running) { return; }

		if (playEntryTime > 0f) { return; }

		ActivateAssist (teamMemberIndex);
	}

	/// <summary>
	/// Activates one member's assist only when the run is Running, the index is within the team,
	/// time remains and no assist is already running. The member must also have a ready assist, and
	/// at least one stock must be banked, which is then spent.
	/// </summary>
	public void ActivateAssist (int teamMemberIndex) {
		if (state != States.Running) { return; }

		if (teamMemberIndex < 0
			|| teamMemberIndex >= Singleton<Team>.Shared.MemberCount) {
			return;
		}

		if (IsPlayTimeOver) { return; }

		for (int i = 0; i < teamMembers.Length; i++) {
			TeamMember teamMember = teamMembers[i];

			if (teamMember.Assist && teamMember.Assist.IsRunning) { return; }
		}

		TeamMember member = teamMembers[teamMemberIndex];

		if (!member.Assist) { return; }

		if (!member.Assist.IsReady) { return; }

		if (assistStock < 1) { return; }

		//will be removed upon assist end
		Singleton<PlayMenu>.Shared.foregroundDimInstance =
			Singleton<PlayMenu>.Shared.CreateForegroundDim (new Color (0f, 0f, 0f, 0.8f));

		assistStock--;

		assistMeter.Change(assistStock, assistCharge, assistCapacity, 0);


		var layerProxy = Singleton<PlayMenu>.Shared
			.GetForegroundDimStack ().gameObject.GetComponent<Canvas> ();
		// Moves the foreground dim stack's canvas to the Body sorting layer while the assist runs.
		layerProxy.sortingLayerName = "Body";

		SoundPlayer.Play (assistSound);

		member.Assist.Activate (teamMemberIndex);

		playRecord.NotifyAssistUsed (teamMemberIndex);
		Analytics.ReportAssistUsed (member.Character);

		UpdateAssistChargeViews ();
	}

	/// <summary>
	/// Restores gravity, clears highlights, plays the stir sound and shakes every active drop.
	/// </summary>
	public void OnShakePressed () {
		GravityOn();

		highlighter.EndHighlighting(highlighter.dropsToHighlight.ToArray());

		SoundPlayer.Play(stirSound);

		for (int i = 0; i < drops.Count; i++)
		{
			Drop drop = drops[i];
			drop.Shake();
		}
	}

	/// <summary>
	/// Adding time never raises the timer above the base round length, nor lowers it.
	/// </summary>
	public void IncreaseTimer (float amount) {
		// With a 60 second base and 55 seconds left, adding 10 gives 60; with 70 seconds left
		// after a continue, adding 5 leaves 70.
		playTimeRemaining = Mathf.Max (playTimeRemaining, Mathf.Min (playTimeRemaining + amount, playTimeDuration));

		timerView.ShowTime(playTimeRemaining,currentSessionDuration, showParticles: true);
	}

	/// <summary>
	/// Records which pointer owns the chain; after this only that pointer's drag, end-drag and
	/// pointer-up events change it.
	/// </summary>
	public void BeginChain (Drop drop, int pointerId) {
		chain.Add (drop);

		chainPointerId = pointerId;

		highlighter.HighLightDropPaths (drops);
	}

	public void AppendChain (Drop drop) {
		chain.Add (drop);
	}

	public void EndOrDiscardChain () {
		chain.EndOrDiscard ();

		ReleaseChain ();
	}

	public void DiscardChain () {
		chain.Discard ();

		ReleaseChain ();
	}

	/// <summary>
	/// After this, events from the former owning pointer no longer match, so whichever of end-drag
	/// and pointer-up arrives second returns early.
	/// </summary>
	void ReleaseChain () {
		chainPointerId = InvalidPointerId;
	}

	/// <summary>
	/// Runs when the chain changes. It refreshes the highlights and, when an animator is set,
	/// updates the substantial flag and the particle emission rate, which is taken from the curve
	/// at the current link count.
	/// </summary>
	void Chain_OnChanged () {

		highlighter.HighLightDropPaths (drops);

		if (animator != null) {
			animator.SetBool (ChainSubstantialId, chain.SubstantialReached);

			foreach (ParticleSystem system in substantialChainParticles) {
				ParticleSystem.EmissionModule emission = system.emission;
				emission.rate = new ParticleSystem.MinMaxCurve {
					constantMax = substantialChainParticlesRatePerLink.Evaluate(chain.Count),
				};
			}
		}
	}

	/// <summary>
	/// Dims each doll and spawns the substantial pop prefab when the chain has at least
	/// substantialLength drops. It then scores the chain without releasing its drops, with the
	/// assist meter update delayed by the pop's GetTimeUntilConsume(0).
	/// </summary>
	public void CreateChainPop (Drop[] dropArray, int substantialLength) {

		for (int i = 0; i < dropArray.Length; i++) {
			dollSimpleAnimator.Push_Tint (dropArray[i].Doll, DollDim_Color, DollDim_InDuration);
		}

		ChainPop pop =
			Instantiate (dropArray.Length >= substantialLength
				? chain.chainPopSubstantialPrefab
				: chain.chainPopPrefab);
		Hierarchy.ChangeParent (pop, this, false);

		pop.drops = dropArray;

		foreach (Drop drop in dropArray) {
			pop.Initialise (drop);
		}


		ConsumeDrops (dropArray,
			new ConsumeDropsInfo {
				IsAssisted = false,
				DontReleaseDrops = true,
				Delay = pop.GetTimeUntilConsume (0)
			},
			addType:1);
	}

	/// <summary>
	/// Returns the nearest drop whose CircleCollider2D is hit, or null. Before a chain starts the
	/// radius is 0, so only drops under the exact point count; during a chain, touchRadius widens
	/// it. A candidate is skipped only when it has a different character or a chain state and its
	/// chain index is below Count - 2.
	/// </summary>
	public Drop GetDropAt (Vector2 worldPosition) {
		float radius = chain.links.Count > 0 ? touchRadius : 0f;

		int hitCount = Physics2D.OverlapCircleNonAlloc (worldPosition, radius, touchHits);

		Drop drop = null;
		float dropToTouchDistance = float.MaxValue;
		for (int i = 0; i < hitCount; i++) {
			Collider2D hit = touchHits[i];

			Drop candidate = hit.GetComponent<Drop> ();
			if (!candidate) {
				continue;
			}

			CircleCollider2D candidateCollider = hit as CircleCollider2D;
			if (!candidateCollider) {
				continue;
			}

			Vector2 candidateCenter = candidate.transform.position;
			float candidateToTouchDistance = Vector2.Distance(candidateCenter, worldPosition);
			// The first candidate is always accepted as a baseline; later ones replace it only
			// when they are nearer.
			if (!drop || candidateToTouchDistance < dropToTouchDistance) {

				//skip chain-occupied when matching
				if (chain.links.Count > 0
					&& (candidate.Character != chain.Head.Character
						|| candidate.ChainState != Doll.ChainStates.NoChain)
					&& chain.IndexOf (candidate) < Mathf.Max (chain.Count - 2, 0)) {
					continue;
				}

				drop = candidate;
				dropToTouchDistance = candidateToTouchDistance;
			}

			touchHits[i] = null;
		}

		return drop;
	}

	/// <summary>
	/// True when some pair of head and other colliders lies within dragBridgeDistance and the
	/// straight line between their centres hits no third Drop. A hit on another Drop blocks that
	/// pair and moves on to the next; false means every close pair was blocked or no pair was close
	/// enough.
	/// </summary>
	public bool CanDropsBridge (Drop head, Drop other) {
		for (int headColliderIndex = 0; headColliderIndex < head.CircleColliders.Length; headColliderIndex++) {
			CircleCollider2D headCollider = head.CircleColliders[headColliderIndex];

			for (int otherColliderIndex = 0; otherColliderIndex < other.CircleColliders.Length; otherColliderIndex++) {
				CircleCollider2D otherCollider = other.CircleColliders[otherColliderIndex];

				Vector2 headCenter =
					head.Transform.TransformPoint(headCollider.offset);
				Vector2 otherCenter =
					other.Transform.TransformPoint(otherCollider.offset);

				Vector2 dragLine = otherCenter - headCenter;
				float dragLineMagnitude = dragLine.magnitude;

				if (dragLineMagnitude > dragBridgeDistance)
					continue;

				Vector2 dragDirection = dragLine / dragLineMagnitude;

				int dragHitCount =
					Physics2D.RaycastNonAlloc (headCenter, dragDirection, dragHits,
						dragLineMagnitude);

				bool canBridge = false;

				for (int dragHitIndex = 0; dragHitIndex < dragHitCount; dragHitIndex++) {
					RaycastHit2D dragHit = dragHits[dragHitIndex];

					if (!canBridge &&
						dragHit.collider.gameObject != head.gameObject &&
						dragHit.collider.gameObject != other.gameObject &&
						dragHit.collider.gameObject.GetComponent<Drop> ()) {
						canBridge = true;
						break;
					}
					dragHits[dragHitIndex] = new RaycastHit2D ();
				}

				if (!canBridge)
					return true;
			}
		}
		return false;
	}


	/// <summary>
	/// Starts a chain under the pointer. A running assist other than a DropModifierAssist blocks
	/// it. A new touch from the chain's own pointer discards the chain, while other pointers are
	/// ignored. Tap-action drops may consume the touch first, and the chain starts only for an
	/// eligible drop that no tutorial flag, open dialog or entry countdown blocks.
	/// </summary>
	void IPointerDownHandler.OnPointerDown (PointerEventData eventData) {
		if (state != States.Running) { return; }

		if (!IsInteractable) { return; }

		GravityOn();

		//NOTE: this is done to prevent occurring new chain start during power-use
		for (int i = 0; i < teamMembers.Length; i++) {
			TeamMember teamMember = teamMembers[i];

			if (teamMember.Assist && teamMember.Assist.IsRunning
				&& !(teamMember.Assist is DropModifierAssist)) {
				return;
			}
		}

		if (chain.Count > 0) {
			// quick-removing a chain is performed by swiping the drop off
			if (chainPointerId == eventData.pointerId) {
				DiscardChain ();
			} else {
				return;
			}
		}

		// The entry countdown blocks chain starts unless the tutorial has paused the timer.
		bool tutorialBlocked =
			playEntryTime > Mathf.Epsilon
			&& !Tutorial.State.Play.IsTimerPaused;

		bool dialogBlocked =
			Tutorial.State.Play.PreventChainStartingDuringDialog
				&& Singleton<TutorialOverlay>.Shared.IsDialogOpen;

		Vector2 worldPosition =
			Camera.main.ScreenToWorldPoint (eventData.pointerCurrentRaycast.screenPosition);
		Drop drop = GetDropAt (worldPosition);

		//tutorial interactions override
		if (drop is IDropTapAction && !tutorialBlocked) {
			var tapTutorial = (IDropTapAction)drop;

			// A drop that handles the tap is cleared here, so the same touch cannot also start a
			// chain.
			if (tapTutorial.AttemptInvoke ()) {
				drop = null;
			}
		}

		if (drop && drop.IsEligibleForMatching) { //drop is mutated above
			if (!Tutorial.State.Play.PreventChainStarting
				&& !dialogBlocked
				&& !tutorialBlocked) {
				BeginChain (drop, eventData.pointerId);

				chain.MovePointerPosition (worldPosition);
			}
		}
	}

	void IInitializePotentialDragHandler.OnInitializePotentialDrag (PointerEventData eventData) {
		// Drag events begin on the first movement with no threshold, and the touch never counts as
		// a click.
		eventData.useDragThreshold = false;
		eventData.eligibleForClick = false;
	}

	/// <summary>
	/// Extends or shortens the chain as the owning pointer moves. A drop among the last two links
	/// counts as back-tracking: with four links, touching index 2 within 0.3 world units calls
	/// chain.Pop. Otherwise an eligible drop of the head's character that can bridge from the head
	/// is appended. An open tutorial dialog under either prevent flag discards the chain.
	/// </summary>
	void IDragHandler.OnDrag (PointerEventData eventData) {
		if (state != States.Running) { return; }

		//only the pointer that started the chain may modify it
		if (eventData.pointerId != chainPointerId) { return; }

		Vector2 worldPosition =
			Camera.main.ScreenToWorldPoint (eventData.pointerCurrentRaycast.screenPosition);

		this.worldPosition = worldPosition;

		chain.MovePointerPosition (worldPosition);

		Drop drop = GetDropAt (worldPosition); //NOTE: not enforce-eligible-for-matching

		if (drop) {
				if (chain.IndexOf (drop) >= Mathf.Max (chain.Count - 2, 0)) {
					//allow back-track, but respect active preservation of bail threshold
					if (chain.IndexOf (drop) == chain.Count - 2) {
						float dist = Vector2.Distance (drop.transform.position, worldPosition);
						if (dist <= 0.3f)
							chain.Pop ();
					}
				} else if (
					drop.IsEligibleForMatching
					&& CanDropsBridge (chain.Head, drop)
					&& chain.Head.Character == drop.Character) {
					AppendChain (drop);
				}
		}

		if ((Tutorial.State.Play.PreventChainStartingDuringDialog
			|| Tutorial.State.Play.PreventChainStarting)
			&& Singleton<TutorialOverlay>.Shared.IsDialogOpen) {
			DiscardChain ();
		}
	}

	/// <summary>
	/// Ends or discards the chain at the release position; pointer-up does the same, and only the
	/// first of the two finds a matching pointer id.
	/// </summary>
	void IEndDragHandler.OnEndDrag (PointerEventData eventData) {
		if (state != States.Running) { return; }

		//only the pointer that started the chain may modify it
		if (eventData.pointerId != chainPointerId) { return; }

		Vector2 worldPosition =
			Camera.main.ScreenToWorldPoint (eventData.pointerCurrentRaycast.screenPosition);

		chain.MovePointerPosition (worldPosition);

		EndOrDiscardChain ();
	}

	/// <summary>
	/// Returns early once play time is over, leaving end-drag or the finish sequence to end the
	/// chain.
	/// </summary>
	void IPointerUpHandler.OnPointerUp (PointerEventData eventData) {
		if (state != States.Running) { return; }

		if (!IsInteractable) { return; }

		//only the pointer that started the chain may modify it
		if (eventData.pointerId != chainPointerId) { return; }

		Vector2 worldPosition =
			Camera.main.ScreenToWorldPoint (eventData.pointerCurrentRaycast.screenPosition);

		chain.MovePointerPosition (worldPosition);

		EndOrDiscardChain ();
	}
}
