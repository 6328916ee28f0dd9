/*
 * Drives InputManager through the native gamepad stub: each test plugs virtual pads, presses
 * buttons or tilts sticks frame by frame with PlayerLoop, then reads back the bound pad, the pause
 * state, logged lines or motor intensities. The constructor clears the pad slots and forces
 * Controller mode, and Dispose restores the mode captured at construction, resets through the base
 * class, unplugs again and drops the current save. StartPhase gives tests that need beat rumble or
 * pausing a booted level with a save, a HUD and a started PhaseManager. Rumble collects the
 * distinct intensities each motor reached rather than when it reached them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using atrophy;
using A = GameInput.Action;

// Gamepad play through InputManager off console: which pad is bound, the actions each pad type's buttons
// carry, the beat rumble of a phase under the vibration option, and idling into the debug soak test.
public class GamepadTests : GameTest
{

    /// <summary>
    /// Captured by the field initializer, before the constructor body overwrites this process-wide
    /// option, so Dispose can put the previous value back.
    /// </summary>
    readonly Game.ControlMode mMode = GameOptions.preferredControlMode;
    PhaseManager mPhase;

    GameManager gm { get { return GameManager.Instance; } }
    /// <summary>
    /// Null while no pad is bound, as the unplug test asserts; bound.index is the stub slot number
    /// that Plug returns.
    /// </summary>
    static Gamepad bound { get { return InputManager.Instance.gamepad; } }

    public GamepadTests()
    {
        // Starts every test from no connected pad, so the first Plug is the one InputManager
        // binds.
        Unplug();
        GameOptions.preferredControlMode = Game.ControlMode.Controller;
    }

    public override void Dispose()
    {
        GameOptions.preferredControlMode = mMode;
        base.Dispose();
        Unplug();
        // Drops the save StartPhase made current so it does not carry into the next test.
        SaveData.InvalidateCurrentSave();
    }

    /// <summary>
    /// Disconnects slots 0 to 3 whether or not a pad is in them.
    /// </summary>
    static void Unplug() { for (int i = 0; i < 4; ++i) NativeStub_DisconnectGamepad(i); }

    /// <summary>
    /// One frame after connecting lets InputManager notice the new pad and bind it when none is
    /// bound yet.
    /// </summary>
    static int Plug(Gamepad.Type type) { int pad = NativeStub_ConnectGamepad((int)type); PlayerLoop.Frame(); return pad; }

    static void Press(int pad, int button)
    {
        // 255 is a full press; releasing after a single frame gives InputManager one down edge,
        // and the half second after lets pause and menu transitions settle before the next press.
        NativeStub_SetGamepadButton(pad, button, 255);
        PlayerLoop.Frame();
        NativeStub_SetGamepadButton(pad, button, 0);
        PlayerLoop.RunSeconds(0.5f);
    }

    // A level scene with its phase started, as PauseTests builds it.
    void StartPhase()
    {
        Boot();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        new GameObject("HUD") { tag = "HUD" }.AddComponent<UIRoot>();
        mPhase = new GameObject("Phase").AddComponent<PhaseManager>();
        // The frame lets the new components run their startup before StartPhase is called on the
        // manager.
        PlayerLoop.Frame();
        mPhase.StartPhase();
        PlayerLoop.Frame();
    }

    // The intensities each motor of the pad took, sampled every frame.
    static HashSet<float>[] Rumble(int pad, float seconds)
    {
        // Index 0 is the large motor and index 1 the small one, as the beat test reads them.
        var seen = new[] { new HashSet<float>(), new HashSet<float>() };
        // Samples once per frame, so the number of samples is seconds divided by
        // PlayerLoop.deltaTime, rounded up.
        for (float t = 0f; t < seconds; t += PlayerLoop.deltaTime)
        {
            PlayerLoop.Frame();
            for (int m = 0; m < 2; ++m) seen[m].Add(NativeStub_GetGamepadMotor(pad, m));
        }
        return seen;
    }

    [Fact]
    public void TheFirstPadPlaysAndAnotherTakesOverWhenItIsUnpluggedMidPhase()
    {
        StartPhase();
        int xbox = Plug(Gamepad.Type.Xbox), ds4 = Plug(Gamepad.Type.Dualshock4);
        // The first pad plugged is bound; plugging a second does not take the binding over.
        Assert.Equal(xbox, bound.index);

        Press(ds4, (int)Dualshock4.ButtonIndex.Options);   // not the player's pad
        Assert.False(gm.paused);

        // Unplugging the bound pad moves the binding to the remaining Dualshock4 within one frame.
        NativeStub_DisconnectGamepad(xbox);
        PlayerLoop.Frame();
        Assert.Equal(ds4, bound.index);
        Assert.False(gm.paused);   // the game does not pause for a pad lost
        Assert.Contains("InputManager: bound gamepad @" + ds4, mLog);

        Press(ds4, (int)Dualshock4.ButtonIndex.Options);
        Assert.True(gm.paused);
        Press(ds4, (int)Dualshock4.ButtonIndex.Circle);
        Assert.False(gm.paused);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void BeatsAndMeasuresRumbleThePadDuringAPhase()
    {
        StartPhase();
        int pad = Plug(Gamepad.Type.Xbox);
        // At 110 bpm a beat is 60 / 110 = 0.545 s and four beats make 2.18 s, so 2.5 s spans at
        // least one measure start and several beats.
        var seen = Rumble(pad, 2.5f);   // a measure at 110 bpm is 2.18 s
        Assert.Equal(new HashSet<float> { 0f, 1f }, seen[0]);      // measures on the large motor
        Assert.Equal(new HashSet<float> { 0f, 0.75f }, seen[1]);   // beats on the small one
        Assert.Empty(mErrors);
    }

    [Fact]
    public void PadButtonsAndSticksKeepADebugBuildFromIdlingIntoTheSoakTest()
    {
        PlayerLoop.isDebugBuild = true;
        Boot();
        int pad = Plug(Gamepad.Type.Xbox);
        var answers = new List<bool>();
        // An open confirmation gives the soak test an overlay to close; its callback appends each
        // answer to the list.
        gm.overlay.ShowLocalizedConfirmation("confirmQuit", answers.Add);
        PlayerLoop.RunSeconds(25f);
        Press(pad, (int)XboxGamepad.ButtonIndex.X);   // a button with no action still counts
        for (int i = 0; i < 40; ++i)   // then steering only, as the gate phases play
        {
            // Alternating the sign every second keeps the stick value changing at each step, so
            // each step counts as fresh input.
            NativeStub_SetGamepadJoystick(pad, 0, i % 2 == 0 ? 0.8f : -0.8f, 0f);
            PlayerLoop.RunSeconds(1f);
        }
        NativeStub_SetGamepadJoystick(pad, 0, 0f, 0f);
        Assert.False(InputManager.idle);
        Assert.True(gm.overlay.visible && answers.Count == 0);

        PlayerLoop.RunSeconds(31f);
        Assert.True(InputManager.idle);
        // The soak test closes the overlay by answering it once with true.
        Assert.Equal(new[] { true }, answers);
        Assert.Contains("SOAK: closing overlay", mLog);
    }

    // rules

    // Button indices of each layout carrying confirm, cancel, scores (| difficulty), start (confirm | options | pause),
    // up, down, left, right, collect left, collect right (the shoulder first: | previous, next page); button 2 filters;
    // the rest carry nothing.
    [Theory]
    [InlineData(Gamepad.Type.Dualshock3, new[] { 0 }, new[] { 1, 9 }, 3, 8, 11, 12, 13, 14, new[] { 4, 15 }, new[] { 5, 16 })]
    [InlineData(Gamepad.Type.Dualshock4, new[] { 0 }, new[] { 1 }, 3, 14, 4, 5, 6, 7, new[] { 8, 10 }, new[] { 9, 11 })]
    [InlineData(Gamepad.Type.SdlGameController, new[] { 0 }, new[] { 1, 9 }, 3, 8, 11, 12, 13, 14, new[] { 4, 15 }, new[] { 5, 16 })]
    [InlineData(Gamepad.Type.Generic, new[] { 0 }, new[] { 1, 9 }, 3, 8, 11, 12, 13, 14, new[] { 4, 15 }, new[] { 5, 16 })]
    public void EachPadTypesButtonsCarryTheActionsTheGameReads(Gamepad.Type type, int[] confirm, int[] cancel, int scores,
        int start, int up, int down, int left, int right, int[] collectLeft, int[] collectRight)
    {
        Boot();
        int pad = Plug(type);
        var expected = new Dictionary<int, A>
        {
            [scores] = A.MenuScores | A.MenuDifficulty, [2] = A.MenuFilter, [start] = A.MenuConfirm | A.MenuOptions | A.Pause,
            [up] = A.MenuUp, [down] = A.MenuDown, [left] = A.MenuLeft, [right] = A.MenuRight,
        };
        // Confirm, cancel and collect buttons overwrite whatever the dictionary initializer gave
        // them; the first collect button of each side then gains the page action on top.
        foreach (int b in confirm) expected[b] = A.MenuConfirm;
        foreach (int b in cancel) expected[b] = A.MenuCancel;
        foreach (int b in collectLeft) expected[b] = A.CollectLeft;
        foreach (int b in collectRight) expected[b] = A.CollectRight;
        expected[collectLeft[0]] |= A.MenuPrevPage;
        expected[collectRight[0]] |= A.MenuNextPage;

        var got = new Dictionary<int, A>();
        // Only presses seen on the bound pad are kept, the alias cast to action flags; a button
        // pressed twice keeps its last alias.
        Gamepad.ButtonNotification onDown = (g, b, alias) => { if (g == bound) got[b] = (A)alias; };
        Gamepad.OnButtonDown += onDown;
        // The finally removes the static handler even when a press throws, so later tests never
        // receive it.
        try { for (int b = 0; b < bound.numButtons; ++b) Press(pad, b); }
        finally { Gamepad.OnButtonDown -= onDown; }
        // The number of buttons that raised a down event: 18 for Dualshock4, 17 for the other
        // layouts.
        Assert.Equal(type == Gamepad.Type.Dualshock4 ? 18 : 17, got.Count);
        // A button absent from the expected map must carry no action at all. For example, on
        // Dualshock4 button 14 expects MenuConfirm | MenuOptions | Pause, and button 8 expects
        // CollectLeft | MenuPrevPage.
        foreach (var pair in got) Assert.Equal(expected.TryGetValue(pair.Key, out A a) ? a : 0, pair.Value);
    }

    [Fact]
    public void AnotherPadUnpluggedLeavesTheBindingAndTheLastOneStopsItsRumble()
    {
        Boot();
        int first = Plug(Gamepad.Type.Xbox), second = Plug(Gamepad.Type.Xbox);
        NativeStub_DisconnectGamepad(second);
        PlayerLoop.Frame();
        Assert.Equal(first, bound.index);

        // The burst drives motor 0 at full intensity with no frame in between, as the next
        // assertion checks.
        InputManager.Instance.vibration[0].PlayBurst(1f, 5f);
        Assert.Equal(1f, NativeStub_GetGamepadMotor(first, 0));
        NativeStub_DisconnectGamepad(first);
        PlayerLoop.Frame();
        Assert.Null(bound);
        Assert.Equal(0f, NativeStub_GetGamepadMotor(first, 0));

        int next = Plug(Gamepad.Type.Dualshock3);
        Assert.Equal(next, bound.index);
        // Binding a new pad does not resume the burst that was playing on the unplugged one.
        Assert.Equal(0f, NativeStub_GetGamepadMotor(next, 0));   // the burst does not carry over
        Assert.Empty(mErrors);
    }

    [Fact]
    public void NoRumbleWithVibrationOffInCameraPlayOrWhilePaused()
    {
        StartPhase();
        int pad = Plug(Gamepad.Type.Xbox);
        // Each condition is tried on its own and put back before the next; Camera mode comes last
        // because Dispose restores the mode.
        GameOptions.vibration = false;
        Assert.Equal(new[] { 0f }, Rumble(pad, 2.5f)[0]);
        GameOptions.vibration = true;

        gm.Pause();
        var seen = Rumble(pad, 2.5f);
        Assert.Equal(new[] { 0f }, seen[0]);
        Assert.Equal(new[] { 0f }, seen[1]);
        gm.Unpause();

        GameOptions.preferredControlMode = Game.ControlMode.Camera;
        Assert.Equal(new[] { 0f }, Rumble(pad, 2.5f)[0]);
        Assert.Empty(mErrors);
    }
}
