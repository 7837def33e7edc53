/*
 * Drives the game's top-level flow through the States values: title screen, team selection, a
 * timed play run, then the post-game screens. Each step sets the state, calls
 * UpdateForStateChange, then shows a menu through MenuController. The state field is only written
 * inside this class and is read by others through State. BeginTeamSelection fills the team and may
 * jump straight to ConfirmTeam. ConfirmTeam starts the run on Play, ShowPostGame spends the life
 * and hands the result to PostGameMenu, and FinishPostGame runs quest rollovers. ReturnHome and
 * PlayAgain first settle whatever run Play still holds.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The controller for the primary game state.
/// </summary>
public class Game : Singleton<Game> {

    //
    // States- at any given moment the Game will be in one of these states.
    //
    public enum States {
        NotReady,
        Ready,
        SelectingTeam,
        Playing,
        PostGame,
        PostPostGame
    }

    // The scenes Analytics.NewSceneLoaded takes.
    public enum Scene { }

    public States State {
        get {
            return state;
        }
    }

    //
    // Logic
    //
    protected void Awake() {
        Register();

        // State reads NotReady from here until Start runs.
        state = States.NotReady;
    }

    protected IEnumerator Start() {
        state = States.Ready;
        UpdateForStateChange();

        // Showing the title menu is put off to the next frame, after Ready's framerate and camera
        // mask have already been applied.
        yield return null;

        Singleton<MenuController>.Shared.Show(Singleton<TitleMenu>.Shared);
    }

    public void BeginTeamSelection() {
        Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);

        // With no characters owned there is nothing to choose, so selection is skipped and the run
        // is confirmed at once, never passing through SelectingTeam.
        if (Singleton<Player>.Shared.GetCharactersOwnedCount() == 0) {
            ConfirmTeam();
            return;
        }

        // In tutorial mode and 0 characters owned, we can't add members to the team, so don't.
        if (Singleton<Team>.Shared.MemberLimit > 1) {
            // Tops up the team with owned characters in catalogue order, skipping ones already on
            // it, and stops when the team is full or the list runs out. For example, with a limit
            // of 3, one member already, and owned characters at indices 2, 5 and 7, it adds those
            // at 2 and 5 and stops.
            for (int m = 0; Singleton<Team>.Shared.MemberCount < Singleton<Team>.Shared.MemberLimit && m < Shopdex.Main.Characters.Length; ++m) {
                Character ch = Shopdex.Main.Characters[m];
                CharacterRecord rec = Singleton<Player>.Shared.GetRecord(ch);
                if (!Singleton<Team>.Shared.Contains(ch) && rec.IsOwned) {
                    Singleton<Team>.Shared.AddMember(ch);
                }
            }
        }

        state = States.SelectingTeam;
        UpdateForStateChange();

        Singleton<MenuController>.Shared.Show(Singleton<TeamSelectionMenu>.Shared);
    }

    public void ConfirmTeam() {
        // A life is only checked here; it is spent later in ShowPostGame. Without one the player
        // goes back to the title screen instead of playing.
        if (Singleton<Player>.Shared.CanSpendLife() == false) {
            ReturnHome();
            return;
        }

        state = States.Playing;
        UpdateForStateChange();

        Singleton<MenuController>.Shared.Show(Singleton<PlayMenu>.Shared);

        // These records are gathered only for the analytics report at the end of this method.
        CharacterRecord[] members = new CharacterRecord[Singleton<Team>.Shared.MemberCount];
        var player = Singleton<Player>.Shared;
        for (int i = 0; i < members.Length; ++i) {
            members[i] = player.GetRecord(Singleton<Team>.Shared.GetMember(i));
        }

        // Power boost 1
        if (Singleton<Boosts>.Shared.GetState(BoostNames.FourShopkins)) {
            // The boost sets the drop-type count to 4 before the character pick below reads it.
            Singleton<Play>.Shared.DropTypeCount = 4;
        }

        // Use the tutorial's drop override when it matches the drop count, otherwise pick random characters.
        Character[] chars = Tutorial.State.Play.DropPrefabsOverride != null && Tutorial.State.Play.DropPrefabsOverride.Length == Singleton<Play>.Shared.DropTypeCount
            ? Tutorial.State.Play.DropPrefabsOverride
            : Shopdex.Main.GetRandomCharactersForDrops(Singleton<Play>.Shared.DropTypeCount, Singleton<Team>.Shared.GetMembers());

        // reset drop count so that when extra boosts are used, powerups can change drop count
        Singleton<Play>.Shared.DropTypeCount = 5;

        // The first game gets 30, every later game 60.
        Singleton<Play>.Shared.SetPlayTimeDuration(Singleton<Tutorial>.Shared.IsFirstGame ? 30 : 60);
        Singleton<Play>.Shared.BeginRun(chars);

        Analytics.ReportPlayBegin(members, Singleton<Boosts>.Shared);

        // Clears a leftover foreground dim on the play menu at once and drops the reference to it.
        if (Singleton<PlayMenu>.Shared.foregroundDimInstance != null) {
            Singleton<PlayMenu>.Shared.RemoveForegroundDim(Singleton<PlayMenu>.Shared.foregroundDimInstance, 0);
            Singleton<PlayMenu>.Shared.foregroundDimInstance = null;
        }
    }

    public void ShowPostGame(PlayResult result) {
        // Clear the play menu's fade state
        Singleton<PlayMenu>.Shared.isFading = false;
        Singleton<PlayMenu>.Shared.isFaded = false;
        Singleton<PlayMenu>.Shared.EnableVignettePause(false);

        // Game is over, consume a life.
        using(var save = Persistence.BeginSave()) {
            // Spending inside the save block means the change is written out when the block's
            // Dispose flushes it.
            Singleton<Player>.Shared.TrySpendLife(save);
        }

        Singleton<Tutorial>.Shared.IncrementFTUProgress();
        Analytics.ReportFTUIssueDetail(Analytics.FTU_ISSUE_STEP_01);

        Analytics.ReportFirstTimeUserFlow(Tutorial.FunnelProgress);

        state = States.PostGame;
        UpdateForStateChange();

        Singleton<MenuController>.Shared.Show(Singleton<PostGameMenu>.Shared);
        // The result is handed over only after the post-game menu has been shown.
        Singleton<PostGameMenu>.Shared.BeginPresentation(result);
    }

    public void FinishPostGame() {
        state = States.PostPostGame;
        UpdateForStateChange();

        // Both rollover checks share one save, so their writes are flushed together when the block
        // ends.
        using (var save = Persistence.BeginSave()) {
            Singleton<Player>.Shared.CheckForMainlineQuestRollover(save);
            Singleton<Player>.Shared.UpdateDailyQuestRollover(System.DateTime.Now, true, save);
        }
    }

    public void ReturnHome() {
        // Settles the current run before leaving: a finished run is cleaned, an Off run needs
        // nothing, and any other state, such as a run still going, is discarded.
        switch (Singleton<Play>.Shared.State) {
            case Play.States.Finished:
                Singleton<Play>.Shared.CleanFinishedRun();
                break;

            case Play.States.Off:
                break;

            default:
                Singleton<Play>.Shared.DiscardRun();
                break;
        }

        state = States.Ready;
        UpdateForStateChange();
        Singleton<MenuController>.Shared.Show(Singleton<TitleMenu>.Shared);
    }

    public void PlayAgain() {
        switch (Singleton<Play>.Shared.State) {
            case Play.States.Finished:
                Singleton<Play>.Shared.CleanFinishedRun();
                break;

            case Play.States.Off:
                break;

            default:
                Singleton<Play>.Shared.DiscardRun();
                break;
        }

        // Passing through Ready resets framerate and camera mask before BeginTeamSelection picks
        // the next state, which may be Playing straight away when no characters are owned.
        state = States.Ready;
        UpdateForStateChange();

        BeginTeamSelection();
    }

    private void UpdateForStateChange() {
        // Only Playing and PostGame get the maximum framerate; PostPostGame drops back to the menu
        // rate while the play layer is still drawn.
        Singleton<QualityController>.Shared.SetFramerate((state == States.Playing || state == States.PostGame) ? QualityController.Framerates.Max : QualityController.Framerates.InMenus);

        switch (state) {
            case States.Playing:
            case States.PostGame:
            case States.PostPostGame:
                // OR adds the play layer's bits to the camera mask and AND with the complement
                // removes them, so repeating either has no further effect.
                Camera.main.cullingMask |= playLayer.value;
                break;

            default:
                Camera.main.cullingMask &= ~playLayer.value;
                break;
        }
    }

    //
    // Variables
    //
    private Menu[] topLevelMenus;
    private States state;

    [SerializeField]
    private LayerMask playLayer;
}
