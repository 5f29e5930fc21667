using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh engine and a new save, with the example's scenes registered. The
/// engine prints what game code throws during a frame as "Error: ", so a test fails on it.
/// </summary>
public abstract class GameTest : IDisposable {
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();

    protected GameTest() {
        Console.SetOut(log);
        EngineHost.Reset();
        PlayerPrefs.DeleteAll();
        ScriptableSingleton<IdentificationSetting>.Instance.IsTest = false;
        ScriptableSingleton<IdentificationSetting>.Instance.ChineseOnly = false;
        Scenes.Register();
    }

    protected static GameData Data => GameData.Instance;

    protected static T Get<T>(object target, string field) => (T)Scenes.Get(target, field);

    /// <summary>
    /// Loads the game scene for a stage. With skipRules the stage counts as seen before (no
    /// direction count, a score on record), so the round runs after one more frame.
    /// </summary>
    protected static InGameMgr Play(PlayMode mode = PlayMode.Normal, int stage = 0, bool skipRules = true) {
        InitialProxy.Instance.Initial();
        Data.nowPlayMode = mode;
        Data.nowStageNumber = stage;
        if (skipRules) {
            Data.InGameDirectionCount = 0;
            Data.SetStageHistory(mode, stage, 1, 0, false);
        }
        EngineHost.LoadScene("game");
        EngineHost.Step(2);
        return InGameMgr.Instance;
    }

    /// <summary>What the action writes to the console (the engine's log).</summary>
    protected string Log(Action action) {
        int start = log.GetStringBuilder().Length;
        action();
        return log.ToString().Substring(start);
    }

    public void Dispose() {
        EngineHost.Reset();
        Console.SetOut(console);
        Assert.DoesNotContain("Error: ", log.ToString());
    }
}
