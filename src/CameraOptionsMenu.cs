/*
 * Camera-mode options screen that edits graphics, sound and the depth threshold, then saves or
 * reverts them and returns to the front menu. On enable it refreshes the child menus and the
 * slider and caches the normalized depth threshold, because the slider writes the threshold live.
 * Cancel restores that cached value and the sound menu, while Save commits every value and calls
 * GameOptions.Save. A DepthImageBlur is added once to the nearest UICamera and enabled only while
 * this menu is enabled. Recalibration and the tutorial load another scene behind a 1-second
 * transition handled by OnTransitionDone.
 */
using UnityEngine;
using atrophy;

public class CameraOptionsMenu : OptionsMenu
{
    private float cachedDepthThreshold;
 
    private GraphicsMenu mGraphicsMenu;
    private SoundMenu mSoundMenu;
    private DepthImageBlur mImageBlur;

    public UISlider depthSlider;

    protected void Awake()
    {
        base.Awake();

        mGraphicsMenu = GetComponentInChildren<GraphicsMenu>();
        mSoundMenu = GetComponentInChildren<SoundMenu>();
    }

    private void CreateDepthImage()
    {
        // Walks up from this transform, searching each ancestor's children, and adds the blur to
        // the first UICamera found; if none is found, OnEnable tries again the next time.
        for (Transform t = transform; t; t = t.parent) {
            UICamera uiC = t.GetComponentInChildren<UICamera>();
            if (uiC) {
                mImageBlur = uiC.gameObject.AddComponent<DepthImageBlur>();
                break;
            }
        }
    }

    private void OnEnable()
    {
        base.OnEnable();

        RefreshValues();

        // Cached after RefreshValues so Cancel can undo live slider edits.
        cachedDepthThreshold = InputManager.Instance.normalizedDepthThreshold;

        // The blur is created once and afterwards only toggled.
        if (mImageBlur) {
            mImageBlur.enabled = true;
        }
        else {
            CreateDepthImage();
        }

        Gamepad.OnButtonDown += OnButtonDown;
    }

    private void OnDisable()
    {
        base.OnDisable();

        if (mImageBlur) {
            mImageBlur.enabled = false;
        }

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

        depthSlider.value = InputManager.Instance.normalizedDepthThreshold;
    }

    public void OnSave()
    {
        if (!allowInput) { return; }

        Debug.Log("CameraOptionsMenu.OnSave");

        if (mGraphicsMenu)
        {
            mGraphicsMenu.Save();
        }

        if (mSoundMenu)
        {
            mSoundMenu.Save();
        }

        // The threshold is taken from the slider before options are saved.
        InputManager.Instance.normalizedDepthThreshold = depthSlider.value;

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

        // Sound and depth are reverted here; graphics is left as it is.
        InputManager.Instance.normalizedDepthThreshold = cachedDepthThreshold;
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


    public void OnDepthSliderChanged()
    {
        if (!allowInput) { return; }
        // The threshold changes live while the slider moves; OnCancel restores the value cached in
        // OnEnable.
        InputManager.Instance.normalizedDepthThreshold = depthSlider.value;
        GUISFXManager.Instance.PlayClick();
    }


    public void OnReconfigureDepth()
    {
        if (!allowInput) { return; }
        // Tells CalibrationMenu to report CalibrationMenu as its source so it returns to the
        // options menu.
        CalibrationMenu.sComingFromOptions = true;

        GameManager.Instance.StartLoadingScene("calibrationMenu");
        HudManager.Instance.transition.OnDone += this.OnTransitionDone;
        HudManager.Instance.StartSceneTransition(1f);
    }

    public void OpenTutorial() {
        if (!allowInput) { return; }
        // Static flag read by TutorialMenu after the scene loads.
        TutorialMenu.returnToOptions = true;
        GameManager.Instance.StartLoadingScene("tutorialHands");
        HudManager.Instance.transition.OnDone += this.OnTransitionDone;
        HudManager.Instance.StartSceneTransition(1f);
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
        // Gamepad cancel behaves like Escape in Update.
        if (allowInput && InputManager.CanReceiveInput(gamepad))
        {
            if (GameInput.IsMenuCancel(alias))
            {
                OnCancel();
            }
        }
    }

    public void ResetToDefaultValues()
    {
        if (!allowInput) { return; }

        // Resets graphics and sound only; the depth slider is not reset.
        if (mGraphicsMenu)
        {
            mGraphicsMenu.ResetToDefaultValues();
        }

        if (mSoundMenu)
        {
            mSoundMenu.ResetToDefaultValues();
        }
    }

    public void SwitchToGamepadControls() {
        if (!allowInput) { return; }
        // A false result shows a localized error instead of the mode-change message.
        if (InputManager.Instance.SwitchToGamepadControls(false)) {
            OnControlModeChanged("switchToGamepadSuccess");
        }
        else {
            GameManager.Instance.overlay.ShowLocalizedMessage("switchToGamepadError");
        }
    }
}
