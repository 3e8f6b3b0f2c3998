using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game's scene anew, as the program does, with a save folder of its own.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string savePath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", savePath);
        Restart();
    }

    protected void Restart()
    {
        Scene.Build();
        Engine.Frame();
    }

    public void Dispose()
    {
        Engine.Clear();
        if (Directory.Exists(savePath)) Directory.Delete(savePath, true);
    }
}
