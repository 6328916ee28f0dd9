/*
 * Gamepad-mode options screen for graphics, sound, vibration and difficulty. On enable it pulls
 * current values into the child menus and toggles and caches vibration, which the vibration toggle
 * can switch on live. Cancel restores the cached vibration and the sound menu, while Save writes
 * vibration and the chosen difficulty, calls GameOptions.Save and returns to the front menu. Each
 * difficulty toggle's list index equals its Game.Difficulty value. Gamepad cancel and Escape both
 * cancel, and directional input plays a focus sound unless a volume slider is highlighted.
 */
using UnityEngine;
using System.Collections.Generic;
using atrophy;

public class ControllerOptionsMenu : OptionsMenu
{
    private bool cachedVibration;
 
    private GraphicsMenu mGraphicsMenu;
    private SoundMenu mSoundMenu;

    public List<UIToggle> difficultyToggles;
    public UIToggle vibrationToggle;
    public UIToggle vibrationToggleOff;

    protected void Awake()
    {
        base.Awake();

        mGraphicsMenu = GetComponentInChildren<GraphicsMenu>();
        mSoundMenu = GetComponentInChildren<SoundMenu>();
    }

    private void OnEnable()
    {
        base.OnEnable();

        RefreshValues();

        // Cached after RefreshValues so Cancel can undo a live change from OnVibrationToggle.
        cachedVibration = GameOptions.vibration;

        Gamepad.OnButtonDown += OnButtonDown;
    }

    private void OnDisable()
    {
        base.OnDisable();

        Gamepad.OnButtonDown -= OnButtonDown;
    }

    private void RefreshValues()
    {
        if (mGraphicsMenu)
        {
            mGraphicsMenu.RefreshValues();
        }

        if (mSoundMenu)
        {
            mSoundMenu.RefreshValues();
        }

        // Both toggles are set from the same flag, so exactly one of them is on.
        vibrationToggleOff.Set(!GameOptions.vibration);
        vibrationToggle.Set(GameOptions.vibration);

        SetDifficulty(Game.difficulty);
    }

    public void OnSave()
    {
        if (!allowInput) { return; }

        Debug.Log("ControllerOptionsMenu.OnSave");

        if (mGraphicsMenu)
        {
            mGraphicsMenu.Save();
        }

        if (mSoundMenu)
        {
            mSoundMenu.Save();
        }

        GameOptions.vibration = vibrationToggle.value;
        GameOptions.difficulty = GetDifficulty();

        GameOptions.Save();

        FrontMenu frontMenu = (FrontMenu)Object.FindObjectOfType(typeof(FrontMenu));
        if (frontMenu != null)
        {
            frontMenu.OpenOptions(false);
        }
        GUISFXManager.Instance.PlayConfirm();
    }

    protected override void CancelChanges()
    {
        if (mSoundMenu)
        {
            mSoundMenu.Cancel();
        }

        GameOptions.vibration = cachedVibration;
    }


    public void OnCancel()
    {
        if (!allowInput) { return; }

        CancelChanges();

        FrontMenu frontMenu = (FrontMenu)Object.FindObjectOfType(typeof(FrontMenu));
        if (frontMenu != null)
        {
            frontMenu.OpenOptions(false);
        }
        GUISFXManager.Instance.PlayBack();
    }


    public void OnVibrationToggle()
    {
        // Only switching on takes effect immediately, setting the option and playing a burst on
        // vibration slots 0 and 1; switching off waits for OnSave.
        if (vibrationToggle.value)
        {
            GameOptions.vibration = true;

            InputManager.Instance.vibration[0].PlayBurst(1f, 0.1f);
            InputManager.Instance.vibration[1].PlayBurst(1f, 0.1f);
        }
    }

    private void SetDifficulty(Game.Difficulty d) {
        for (int i = 0; i < difficultyToggles.Count; ++i) {
            // Only the toggle at index (int)d is set; a value past the end of the list leaves
            // every toggle off.
            difficultyToggles[i].Set(i == (int)d);
        }
    }

    /// <summary>
    /// Returns the first toggled index as a difficulty, or Normal when none is on; toggles off, on,
    /// off give (Game.Difficulty)1.
    /// </summary>
    private Game.Difficulty GetDifficulty() {
        for (int i = 0; i < difficultyToggles.Count; ++i) {
            if (difficultyToggles[i].value) {
                return (Game.Difficulty)i;
            }
        }
        return Game.Difficulty.Normal;
    }

    public void OpenTutorial() {
    }

    private void Update()
    {
        if (allowInput)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnCancel();
            }
        }
    }

    private void OnButtonDown(Gamepad gamepad, int buttonIndex, uint alias)
    {
        if (allowInput && InputManager.CanReceiveInput(gamepad))
        {
            // Cancel does not return early, so the focus-sound check below still runs for the same
            // press.
            if (GameInput.IsMenuCancel(alias))
            {
                OnCancel();
            }
            // handle menu up/down sfx //
            bool hasSlider = false;
            // No move-focus sound plays while any of the three volume sliders is highlighted.
            if (UICamera.IsHighlighted(mSoundMenu.masterVolumeSlider.gameObject) ||
                UICamera.IsHighlighted(mSoundMenu.musicVolumeSlider.gameObject) ||
                UICamera.IsHighlighted(mSoundMenu.sfxVolumeSlider.gameObject)) {
                hasSlider = true;
            }
            if (!hasSlider) {
                if (GameInput.IsMenuUp(alias) ||
                    GameInput.IsMenuRight(alias) ||
                    GameInput.IsMenuLeft(alias) ||
                    GameInput.IsMenuDown(alias)) {
                    GUISFXManager.Instance.PlayMoveFocus();
                }
            }
        }
    }

    public void ResetToDefaultValues()
    {
        if (!allowInput) { return; }

        if (mGraphicsMenu)
        {
            mGraphicsMenu.ResetToDefaultValues();
        }

        if (mSoundMenu)
        {
            mSoundMenu.ResetToDefaultValues();
        }

        // Only the UI toggles change here; nothing is stored until OnSave.
        vibrationToggle.Set(true);
        SetDifficulty(Game.Difficulty.Normal);
    }

    public void SwitchToCameraControls() {
        // Success reports the mode change; failure shows a localized error.
        if (InputManager.Instance.SwitchToCameraControls(false)) {
            OnControlModeChanged("switchToCameraSuccess");
        }
        else {
            GameManager.Instance.overlay.ShowLocalizedMessage("switchToCameraError");
        }
    }
}
