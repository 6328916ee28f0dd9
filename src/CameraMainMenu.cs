/*
 * Camera-input main menu that places the level button or a locked icon over the selected ring-menu
 * item and maps Enter and Escape to Advance and Back. Update re-projects the selected icon's world
 * position into NGUI local space every frame so both widgets follow it. UpdateSelectedIcon decides
 * which of the two is visible and refreshes scores for unlocked items. SetActiveMenu shows quit on
 * the level menu and previous everywhere else.
 */
using System;
using UnityEngine;

public class CameraMainMenu : MainMenu {

    public FillButton quitButton;
    public FillButton optionsButton;
    public FillButton scoresButton;
    public FillButton levelButton;

    public FillButton previousButton;
    public FillButton nextButton;

    public UIWidget lockedIcon;

    private FrontMenu mFrontMenu;

    private void Awake() {
        base.Awake();
        // Scores button visibility is set once here from areScoresAvailable.
        this.scoresButton.cachedGameObject.SetActive(areScoresAvailable);
        this.mFrontMenu = UnityEngine.Object.FindObjectOfType<FrontMenu>();
    }

    private void OnEnable() {
        base.OnEnable();

        // Paired with the removal in OnDisable so the handler does not stay subscribed while the
        // menu is inactive.
        InputManager.OnDepthScroll += this.OnDepthScroll;
    }

    private void OnDisable() {
        base.OnDisable();

        InputManager.OnDepthScroll -= this.OnDepthScroll;
    }

    protected override void UpdateSelectedIcon() {
        Vector3 localPos = WorldToNgui(this.mActiveMenu.selectedIcon.transform.position);
        // Unlocked selections show the level button and refresh scores; locked ones show only the
        // lock icon.
        if (!this.mActiveMenu.IsLocked(this.mActiveMenu.selectedIndex)) {
            this.levelButton.transform.localPosition = localPos;
            this.levelButton.cachedGameObject.SetActive(true);
            this.lockedIcon.cachedGameObject.SetActive(false);
            this.UpdateScores();
            return;
        }
        this.lockedIcon.transform.localPosition = localPos;
        this.lockedIcon.cachedGameObject.SetActive(true);
        this.levelButton.cachedGameObject.SetActive(false);
    }

    private void Update() {
        // mActiveMenu may be unset, in which case nothing is moved.
        GameObject selectedIcon = (this.mActiveMenu ? this.mActiveMenu.selectedIcon : null);
        if (selectedIcon != null) {
            Vector3 nguiPos = WorldToNgui(selectedIcon.transform.position);
            this.levelButton.transform.localPosition = nguiPos;
            this.lockedIcon.transform.localPosition = nguiPos;
        }
        this.ProcessInput();
    }

    private void OnDepthScroll(float horz, float vert) {
    }

    private void ProcessInput() {
        // allowInput gates all keyboard handling.
        if (!this.allowInput) { return; }
        // Keyboard inputs
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            this.Advance();
        }
        else if (Input.GetKeyDown(KeyCode.Escape)) {
            this.Back();
        }
    }

    public void SelectTheNextThing() {
        if (!this.allowInput) { return; }
        // ResetIdle runs first, so stepping the ring menu counts as activity.
        this.ResetIdle();
        this.mActiveMenu.Next();
    }

    protected override void SetActiveMenu(RingMenu menu) {
        base.SetActiveMenu(menu);
        // Quit appears only on the level menu and previous only on the other menus.
        this.quitButton.cachedGameObject.SetActive(menu == this.levelMenu);
        this.previousButton.cachedGameObject.SetActive(menu != this.levelMenu);
    }
}
