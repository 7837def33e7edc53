using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;

// Starts the headless player on its own progress folder, as the README's start command does.
public static class Runs
{
    public static string NewDataFolder()
    {
        return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    }

    public static HeadlessPlayer Start(string dataFolder, int seed = 0, bool debugBuild = false, string scene = null, params string[] added)
    {
        var player = new HeadlessPlayer(dataFolder, seed, debugBuild, scene, added);
        player.Start();
        return player;
    }

    // First start: the disclaimer is confirmed and the title menu is up.
    public static HeadlessPlayer ToTitle(string dataFolder, int seed = 0)
    {
        var player = Start(dataFolder, seed);
        player.RunScript(new[] { "wait 2", "tap Splash/messageDialog/okButton", "wait 3" });
        return player;
    }

    // Title menu with the first-time tutorial skipped, as a tester's TestHacks.SkipTutorial does.
    public static HeadlessPlayer PastTutorial(string dataFolder, int seed = 0)
    {
        var player = ToTitle(dataFolder, seed);
        QA.TestHacks.SkipTutorial();
        player.Run("wait 1");
        return player;
    }

    // The character that Play's first team member is: owned, through the game's own record.
    public static void OwnFirstCharacter()
    {
        using (var save = Persistence.BeginSave())
        {
            Player.Shared.GetRecord(Shopdex.Main.Characters[0]).MakeOwned(save);
        }
    }

    // The drops live on the field.
    public static List<Drop> Drops()
    {
        return Enumerable.Range(0, Play.Shared.DropCount).Select(Play.Shared.GetDrop).ToList();
    }

    // Where `length` drops of one kind lie that Play would link one after another (its own bridge rule).
    public static Vector2[] FindChain(int length, Func<Drop, bool> endsWell = null)
    {
        var drops = Drops().Where(x => !(x is ChefHatDrop)).ToList();
        return drops.SelectMany(x => Paths(new List<Drop> { x }, drops, length))
            .First(x => endsWell == null || endsWell(x.Last()))
            .Select(x => (Vector2)x.transform.position).ToArray();
    }

    // Every way to extend `path` to `length` linked drops of its kind.
    public static IEnumerable<List<Drop>> Paths(List<Drop> path, List<Drop> drops, int length)
    {
        if (path.Count == length)
        {
            return new[] { path };
        }
        var head = path.Last();
        return drops.Where(x => x.Character == head.Character && !path.Contains(x) && Play.Shared.CanDropsBridge(head, x))
            .SelectMany(x => Paths(path.Concat(new[] { x }).ToList(), drops, length));
    }

    // World points as the host's drag and tap commands take them.
    public static string Points(IEnumerable<Vector2> points)
    {
        return string.Join(" ", points.Select(p => string.Format(CultureInfo.InvariantCulture, "{0},{1}", p.x, p.y)));
    }

    // Play.chainScoresPer100 in Game.json: the per-100 score of a drop in a chain of 1, 2, 3... drops.
    static readonly int[] ChainScoresPer100 = { 0, 0, 1000, 1200, 1400, 1600, 1800, 2000, 2500, 3000 };

    // Play.ConsumeDrops' rule: length x the chain's per-100 score x the team's per-100 score (its members' sum) / 100 / 100.
    public static int ChainScore(int length)
    {
        int teamScorePer100 = Team.Shared.GetMembers().Sum(x => Player.Shared.GetRecord(x).GetScorePer100());
        return length * ChainScoresPer100[Mathf.Min(length - 1, ChainScoresPer100.Length - 1)] * teamScorePer100 / 100 / 100;
    }

    // The score and time left as the screen shows them.
    public static (int score, float time) ScoreAndTime(HeadlessPlayer player)
    {
        var words = player.Show().Split('\n').Single(x => x.StartsWith("score ")).Split(' ');
        return (int.Parse(words[1]), float.Parse(words[3], CultureInfo.InvariantCulture));
    }

    // Runs `run` under the named culture, as on a device set to that region, then puts the culture back.
    public static T UnderCulture<T>(string name, Func<T> run)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(name);
        try
        {
            return run();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
