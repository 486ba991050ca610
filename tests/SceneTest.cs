using System;
using System.IO;
using CalculatorGame.Core;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Each test builds the scene that Program builds, drives it with the player's commands,
/// and destroys it at the end.</summary>
public abstract class SceneTest : IDisposable
{
    protected const int Seed = 42;
    protected readonly StringWriter Output = new StringWriter();
    readonly TextWriter _console = Console.Out;

    protected SceneTest()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "calculator-game-tests-prefs.txt");
        File.Delete(PlayerPrefs.FilePath);
        Player.Reset();
        Console.SetOut(Output);
        Program.BuildScene(Seed);
        Player.Wait(1f);
    }

    public void Dispose()
    {
        Player.Reset();
        Console.SetOut(_console);
    }

    protected static void Do(params string[] commands)
    {
        foreach (var command in commands) Assert.True(Player.Execute(command), command);
    }

    protected static GameObject Find(string name) => GameObject.Find(name);

    protected static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;

    /// <summary>The targets GameController's seeded generator gives for the first game.</summary>
    protected static int[] Targets(DifficultyMode mode) => new LevelGenerator(Seed).Generate(1, mode).Targets;

    /// <summary>A laid-out child's left and top edges in its grid, and its size.</summary>
    public static (float left, float top, float width, float height) Place(Transform t)
    {
        var rect = (RectTransform)t;
        return (rect.anchoredPosition.x - rect.sizeDelta.x / 2, -rect.anchoredPosition.y - rect.sizeDelta.y / 2, rect.sizeDelta.x, rect.sizeDelta.y);
    }

    /// <summary>Plays a Normal game of five misses, which ends on GAME OVER.</summary>
    protected static void LoseAGame()
    {
        Do("click Normal");
        for (int i = 0; i < 5; i++) Do("type 1=");
    }
}
