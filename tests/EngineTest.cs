using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on a reset engine stand-in.</summary>
public abstract class EngineTest {
    protected EngineTest() {
        Engine.Reset();
    }

    protected static void Frames(int count, float deltaTime = 0.1f) {
        for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
    }

    protected static void Run(params string[] commands) {
        foreach (string command in commands) Host.Run(command);
    }

    /// <summary>Starts the example on the phone and loads the knight, as the app does.</summary>
    protected static ChampionController LoadKnight() {
        Host.Start(false, null);
        Host.Run("NativeListener LoadSceneAsync knight");
        return UnityEngine.Object.FindObjectOfType<ChampionController>();
    }

    protected static string Logged(Action action) {
        var was = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(was); }
        return log.ToString();
    }
}
