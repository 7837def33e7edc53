using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// A round from the title menu through team selection, chains, chef hats, time out and results, and back.
public class RoundTests
{
    [Fact]
    public void PlaysARoundFromTheTitleToTheResultsAndBackAndKeepsTheProgress()
    {
        var data = Runs.NewDataFolder();
        var player = Runs.PastTutorial(data, seed: 1);
        Runs.OwnFirstCharacter();
        int lives = Player.Shared.Lives;

        player.RunScript(new[] { "tap playButton", "wait 1" });
        var team = player.Show();
        Assert.StartsWith("menus: TeamSelectionMenu", team);
        Assert.Contains("slot1/displayNameText: Apple", team);

        player.RunScript(new[] { "tap goButton", "wait 6" });
        var round = player.Show();
        Assert.StartsWith("menus: PlayMenu", round);
        Assert.Contains("score 0 time", round);
        Assert.True(Play.Shared.DropCount > 0);

        var chain = Runs.FindChain(3);
        Assert.Null(player.Run("drag " + Runs.Points(chain)));
        player.Run("wait 1");
        int score = Runs.ChainScore(3);
        var scored = player.Show();
        Assert.Contains("score " + score + " time", scored);
        Assert.DoesNotContain(Runs.Drops(), x => Vector2.Distance(x.transform.position, chain[0]) < 0.01f);

        player.RunScript(new[] { "tap shakeButton", "wait 32" });
        Assert.StartsWith("menus: PlayMenu > ContinueDialog", player.Show());

        player.RunScript(new[] { "key Escape", "wait 9" });
        var results = player.Show();
        Assert.StartsWith("menus: PostGameMenu", results);
        Assert.Contains("PostGameMenu/scoreText: " + score, results);
        Assert.Contains("PostGameMenu/coinsGainedText: " + score, results);
        Assert.Equal(lives - 1, Player.Shared.Lives);
        Assert.Equal(score * 3, Player.Shared.AccountExperience);
        Assert.True(Player.Shared.Coins >= score);
        Assert.Equal(score, Player.Shared.AllTimeBestScore);
        int coins = Player.Shared.Coins;

        // The quest letter shows over the results; back closes it, Play again goes to team selection, back goes home.
        player.RunScript(new[] { "wait 5", "key Escape", "wait 2", "tap playButton", "wait 2" });
        Assert.StartsWith("menus: TeamSelectionMenu", player.Show());
        player.RunScript(new[] { "key Escape", "wait 2" });
        Assert.StartsWith("menus: TitleMenu", player.Show());

        Runs.Start(data).Run("wait 3");
        Assert.Equal(lives - 1, Player.Shared.Lives);
        Assert.Equal(coins, Player.Shared.Coins);
        Assert.Equal(score * 3, Player.Shared.AccountExperience);
        Assert.Equal(1, Player.Shared.Plays);
        Assert.Equal(score, Player.Shared.AllTimeBestScore);
    }

    [Fact]
    public void AChainOfTwoOrOfMixedCharactersIsDiscarded()
    {
        var player = InRound();
        var before = Drops(player.Show());

        var two = Runs.FindChain(2);
        player.RunScript(new[] { "drag " + Runs.Points(two), "wait 1" });
        var afterTwo = player.Show();
        Assert.Contains("score 0 time", afterTwo);
        Assert.All(two, point => Assert.Contains(Runs.Drops(), x => Vector2.Distance(x.transform.position, point) < 0.01f));

        // A drop of another character between two of one kind is not linked, so the chain stays short.
        var all = Runs.Drops().ToList();
        var mixed = all.SelectMany(a => all.Where(b => b.Character != a.Character && Play.Shared.CanDropsBridge(a, b))
                .SelectMany(b => all.Where(c => c != a && c.Character == a.Character && Play.Shared.CanDropsBridge(b, c))
                    .Select(c => new[] { a, b, c })))
            .First();
        player.RunScript(new[] { "drag " + Runs.Points(mixed.Select(x => (Vector2)x.transform.position)), "wait 1" });
        var afterMixed = player.Show();
        Assert.Contains("score 0 time", afterMixed);
        Assert.All(mixed, x => Assert.Contains(x, Runs.Drops()));
        Assert.Equal(before.Count(), Drops(afterMixed).Count());
    }

    [Fact]
    public void ATouchWhereTwoDropsOverlapStartsTheChainOnTheNearerOne()
    {
        var player = InRound(seed: 2);
        var drops = Runs.Drops().ToList();
        // A touch 30% of the way from drop b to a drop a of another kind that overlaps it (b the farther from the
        // field's centre), then on along b's kind.
        var start = drops.SelectMany(b => drops.Where(a => a.Character != b.Character && Vector2.Distance(a.transform.position, b.transform.position) < 0.2f
                    && b.transform.position.magnitude > a.transform.position.magnitude + 0.1f)
                .Select(a => new { b, touch = Vector2.Lerp(b.transform.position, a.transform.position, 0.3f), rest = Runs.Paths(new List<Drop> { b }, drops, 3).FirstOrDefault() }))
            .First(x => x.rest != null);
        player.RunScript(new[] { "drag " + Runs.Points(new[] { start.touch }.Concat(start.rest.Skip(1).Select(x => (Vector2)x.transform.position))), "wait 1" });
        Assert.Contains("score " + Runs.ChainScore(3) + " time", player.Show());
    }

    [Fact]
    public void ALongChainLeavesAChefHatWhoseTapPopsTheDropsAroundIt()
    {
        var player = InRound();

        // Seven drops of one kind ending next to others, so the hat left there has drops around it.
        var chain = Runs.FindChain(7, end => Runs.Drops().Count(x => x != end && x.Character != end.Character && Vector2.Distance(x.transform.position, end.transform.position) < 0.6f) >= 2);
        player.RunScript(new[] { "drag " + Runs.Points(chain), "wait 3" });
        var withHat = player.Show();
        int score = Runs.ChainScore(7);
        Assert.Contains("score " + score + " time", withHat);
        var hat = Runs.Drops().Single(x => x is ChefHatDrop);
        Assert.True(Vector2.Distance(hat.transform.position, chain.Last()) < 0.01f);

        // (Popped drops go back to their pools and may spawn again elsewhere.)
        var before = Runs.Drops().Select(x => new { x, at = (Vector2)x.transform.position }).ToList();
        Assert.Null(player.Run("tap " + Runs.Points(new[] { (Vector2)hat.transform.position })));
        player.Run("wait 1");
        int popped = before.Count(b => !Runs.Drops().Any(x => x == b.x && (Vector2)x.transform.position == b.at));
        Assert.True(popped >= 3, "the hat and the drops around it pop");
        Assert.Contains("score " + (score + Runs.ChainScore(popped)) + " time", player.Show());

        // The popped drops went back to their pools once: however often the pools turn over after, no drop is
        // handed out twice.
        for (int i = 0; i < 12; i++)
        {
            player.RunScript(new[] { "drag " + Runs.Points(Runs.FindChain(3)), "wait 0.5" });
        }
        Assert.Equal(Play.Shared.DropCount, Runs.Drops().Distinct().Count());
    }

    // Title past the tutorial with the first character owned, then Play, Go and the drops in.
    static HeadlessPlayer InRound(int seed = 1)
    {
        var player = Runs.PastTutorial(Runs.NewDataFolder(), seed: seed);
        Runs.OwnFirstCharacter();
        player.RunScript(new[] { "tap playButton", "wait 1", "tap goButton", "wait 6" });
        return player;
    }

    // The "drop NAME X,Y" lines of a show.
    static IEnumerable<string> Drops(string show)
    {
        return show.Split('\n').Where(x => x.StartsWith("drop ")).Select(x => x.Trim());
    }
}
