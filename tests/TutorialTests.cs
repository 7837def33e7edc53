/*
 * Drives a headless player through onboarding from a fresh data folder. Each test starts at the
 * title through Runs and feeds scripts of taps, drags and waits. After each script it checks the
 * text dump from Show() and the shared singletons such as Play, Player, Market and Team. The
 * second test calls PlayFirstRound to reach the state after the first round, then checks the jar
 * purchase and the team setup. Lines filters the dump to lines that start with a given prefix.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    [Fact]
    public void FirstRoundStepsFromAShortChainToALongChainToAChefHatWithTheClockPausedUntilTheLastDialogIsConfirmed()
    {
        var player = Runs.ToTitle(Runs.NewDataFolder());
        // A new data folder holds no progress, so the tutorial starts at its welcome step.
        Assert.Contains("TutorialOverlay/panel/bodyText: Welcome! Tap Play to start your first game.", player.Show());

        // Only play is open: the jars footer does nothing.
        player.RunScript(new[] { "tap rightFooterButton", "wait 1" });
        // Carriage returns are stripped so the "\n" in the prefix matches on any line ending. That
        // newline also proves no dialog is stacked, since stacked menus print as "TitleMenu >
        // ...".
        Assert.StartsWith("menus: TitleMenu\n", player.Show().Replace("\r", ""));

        // No team to pick: the round starts at once, 30 s, the first colour group, three drops in a row.
        player.RunScript(new[] { "tap playButton", "wait 6" });
        var screen = player.Show();
        Assert.StartsWith("menus: PlayMenu", screen);
        Assert.Contains("bodyText: Drag across three matching friends to chain them.", screen);
        Assert.Contains("score 0 time 30.0", screen);
        // These three drops sit at x = -2, 0 and 2, which are the points the drag below passes
        // through.
        Assert.Equal(new[] { "drop Apple -2.00,0.00", "drop Apple 0.00,0.00", "drop Apple 2.00,0.00" }, Lines(screen, "drop "));
        Assert.Contains("swipe hand width 4", screen);

        player.RunScript(new[] { "drag -2,0 0,0 2,0", "wait 2" });
        screen = player.Show();
        Assert.Contains("bodyText: Now make a chain of seven!", screen);
        // Clearing the three-drop chain scored 30, and the clock still reads 30.0 because the
        // tutorial holds it.
        Assert.Contains("score 30 time 30.0", screen);
        Assert.Equal(16, Lines(screen, "drop Blueberry").Length);
        Assert.Contains("swipe hand width 6", screen);

        // FindChain(7) finds seven matching drop positions on the board, and Points turns them
        // into the drag's argument text.
        player.RunScript(new[] { "drag " + Runs.Points(Runs.FindChain(7)), "wait 3" });
        screen = player.Show();
        Assert.Contains("bodyText: Tap the chef hat bubble to pop it!", screen);
        Assert.Contains("time 30.0", screen);
        Assert.DoesNotContain("swipe hand", screen);
        Assert.Equal(7, Play.Shared.PlayRecord.Chains.LongestChain);

        // A chain can't start now: only the hat pops.
        var matched = Play.Shared.PlayRecord.Chains.DropsMatched;
        player.RunScript(new[] { "drag " + Runs.Points(Runs.FindChain(3)), "wait 1" });
        Assert.Equal(matched, Play.Shared.PlayRecord.Chains.DropsMatched);
        // The tap goes to the position of the first ChefHatDrop on the board.
        player.RunScript(new[] { "tap " + Runs.Points(new Vector2[] { Runs.Drops().First(x => x is ChefHatDrop).transform.position }), "wait 2" });
        screen = player.Show();
        Assert.Contains("bodyText: Great job! Keep chaining before the time runs out.", screen);
        Assert.Contains("button MenuController/TutorialOverlay/panel/confirmButton", screen);
        Assert.Contains("time 30.0", screen);

        // The clock waits for the dialog, then counts in and runs.
        player.RunScript(new[] { "tap confirmButton", "wait 6" });
        screen = player.Show();
        Assert.DoesNotContain("TutorialOverlay", screen);
        // The 6 s wait includes the count-in, so the clock has run more than 2 s but less than 3
        // s. The prefix "27." accepts any tenths digit.
        Assert.Contains("time 27.", screen);
    }

    [Fact]
    public void AfterTheFirstRoundOnlyTheJarIsOpenWithCoinsForItThenTheNewFriendGoesOnTheTeam()
    {
        var player = Runs.ToTitle(Runs.NewDataFolder());
        PlayFirstRound(player);
        // The 45 s wait outlasts the 30 s clock and the end of the round before the reward is
        // claimed and dismissed.
        player.RunScript(new[] { "wait 45", "tap claimButton", "wait 15", "tap dismissButton", "wait 3" });
        var screen = player.Show();
        Assert.StartsWith("menus: TitleMenu", screen);
        Assert.Contains("bodyText: Buy a jar to unlock a friend who can help you.", screen);
        var price = Market.Shared.JarBuyOptions[0].Cost.Count;
        // The tutorial leaves the player with exactly the first jar's price in coins.
        Assert.Equal(price, Player.Shared.Coins);

        // Play and the coin shop stay shut.
        player.RunScript(new[] { "tap playButton", "wait 1", "tap coinCounter", "wait 1" });
        Assert.StartsWith("menus: TitleMenu\n", player.Show().Replace("\r", ""));

        // The jars page opens, its other tabs don't.
        player.RunScript(new[] { "tap rightFooterButton", "wait 2", "tap tabContainer/coins", "wait 1" });
        screen = player.Show();
        Assert.StartsWith("menus: TitleMenu > BuyDialog", screen);
        // The price is printed with N0 in the invariant culture, so 1500 shows as "1,500".
        Assert.Contains("buyJarsPage/jar1/costStatus/number: " + price.ToString("N0", CultureInfo.InvariantCulture), screen);

        player.RunScript(new[] { "tap jar1/buyButton", "wait 10" });
        screen = player.Show();
        Assert.StartsWith("menus: TitleMenu > UnjarDialog", screen);
        Assert.Contains("messageText: You unlocked a new friend!", screen);
        Assert.Equal(1, Player.Shared.GetCharactersOwnedCount());
        // The purchase spends every coin, which leaves 0.
        Assert.Equal(0, Player.Shared.Coins);

        player.RunScript(new[] { "tap closeButton", "wait 5" });
        Assert.Contains("bodyText: Open your collection and add your new friend to your team.", player.Show());

        player.RunScript(new[] { "tap playButton", "wait 3" });
        screen = player.Show();
        Assert.StartsWith("menus: TeamSelectionMenu", screen);
        // Single throws unless exactly one character is owned, so it also checks that the jar gave
        // only one friend.
        var friend = Shopdex.Main.Characters.Single(x => Player.Shared.GetRecord(x).IsOwned);
        Assert.Equal(1, Team.Shared.MemberCount);
        Assert.Equal(friend, Team.Shared.GetMember(0));
        Assert.Contains("slot1/displayNameText: " + friend.DisplayName, screen);
    }

    // From the title of fresh progress: the first round's three steps and the closing dialog.
    static void PlayFirstRound(HeadlessPlayer player)
    {
        player.RunScript(new[] { "tap playButton", "wait 6", "drag -2,0 0,0 2,0", "wait 2" });
        player.RunScript(new[] { "drag " + Runs.Points(Runs.FindChain(7)), "wait 3" });
        player.RunScript(new[] { "tap " + Runs.Points(new Vector2[] { Runs.Drops().First(x => x is ChefHatDrop).transform.position }), "wait 2" });
        // No wait follows the confirm, so the caller must add its own waits before it reads the
        // screen.
        player.RunScript(new[] { "tap confirmButton" });
    }

    static string[] Lines(string screen, string start)
    {
        // Lines strips carriage returns, splits the dump on newlines and keeps the lines that
        // start with the prefix. If no line matches, it returns an empty array.
        return screen.Replace("\r", "").Split('\n').Where(x => x.StartsWith(start)).ToArray();
    }
}
