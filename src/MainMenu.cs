/*
 * Base controller for a two-tier ring menu: a level ring, plus one memory ring per level. Advance
 * on the level ring opens the memory ring at the same index, and Advance on a memory ring fades
 * out and loads that level. Lock states come from SaveData each time a ring is activated. Handlers
 * are attached to every ring while the component is enabled. Subclasses supply UpdateSelectedIcon,
 * which runs after every selection or menu change.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class MainMenu : MonoBehaviour {
	/// <summary>
	/// Scene sprites whose names contain "Logo", collected in Awake.
	/// </summary>
	private List<UISprite> logos;
	private bool wantLogos;

	/// <summary>
	/// Indexed by level: entry i must be the memory ring for level icon i.
	/// </summary>
	public List<RingMenu> memoryMenus = new List<RingMenu>();
	public GameObject memScoresGroup;
	public UILabel scoreLabel, percentLabel;
	public UISprite oneStar, twoStars, threeStars;
	public RingMenu levelMenu;

	protected RingMenu mActiveMenu;

	protected MainMenu() : base() {}

	/// <summary>
	/// Static, so logos show only for the first MainMenu that awakes in the process.
	/// </summary>
	static bool firstTime = true;
	public bool IsLevelMenu { get { return mActiveMenu == levelMenu; } }
	protected bool areScoresAvailable { get { return Game.primaryUser != null; } }

	/// <summary>
	/// Input is accepted only when the input layer allows it, the component is active, no scene is
	/// loading and no transition is showing.
	/// </summary>
	public bool allowInput {
		get {
			return InputManager.CanReceiveInput(this)
				&& base.isActiveAndEnabled
				&& !GameManager.Instance.isLoadingScene
				&& !HudManager.Instance.transition.visible;
		}
	}

	protected void Awake () {
		UISprite[] sprites = FindObjectsOfType<UISprite>();
		logos = new List<UISprite>();
		for (int i = 0; i < sprites.Length; i++) {
			if (sprites[i].name.Contains("Logo")) {
				logos.Add(sprites[i]);
			}
		}
		// The rings are parented under this object and hidden until SetActiveMenu shows one.
		ReparentRingMenus();
		wantLogos = firstTime;
		ShowLogos(wantLogos);
		firstTime = false;
	}

	void Start () {
		// A menu may already be chosen before Start, for example by OpenLevelMenu.
		if (!mActiveMenu) {
			SetActiveMenu(levelMenu);
		}
		UpdateSelectedIcon();
	}

	void RegisterRingMenuCallbacks (RingMenu menu) {
		if (!menu) {
			return;
		}
		menu.OnActivate += OnRingMenuActivate;
		menu.OnSelectionChanged += OnRingMenuSelectionChanged;
	}

	void DeregisterRingMenuCallbacks (RingMenu menu) {
		if (!menu) {
			return;
		}
		menu.OnActivate -= OnRingMenuActivate;
		menu.OnSelectionChanged -= OnRingMenuSelectionChanged;
	}

	protected void OnEnable () {
		RegisterRingMenuCallbacks(levelMenu);
		for (int i = 0; i < memoryMenus.Count; ++i) {
			RegisterRingMenuCallbacks(memoryMenus[i]);
		}
	}

	protected void OnDisable () {
		DeregisterRingMenuCallbacks(levelMenu);
		for (int i = 0; i < memoryMenus.Count; ++i) {
			DeregisterRingMenuCallbacks(memoryMenus[i]);
		}
	}

	int GetSelectedLevelIndex () {
		return levelMenu.selectedIndex;
	}

	/// <summary>
	/// Throws on the level ring, because it has no memory selection.
	/// </summary>
	int GetSelectedMemoryIndex () {
		if (mActiveMenu == levelMenu) {
			throw new UnityException("level menu not memory menu");
		}
		return mActiveMenu.selectedIndex;
	}

	void OnRingMenuActivate (RingMenu menu) {
	}

	void OnRingMenuSelectionChanged (RingMenu menu) {
		Debug.Log("RingMenuSelectionChanged " + menu.selectedIndex);
		UpdateSelectedIcon();
	}

	protected void ResetIdle () {
		FrontMenu fm = FindObjectOfType<FrontMenu>();
		if (fm) {
			fm.ResetIdle();
		}
	}

	/// <summary>
	/// Maps viewport coordinates onto a 1280x720 space centred at zero. For example, (0.5, 0.5)
	/// becomes (0, 0) and (1, 1) becomes (640, 360).
	/// </summary>
	protected Vector3 ViewportToNgui (Vector3 viewPos) {
		return new Vector3(
			1280f * (viewPos.x - .5f),
			720f * (viewPos.y - .5f),
			0f
		);
	}

	protected Vector3 WorldToNgui (Vector3 worldpos) {
		Vector3 viewport = Camera.main.WorldToViewportPoint(worldpos);
		return ViewportToNgui(viewport);
	}

	protected abstract void UpdateSelectedIcon();

	/// <summary>
	/// Locked icons and disallowed input are ignored.
	/// </summary>
	public void Advance () {
		if (mActiveMenu.IsLocked(mActiveMenu.selectedIndex) || !allowInput) {
			return;
		}
		ResetIdle();
		mActiveMenu.HeyIActivatedTheThing();
		if (mActiveMenu == levelMenu) {
			SetActiveMenu(memoryMenus[GetSelectedLevelIndex()]);
		} else {
			LoadSelectedLevel();
		}
		GUISFXManager.Instance.PlayConfirm();
	}

	public void Back () {
		if (!allowInput) {
			return;
		}
		ResetIdle();
		if (mActiveMenu == levelMenu) {
			FrontMenu fm = FindObjectOfType<FrontMenu>();
			if (fm) {
				fm.Quit();
			}
		} else {
			SetActiveMenu(levelMenu);
		}
		GUISFXManager.Instance.PlayBack();
	}

	/// <summary>
	/// Runs once when the fade ends and unsubscribes itself first. Camera play with no completed
	/// memories and the tutorial not skipped is sent to the tutorial scene. Otherwise a session
	/// starts and, for example, level index 0 loads "mainTrack_01".
	/// </summary>
	void OnTransitionDone () {
		HudManager.Instance.transition.OnDone -= OnTransitionDone;
		int levelIndex = GetSelectedLevelIndex();
		MusicManager.Instance.CueMainTrackMusic(levelIndex + 1);
		// Safe to call here, because LoadSelectedLevel refuses to start from the level ring.
		int memoryIndex = GetSelectedMemoryIndex();
		GameManager.Instance.levelIndex = levelIndex;
		GameManager.Instance.memoryIndex = memoryIndex;
		Debug.Log("loading into memory " + (levelIndex+1) + "-" + (memoryIndex+1));
		string levelName = "mainTrack_0" + (levelIndex+1);
		if (Game.isCamera && (SaveData.Current == null || !SaveData.Current.anyMemoriesCompleted) && !GameOptions.skipTutorial) {
			TutorialMenu.returnToOptions = false;
			levelName = "tutorialHands";
		} else {
			Xbone.SessionStart();
		}
		GameManager.Instance.StartLoadingScene(levelName, FinishLoadingLevel);
	}

	/// <summary>
	/// The active ring is disabled so that the selection cannot change while the transition plays.
	/// The scene loads only after the fade completes.
	/// </summary>
	public void LoadSelectedLevel () {
		if (mActiveMenu == levelMenu || GameManager.Instance.isLoadingScene || !allowInput) {
			return;
		}
		mActiveMenu.enabled = false;
		HudManager.Instance.transition.OnDone += OnTransitionDone;
		HudManager.Instance.StartSceneTransition(1f);
	}

	void FinishLoadingLevel () {
		GameManager.Instance.AllowSceneActivation(true, 1f);
	}

	void ShowLogos (bool yes) {
		if (logos == null) {
			return;
		}
		for (int i = 0; i < logos.Count; ++i) {
			logos[i].cachedGameObject.SetActive(yes);
		}
	}

	void UpdateLevelLocks () {
		for (int i = 0; i < levelMenu.numIcons; ++i) {
			levelMenu.SetLocked(i, !SaveData.Current.IsLevelUnlocked(i));
		}
	}

	void UpdateMemoryLocks (int levelIndex) {
		RingMenu menu = memoryMenus[levelIndex];
		for (int i = 0; i < menu.numIcons; ++i) {
			menu.SetLocked(i, !SaveData.Current.IsMemoryUnlocked(levelIndex, i));
		}
	}

	/// <summary>
	/// Hides the level ring unless it is the target, refreshes the locks on every memory ring, and
	/// hides all memory rings except the target. Level locks are refreshed only when the level ring
	/// itself is opened.
	/// </summary>
	protected virtual void SetActiveMenu (RingMenu menu) {
		if (levelMenu != menu) {
			levelMenu.gameObject.SetActive(false);
		} else {
			UpdateLevelLocks();
		}
		menu.gameObject.SetActive(true);
		for (int i = 0; i < memoryMenus.Count; ++i) {
			UpdateMemoryLocks(i);
			if (memoryMenus[i] != menu) {
				memoryMenus[i].gameObject.SetActive(false);
			}
		}
		mActiveMenu = menu;
		UpdateSelectedIcon();
	}

	protected void UpdateScores () {
		if (mActiveMenu == levelMenu) {
			memScoresGroup.SetActive(false);
			return;
		} else {
			memScoresGroup.SetActive(true);
		}
		int levelIndex = GetSelectedLevelIndex();
		int memIndex = GetSelectedMemoryIndex();
		// Best results for the selected memory. For example, a maxPercent of 0.876 shows as "87%",
		// because the cast truncates.
		MemorySaveData sd = SaveData.Current.currentGame.levels[levelIndex].memories[memIndex];
		scoreLabel.text = sd.maxScore.ToString();
		percentLabel.text = ((int)(sd.maxPercent * 100)).ToString() + "%";
		int numStars = Score.GetNumStars(sd.maxPercent);
		oneStar.cachedGameObject.SetActive(numStars >= 1);
		twoStars.cachedGameObject.SetActive(numStars >= 2);
		threeStars.cachedGameObject.SetActive(numStars >= 3);
	}

	/// <summary>
	/// Restores the ring and selection recorded in GameManager, such as after returning from play.
	/// </summary>
	public void OpenLevelMenu () {
		SetActiveMenu(levelMenu);
		mActiveMenu.SetSelected(GameManager.Instance.levelIndex, true);
	}

	public void OpenMemoryMenu () {
		SetActiveMenu(memoryMenus[GameManager.Instance.levelIndex]);
		levelMenu.SetSelected(GameManager.Instance.levelIndex, true);
		mActiveMenu.SetSelected(GameManager.Instance.memoryIndex, true);
	}

	/// <summary>
	/// A memory ring whose level has become locked, such as after a save reset, falls back to the
	/// level ring.
	/// </summary>
	public void AdjustAfterReturningFromOptionsMenu () {
		if (!mActiveMenu) {
			return;
		}
		if (mActiveMenu != levelMenu) {
			if (SaveData.Current.IsLevelUnlocked(GameManager.Instance.levelIndex)) {
				UpdateMemoryLocks(GameManager.Instance.levelIndex);
				UpdateSelectedIcon();
			} else {
				SetActiveMenu(levelMenu);
			}
		} else {
			UpdateLevelLocks();
			UpdateSelectedIcon();
		}
	}
	
	void ReparentRingMenus () {
		levelMenu.transform.parent = transform;
		levelMenu.gameObject.SetActive(false);
		for (int i = 0; i < memoryMenus.Count; ++i) {
			memoryMenus[i].transform.parent = transform;
			memoryMenus[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Gathers the rings again and shows the level ring.
	/// </summary>
	public void OnControlModeChanged () {
		ReparentRingMenus();
		OpenLevelMenu();
	}
}
