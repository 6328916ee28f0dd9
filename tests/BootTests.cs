using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// Boot as every scene of the game does it: the MakeGameManager bootstrap, then frames.
public class BootTests : IDisposable
{
    [DllImport("atrophy_steam")] static extern void NativeStub_SetBaseFolder(string path);

    readonly string mBase = Directory.CreateTempSubdirectory("boot").FullName;
    readonly List<string> mErrors = new List<string>();

    public BootTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.persistentDataPath = mBase;
        NativeStub_SetBaseFolder(mBase);
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        Application.logMessageReceived -= OnLog;
        Directory.Delete(mBase, true);
    }

    void OnLog(string text, string stack, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) mErrors.Add(text);
    }

    [Fact]
    public void BootstrapBringsUpTheGameOnceAndCleanly()
    {
        new GameObject("MakeGameManager").AddComponent<MakeGameManager>();
        PlayerLoop.Frames(3);

        Assert.True(GameManager.Instance != null);
        Assert.True(HudManager.Instance != null && HudManager.Instance.transition != null);
        Assert.True(GameManager.Instance.overlay != null);
        Assert.True(TimeManager.Instance != null && InputManager.Instance != null);
        Assert.True(MusicManager.Instance != null && Metronome.Instance != null);
        Assert.Equal(12, DesignData.Instance.memories.Count);

        // the next scene holds its own bootstrap: the singletons stay single
        new GameObject("MakeGameManager").AddComponent<MakeGameManager>();
        PlayerLoop.Frame();
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GameManager>());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<MusicManager>());
        Assert.Empty(mErrors);
    }
}
