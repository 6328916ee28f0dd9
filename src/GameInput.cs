/*
 * Defines the game's input vocabulary as bit flags and provides helpers that test one action bit
 * in a packed uint action mask. Several actions can be set in one value at once, and each helper
 * checks only its own bit. Menu actions use the low twelve bits, collect actions start at bit 16,
 * and pause sits at bit 28.
 */
using System;
using UnityEngine;

public static class GameInput
{
    /// <summary>
    /// Values are single bits, so one uint can carry any mix of actions. For example, 0x00010010
    /// means MenuConfirm plus CollectLeft.
    /// </summary>
    [Flags]
    public enum Action : uint
    {
        MenuUp = 0x00000001,
        MenuDown = 0x00000002,
        MenuLeft = 0x00000004,
        MenuRight = 0x00000008,
        MenuConfirm = 0x00000010,
        MenuCancel = 0x00000020,
        MenuScores = 0x00000040,
        MenuOptions = 0x00000080,
        MenuFilter = 0x00000100,
        MenuDifficulty = 0x00000200,
        MenuPrevPage = 0x00000400,
        MenuNextPage = 0x00000800,

        CollectLeft = 0x00010000,
        CollectRight = 0x00020000,

        Pause = 0x10000000,
    }

    /// <summary>
    /// Each named value from Xbox to Generic is a distinct power of two from 1 to 2048. All is
    /// 4095, which is 2^12 - 1, so it has every one of those twelve bits set.
    /// </summary>
    [Flags]
    public enum GamepadTypeMask
    {
        None = 0,
        Xbox = 1,
        WiiPad = 2,
        WiiRemote = 4,
        Dualshock3 = 8,
        Sixense = 16,
        Vita = 32,
        Dualshock4 = 64,
        Ios = 128,
        IosExtended = 256,
        Steam = 512,
        Sdl = 1024,
        Generic = 2048,
        All = 4095
    }

    /// <summary>
    /// Each Is* helper returns true when its bit is set, whatever other bits are present. Passing
    /// 0x00010010 makes both IsMenuConfirm and IsCollectLeft true and every other helper false.
    /// </summary>
    public static bool IsMenuUp(uint action) { return (action & (uint)Action.MenuUp) != 0; }
    public static bool IsMenuDown(uint action) { return (action & (uint)Action.MenuDown) != 0; }
    public static bool IsMenuLeft(uint action) { return (action & (uint)Action.MenuLeft) != 0; }
    public static bool IsMenuRight(uint action) { return (action & (uint)Action.MenuRight) != 0; }
    public static bool IsMenuConfirm(uint action) { return (action & (uint)Action.MenuConfirm) != 0; }
    public static bool IsMenuCancel(uint action) { return (action & (uint)Action.MenuCancel) != 0; }
    public static bool IsMenuScores(uint action) { return (action & (uint)Action.MenuScores) != 0; }
    public static bool IsMenuOptions(uint action) { return (action & (uint)Action.MenuOptions) != 0; }
    public static bool IsMenuFilter(uint action) { return (action & (uint)Action.MenuFilter) != 0; }
    public static bool IsMenuDifficulty(uint action) { return (action & (uint)Action.MenuDifficulty) != 0; }
    public static bool IsMenuPrevPage(uint action) { return (action & (uint)Action.MenuPrevPage) != 0; }
    public static bool IsMenuNextPage(uint action) { return (action & (uint)Action.MenuNextPage) != 0; }
    public static bool IsCollectLeft(uint action) { return (action & (uint)Action.CollectLeft) != 0; }
    public static bool IsCollectRight(uint action) { return (action & (uint)Action.CollectRight) != 0; }
    public static bool IsPause(uint action) { return (action & (uint)Action.Pause) != 0; }
}
