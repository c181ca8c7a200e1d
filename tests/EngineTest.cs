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

    protected static string Logged(Action action) {
        var was = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(was); }
        return log.ToString();
    }
}
