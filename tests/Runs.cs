using System;
using System.IO;
using Host;

// Starts the headless player on its own progress folder, as the README's start command does.
public static class Runs
{
    public static string NewDataFolder()
    {
        return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    }

    public static HeadlessPlayer Start(string dataFolder, int seed = 0, bool debugBuild = false)
    {
        var player = new HeadlessPlayer(dataFolder, seed, debugBuild);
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
}
