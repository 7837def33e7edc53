using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// Assists in a round: each kind pressed from its member's portrait button, its effect on the drops, score or time,
// and the round going on to its end.
public class AssistTests
{
    // A round with these members (the game's own team and confirm calls, as the testers' TestHacks use them), past
    // its entry countdown.
    static HeadlessPlayer RoundWith(params string[] members)
    {
        return RoundWith(null, members);
    }

    static HeadlessPlayer RoundWith(System.Action setUp, params string[] members)
    {
        var player = Runs.PastTutorial(Runs.NewDataFolder(), seed: 1);
        setUp?.Invoke();
        foreach (var member in members)
        {
            Team.Shared.AddMember(Shopdex.Main.GetCharacter(member));
        }
        Game.Shared.ConfirmTeam();
        player.Run("wait 5");
        return player;
    }

    // One assist's worth of charge, as chains give it, then a tap on the member's portrait.
    static void Press(HeadlessPlayer player, int member)
    {
        Play.Shared.GainAssistCharge(1f);
        player.Run("tap team" + member + "/useButton");
    }

    static void PlaysToTheEnd(HeadlessPlayer player)
    {
        Assert.False(Play.Shared.IsAssistActive);
        player.Run("wait 45");
        Assert.Contains("PostGameMenu", player.Show().Split('\n')[0]);
    }

    [Fact]
    public void ConsumeAreaPopsTheDropsInItsAreaScoresThemAndTheRoundGoesOn()
    {
        var player = RoundWith("Kiwi");
        // Kiwi's assist takes the middle of the board (Inside, size M: 1.5 around the centre).
        var inside = Runs.Drops().Where(x => ((Vector2)x.transform.position).magnitude < 1.65f).ToList();
        Assert.NotEmpty(inside);

        Press(player, 1);
        player.Run("wait 1");

        Assert.Empty(inside.Intersect(Runs.Drops()));
        var (score, time) = Runs.ScoreAndTime(player);
        Assert.Equal(inside.Count, score);
        Assert.True(time < 28.5f);
        PlaysToTheEnd(player);
    }

    [Fact]
    public void AnAreaAssistThatFindsNoDropEndsAndTheClockGoesOn()
    {
        var player = RoundWith("Kiwi");
        // As if the drops had all rolled out of the middle.
        foreach (var drop in Runs.Drops())
        {
            drop.transform.position += new Vector3(5f, 0f, 0f);
        }
        var before = Runs.ScoreAndTime(player);

        Press(player, 1);
        player.Run("wait 1");

        var after = Runs.ScoreAndTime(player);
        Assert.Equal(0, after.score);
        Assert.True(after.time < before.time - 0.5f);
        PlaysToTheEnd(player);
    }

    [Fact]
    public void AddTimeAddsItsBonusUpToTheRoundLengthAndNeverLowersTheTimeLeft()
    {
        // More time (10 s) puts the time left above the round's 30 s.
        var player = RoundWith(() => Boosts.Shared.ChangeState(BoostNames.MoreTime, true), "Blueberry");
        var boosted = Runs.ScoreAndTime(player).time;
        Assert.True(boosted > 35f);

        Press(player, 1);
        // The clock stands while the assist's clip plays, until its EndAssist event.
        player.Run("wait 0.9");
        Assert.True(Play.Shared.IsAssistActive);
        Assert.Equal(boosted, Runs.ScoreAndTime(player).time, 1);
        player.Run("wait 0.3");
        Assert.False(Play.Shared.IsAssistActive);

        // Once cooled down (15 s), it adds its 5 s.
        player.Run("wait 15.5");
        var low = Runs.ScoreAndTime(player).time;
        Press(player, 1);
        player.Run("wait 1.1");
        Assert.InRange(Runs.ScoreAndTime(player).time, low + 4.8f, low + 5.01f);
        PlaysToTheEnd(player);
    }

    [Fact]
    public void SpawnDropsAChefHatOnEachTriggerDropEvent()
    {
        var player = RoundWith("Pepper");
        var before = Runs.Drops();

        Press(player, 1);
        player.Run("wait 1.1");

        var spawned = Runs.Drops().Except(before).ToList();
        Assert.Equal(3, spawned.Count);
        Assert.All(spawned, x => Assert.IsType<ChefHatDrop>(x));
        PlaysToTheEnd(player);
    }

    [Fact]
    public void SweepPopsTheDropsItsBoxMarksAndGivesAChefHatForSevenOrMore()
    {
        var player = RoundWith("Plum");
        // Plum's sweep box covers the bottom row (y -2.5 to -0.5) between its BeginMarking and EndMarking events.
        var row = Runs.Drops().Where(x => x.transform.position.y > -2.65f && x.transform.position.y < -0.35f).ToList();
        Assert.True(row.Count >= 7);

        Press(player, 1);
        player.Run("wait 1.6");

        var board = Runs.Drops();
        Assert.Empty(row.Intersect(board));
        Assert.Single(board.OfType<ChefHatDrop>());
        Assert.True(Runs.ScoreAndTime(player).score >= row.Count);
        PlaysToTheEnd(player);
    }

    [Fact]
    public void DropModifierTurnsTheNextSpawnsIntoOneKindWhileTheClockRuns()
    {
        var player = RoundWith("Kiwi", "Lemon");
        var time = Runs.ScoreAndTime(player).time;
        // Kiwi's assist empties the middle; Lemon's then chooses what refills it.
        var left = Runs.Drops().Where(x => ((Vector2)x.transform.position).magnitude >= 1.65f).ToList();
        Press(player, 1);
        player.Run("wait 0.1");
        Press(player, 2);
        player.Run("wait 3");

        Assert.True(Play.Shared.IsRainbowAssistActive);
        var refill = Runs.Drops().Except(left).ToList();
        Assert.True(refill.Count >= 5);
        Assert.Single(refill.Select(x => x.Character).Distinct());
        Assert.True(Runs.ScoreAndTime(player).time < time - 2.5f);
        player.Run("wait 8");
        PlaysToTheEnd(player);
    }

    [Fact]
    public void HighlightShowsAChainWhileTheClockStandsThenEnds()
    {
        var player = RoundWith("Mint");
        Press(player, 1);
        player.Run("wait 0.5");

        var highlighter = Play.Shared.GetComponentsInChildren<ChainHighlighter>().Single(x => x.IsActive);
        var chain = highlighter.dropsToHighlight;
        Assert.True(chain.Count >= 3);
        Assert.Single(chain.Select(x => x.Character).Distinct());
        var time = Runs.ScoreAndTime(player).time;
        player.Run("wait 3");
        Assert.Equal(time, Runs.ScoreAndTime(player).time);

        player.Run("wait 1");
        PlaysToTheEnd(player);
    }
}
