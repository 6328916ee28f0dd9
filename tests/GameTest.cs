using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

// A fresh world for each test: the engine reset, save folders under a temporary folder, the log captured.
public abstract class GameTest : IDisposable
{
    [DllImport("atrophy_steam")] protected static extern void NativeStub_SetBaseFolder(string path);
    [DllImport("atrophy_steam")] protected static extern void NativeStub_PostKernelEvent(int e);
    [DllImport("atrophy_steam")] protected static extern int NativeStub_ConnectGamepad(int type);
    [DllImport("atrophy_steam")] protected static extern void NativeStub_DisconnectGamepad(int index);
    [DllImport("atrophy_steam")] protected static extern void NativeStub_SetGamepadButton(int index, int button, int value);
    [DllImport("atrophy_steam")] protected static extern void NativeStub_SetGamepadJoystick(int index, int stick, float x, float y);
    [DllImport("atrophy_steam")] protected static extern float NativeStub_GetGamepadMotor(int index, int motor);

    protected readonly string mBase = Directory.CreateTempSubdirectory("game").FullName;
    protected readonly List<string> mLog = new List<string>();
    protected readonly List<string> mErrors = new List<string>();

    protected GameTest()
    {
        PlayerLoop.Reset();
        PlayerLoop.persistentDataPath = mBase;
        NativeStub_SetBaseFolder(mBase);
        Application.logMessageReceived += OnLog;
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
        Application.logMessageReceived -= OnLog;
        Directory.Delete(mBase, true);
    }

    void OnLog(string text, string stack, LogType type)
    {
        mLog.Add(text);
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) mErrors.Add(text);
    }

    // The folder the game's own kernel saves to, from the last line it logged when it started.
    internal static string SaveFolder(List<string> log, string baseFolder)
    {
        string line = log.FindLast(l => l.StartsWith("kernel: starting "));
        return Path.Combine(baseFolder, line.Substring(line.LastIndexOf(", saving to ") + ", saving to ".Length));
    }

    // What every scene of the game holds to boot it.
    protected static void Boot()
    {
        new GameObject("MakeGameManager").AddComponent<MakeGameManager>();
        PlayerLoop.Frames(3);
    }
}
