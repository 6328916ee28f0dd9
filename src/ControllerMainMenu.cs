/*
 * Gamepad-driven main menu that keeps a selection group or a locked icon over the selected
 * ring-menu item and maps gamepad and keyboard input to options, scores, advance and back, each
 * with a UI sound. Update re-projects the selected icon's world position into NGUI space every
 * frame. UpdateSelectedIcon decides which widget is shown and refreshes scores for unlocked items.
 * Scores access follows areScoresAvailable, which is rechecked on enable, and the scores icon is
 * hidden when the primary user logs out. The quit button is optional and is hidden on consoles.
 */
using UnityEngine;
using atrophy;


public class ControllerMainMenu : MainMenu
{
    public GameObject selectedGroup;
    public GameObject scoresIcon;

    public UIWidget lockedIcon;

    public GameObject backButton;
    public GameObject quitButton;

    private FrontMenu mFrontMenu;

    private void Awake()
    {
        base.Awake();

        // Stays hidden until UpdateSelectedIcon finds an unlocked selection.
        selectedGroup.SetActive(false);
        scoresIcon.SetActive(areScoresAvailable);
        mFrontMenu = (FrontMenu)Object.FindObjectOfType(typeof(FrontMenu));

        // quitButton may be unassigned, hence the null check here and in SetActiveMenu.
        if (quitButton && Game.isConsole) {
            quitButton.SetActive(false);
        }
    }

    private void OnEnable()
    {
        base.OnEnable();

        // Rechecked each time the menu is enabled, not just at Awake.
        scoresIcon.SetActive(areScoresAvailable);

        Gamepad.OnButtonDown += OnButtonDown;

        User.OnUserWillLogOut += OnUserWillLogOut;
    }

    private void OnDisable()
    {
        base.OnDisable();

        User.OnUserWillLogOut -= OnUserWillLogOut;

        Gamepad.OnButtonDown -= OnButtonDown;
    }

    protected override void UpdateSelectedIcon()
    {
        // Unlocked selections show the selection group and refresh scores; locked ones show only
        // the lock icon.
        Vector3 widgetPos = WorldToNgui(mActiveMenu.selectedIcon.transform.position);
        if (!mActiveMenu.IsLocked(mActiveMenu.selectedIndex)) {
            lockedIcon.cachedGameObject.SetActive(false);
            selectedGroup.transform.localPosition = widgetPos;
            selectedGroup.SetActive(true);
            UpdateScores();
        }
        else {
            lockedIcon.transform.localPosition = widgetPos;
            lockedIcon.cachedGameObject.SetActive(true);
            selectedGroup.SetActive(false);
        }
    }

    private void Update()
    {
        GameObject selectedIcon = (mActiveMenu ? mActiveMenu.selectedIcon : null);
        if (selectedIcon != null)
        {
            Vector3 widgetPos = WorldToNgui(selectedIcon.transform.position);
            lockedIcon.transform.localPosition = widgetPos;
            selectedGroup.transform.localPosition = widgetPos;
        }
        ProcessInput();
    }

    private void OnButtonDown(Gamepad gamepad, int buttonIndex, uint alias)
    {
        if (allowInput && InputManager.CanReceiveInput(gamepad)) {
            // The checks run in order, so one press triggers at most one action; confirm works
            // only while the selection group is active, that is, on an unlocked item.
            if (GameInput.IsMenuOptions(alias)) {
                mFrontMenu.OpenOptions(true);
                GUISFXManager.Instance.PlayConfirm();
            }
            else if (GameInput.IsMenuScores(alias) && areScoresAvailable) {
                mFrontMenu.OpenScores(true);
                GUISFXManager.Instance.PlayConfirm();
            }
            else if (GameInput.IsMenuConfirm(alias) && selectedGroup.activeInHierarchy) {
                Advance();
                GUISFXManager.Instance.PlayConfirm();
            }
            else if (GameInput.IsMenuCancel(alias)) {
                Back();
                GUISFXManager.Instance.PlayBack();
            }
        }
    }

    private void ProcessInput() {
        if (!allowInput) { return; }

        // Keyboard inputs
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            // Enter calls Advance without the selectedGroup check used for gamepad confirm.
            Advance();
            GUISFXManager.Instance.PlayConfirm();
        }
        else if (Input.GetKeyDown(KeyCode.Escape)) {
            Back();
            GUISFXManager.Instance.PlayBack();
        }
    }

    protected override void SetActiveMenu(RingMenu menu) {
        base.SetActiveMenu(menu);
        if (quitButton) {
            // Quit shows only on the level menu and never on consoles; back shows only away from
            // the level menu.
            quitButton.SetActive(menu == levelMenu && !Game.isConsole);
        }
        backButton.SetActive(menu != levelMenu);
    }

    private void OnUserWillLogOut(User user)
    {
        // Only the primary user's logout hides the scores icon.
        if (user == Game.primaryUser)
        {
            scoresIcon.SetActive(false);
        }
    }
}
