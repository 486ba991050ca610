/*
 * Drives the full scene through typed, clicked and keyboard commands and checks what the player
 * sees and hears. The calculator tests first lose a Normal game so the keys evaluate freely with
 * no target check. The game tests compare results with the targets from the seeded generator, so
 * they can type the right answer for each round. Score, quota and panel changes are read back
 * through the named text objects and the logged sound lines.
 */
using System.Linq;
using CalculatorGame.Core;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CalculatorSceneTests : SceneTest
{
    [Fact]
    public void KeysByClickAndKeyboardBuildAndEvaluateInFreeMode()
    {
        LoseAGame();
        Do("click 7", "click ×", "click 6");
        Assert.Equal("7×6", Text("ResultText"));
        Do("click =");
        Assert.Equal("42", Text("ResultText"));
        // Typed as 1+2(3) and Enter. The key before the parenthesis adds an implicit ×, giving
        // 1+2×3 = 7.
        Do("key digit1", "key numpadPlus", "key digit2", "key shift+digit9", "key digit3", "key shift+digit0", "key enter");
        Assert.Equal("7", Text("ResultText"));
        Assert.Contains("sound: click at 1.00", Output.ToString());

        var key = Find("5").GetComponent<Image>();
        // Invoking the button directly lets the test see the pressed colour at once. After one
        // second it has faded to a red of 0.2.
        Find("5").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(Color.white, key.color);
        Player.Wait(1f);
        Assert.Equal(0.2f, key.color.r, 3);
    }

    [Fact]
    public void EvaluationFollowsPrecedenceParenthesesPercentAndDecimals()
    {
        LoseAGame();
        void Check(string typed, string shown)
        {
            Do("key escape", "type " + typed);
            Assert.Equal(shown, Text("ResultText"));
        }
        Check("2+3*4=", "14");
        Check("(2+3)*4=", "20");
        // Percent divides only the number before it by 100, so 50% becomes 0.5 and 200+0.5 shows
        // 200.5, not a share of 200.
        Check("200+50%=", "200.5");
        Check("-50%=", "-0.5");
        Check("0.1+0.2=", "0.3");
        // A second decimal point in the same number is ignored.
        Check("1.5.2", "1.52");
        Check("5/0=", "Error");
        Check("(2+3=", "Error");
        Check("2(", "2×(");
        // A second operator replaces the one before it rather than stacking.
        Check("2+*", "2×");
        // An operator after a result carries that result on, while a digit after a result starts a
        // new entry.
        Check("7=+2=", "9");
        Check("12=3", "3");
        // Backspacing the only digit shows 0 rather than an empty display.
        Do("key backspace");
        Assert.Equal("0", Text("ResultText"));
        Check("45", "45");
        Do("key escape");
        Assert.Equal("0", Text("ResultText"));
    }
}

public class GameSceneTests : SceneTest
{
    [Fact]
    public void EachModeStartsWithItsDifficultyAndTheFirstTargetRevealed()
    {
        foreach (var mode in new[] { "Easy", "Normal", "Hard", "Scaling" })
        {
            Do("click " + mode);
            Assert.Equal($"Difficulty: {mode}  ·  L1", Text("Difficulty"));
            Assert.Matches(@"^T1: \d+$", Text("T1"));
            Assert.All(new[] { "T2", "T3", "T4", "T5" }, t => Assert.Equal($"{t}: ???", Text(t)));
            Assert.Null(Find("Menu"));
            Do("click Pause", "click Menu");
        }
        // Each of the four passes makes three clicks (mode, Pause, Menu), and each click plays
        // select: 4 × 3 = 12.
        Assert.Equal(12, Output.ToString().Split("sound: select at 1.00").Length - 1);
    }

    [Fact]
    public void ARoundAnsweredRightAndMissed()
    {
        var targets = Targets(DifficultyMode.Normal);
        Do("click Normal", $"type {targets[0]}=");
        // A right answer on Normal scores 150 and clears the display for the next target.
        Assert.Equal("150", Text("Score"));
        Assert.Equal("0", Text("ResultText"));
        Assert.Equal(new Color(0.35f, 0.75f, 0.35f), Find("T1").GetComponent<TMP_Text>().color);
        Assert.Equal($"T2: {targets[1]}", Text("T2"));
        Assert.Contains("sound: correct at 1.00", Output.ToString());

        Do("type 1");
        Find("=").GetComponent<Button>().onClick.Invoke();
        // A single frame catches the miss shake while the Game panel is still offset. The wait
        // that follows lets it settle back to zero.
        Player.Frame();
        var game = (RectTransform)Find("Game").transform;
        Assert.NotEqual(Vector2.zero, game.anchoredPosition);
        Player.Wait(1f);
        Assert.Equal(Vector2.zero, game.anchoredPosition);
        // The miss cost 100, taking 150 down to 50.
        Assert.Equal("50", Text("Score"));
        Assert.Equal(new Color(1f, 0.35f, 0.3f), Find("T2").GetComponent<TMP_Text>().color);
        Assert.Contains("sound: wrong at 1.00", Output.ToString());

        // An incomplete expression still uses up a round: the score drops to 0 and play moves to
        // T4.
        Do("type 5+=");
        Assert.Equal("Invalid", Text("ResultText"));
        Assert.Equal("0", Text("Score"));
        Assert.Equal($"T4: {targets[3]}", Text("T4"));

        Do("click Pause", "click Menu", "click Hard", "type 1+1+1+1+1+1+1=");
        // Seven ones joined by six pluses are over the length Hard accepts.
        Assert.Equal("Too long", Text("ResultText"));
    }

    [Fact]
    public void EasyReplaysAMissedRound()
    {
        var targets = Targets(DifficultyMode.Easy);
        // On Easy a miss keeps the same target, so T2 stays hidden and the wrong entry stays on
        // show.
        Do("click Easy", "type 1=");
        Assert.Equal("1", Text("ResultText"));
        Assert.Equal("T2: ???", Text("T2"));
        Assert.Equal("0", Text("Score"));
        Assert.Contains("sound: wrong at 1.00", Output.ToString());
        Do("key backspace", $"type {targets[0]}=");
        Assert.Equal("200", Text("Score"));
        Assert.Equal($"T2: {targets[1]}", Text("T2"));
    }

    [Fact]
    public void FiveMatchedRoundsCountUpTheQuotaAndClearTheLevel()
    {
        var targets = Targets(DifficultyMode.Easy);
        Do("click Easy");
        foreach (var target in targets.Take(4)) Do($"type {target}=");
        Do($"type {targets[4]}");
        Find("=").GetComponent<Button>().onClick.Invoke();
        // The quota text counts up over time. At 0.75 s it is still below 874 and no End panel
        // exists yet.
        Player.Wait(0.75f);
        var quota = int.Parse(Text("TargetScore"));
        Assert.InRange(quota, 1, 873);
        Assert.Null(Find("End"));
        Player.Wait(1f);
        Assert.Equal("874", Text("TargetScore"));
        Assert.Equal("LEVEL CLEAR", Text("Title"));
        // Five Easy rounds at 200 each make 1000 against the quota of 874.
        Assert.Equal("1000 / 874", Text("Detail"));
        Assert.Equal("1", Text("Levels"));
        Assert.Null(Find("Retry"));
        Assert.Null(Find("PauseButton"));
        var output = Output.ToString();
        // Reveal must be logged before win. The lower bound of 0 also requires that reveal was
        // logged at all.
        Assert.InRange(output.IndexOf("sound: reveal at 1.00"), 0, output.IndexOf("sound: win at 1.00"));
        Do("click Next");
        Assert.Equal("Difficulty: Easy  ·  L2", Text("Difficulty"));
        Assert.Equal("1", Text("Levels"));
    }

    [Fact]
    public void FiveMissesEndInGameOverWithARedFlashAndRetry()
    {
        var overlay = Find("FlashOverlay").GetComponent<Image>();
        LoseAGame();
        Assert.Equal("GAME OVER", Text("Title"));
        // Five Normal misses leave the score at 0 against a quota of 1249.
        Assert.Equal("0 / 1249", Text("Detail"));
        Assert.Null(Find("Next"));
        Assert.Contains("sound: lose at 1.00", Output.ToString());
        Assert.False(overlay.gameObject.activeSelf);
        // The red flash has faded to zero alpha and switched its overlay off.
        Assert.Equal(new Color(1f, 0.3f, 0.3f, 0f), overlay.color);
        Assert.Equal("0", Text("Levels"));

        Do("click Retry");
        Assert.Null(Find("End"));
        Assert.Equal("Difficulty: Normal  ·  L1", Text("Difficulty"));
        Assert.Equal("T2: ???", Text("T2"));
        for (int i = 0; i < 5; i++) Do("type 1=");
        Do("click Menu");
        Assert.NotNull(Find("Menu"));
        Assert.Null(Find("Game"));
        Assert.Null(Find("End"));
    }

    [Fact]
    public void PauseHidesTheGameUntilResume()
    {
        Do("click Normal", "click Pause");
        Assert.Null(Find("Game"));
        Assert.Null(Find("PauseButton"));
        Assert.NotNull(Find("Resume"));
        Do("click Resume");
        Assert.NotNull(Find("Game"));
        Assert.Null(Find("Pause"));
        // Pausing again while the panel still shrinks away keeps it shown with its controls.
        Do("click Pause");
        Find("Resume").GetComponent<Button>().onClick.Invoke();
        Player.Frame();
        Find("PauseButton").GetComponent<Button>().onClick.Invoke();
        Player.Wait(1f);
        Assert.NotNull(Find("Resume"));
        Do("click Menu");
        Assert.NotNull(Find("Normal"));
        Assert.Null(Find("Game"));
    }
}
