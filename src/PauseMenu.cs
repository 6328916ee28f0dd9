/*
 * In-game pause menu that shows either a camera group or a controller group, depending on the
 * input mode. Restart and Quit fade out, stop the music and block input through a persistent layer
 * object. When the fade ends, they load the track or the front menu. The load callback removes
 * that layer, unpauses and activates the scene. Input is ignored for a short delay after Show.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour {
	/// <summary>
	/// Seconds after Show during which Escape and gamepad presses are ignored.
	/// </summary>
	private const float kInputDelay = .05f;
	enum Destination {
		None,
		Menu,
		MainTrack,
	}
	public UIWidget cameraGroup;
	public UIWidget controllerGroup;
	GameObject mActiveGroup;
	float mTimer = 0f;
	/// <summary>
	/// Inactive object kept across scene loads; it is pushed as an input layer during loading.
	/// </summary>
	GameObject mLoadObject;
	/// <summary>
	/// Anything other than None means a transition has started; Restart and Quit then ignore
	/// further presses until Show resets it.
	/// </summary>
	Destination mDest;


	void Awake () {
		cameraGroup.cachedGameObject.SetActive(false);
		controllerGroup.cachedGameObject.SetActive(false);
		mLoadObject = new GameObject("pause load hack");
		mLoadObject.SetActive(false);
		GameObject.DontDestroyOnLoad(mLoadObject);
	}

	public void Resume () {
		GameManager.Instance.Unpause();
	}

	void FinishLoadingLevel () {
		InputManager.RemoveLayer(mLoadObject);
		GameManager.Instance.Unpause();
		GameManager.Instance.AllowSceneActivation(true, 1f);
	}

	/// <summary>
	/// Unsubscribes first so that it runs once. For example, level index 1 reloads "mainTrack_02";
	/// any other destination returns to the front menu.
	/// </summary>
	void OnTransitionDone () {
		HudManager.Instance.transition.OnDone -= OnTransitionDone;
		int levelIndex = GameManager.Instance.levelIndex;
		if (mDest == Destination.MainTrack) {
			string levelName = "mainTrack_0" + (levelIndex+1);
			GameManager.Instance.StartLoadingScene(levelName, FinishLoadingLevel);
		} else {
			FrontMenu.StartLoading(FrontMenu.Source.PauseMenu, FinishLoadingLevel);
		}
	}

	void StartTransition (Destination dest) {
		mDest = dest;
		HudManager.Instance.transition.OnDone += OnTransitionDone;
		HudManager.Instance.StartSceneTransition(.5f);
		MusicManager.Instance.KillMusic();
		int levelIndex = GameManager.Instance.levelIndex;
		// Music is killed first, and only a restart cues the track music again.
		if (mDest == Destination.MainTrack) {
			MusicManager.Instance.CueMainTrackMusic(levelIndex+1);
		}
		InputManager.PushLayer(mLoadObject);
	}

	public void Restart () {
		if (GameManager.Instance.isLoadingScene || mDest != Destination.None) {
			return;
		}
		if (Game.isConsole) {
			SaveData.Current.Save(false, false);
		}
		StartTransition(Destination.MainTrack);
		Xbone.SectionEnd(Xbone.ExitStatus.Restart);
	}

	public void Quit () {
		if (GameManager.Instance.isLoadingScene || mDest != Destination.None) {
			return;
		}
		GUISFXManager.Instance.PlayQuit();
		Xbone.SectionEnd(Xbone.ExitStatus.Quit);
		Xbone.SessionEnd(Xbone.ExitStatus.Quit);
		if (Game.isConsole) {
			SaveData.Current.Save(false, false);
		}
		StartTransition(Destination.Menu);
	}

	public void Show () {
		MenuTester.Start(this, new string[]{"Resume", "Restart", "Quit"}, 1f);
		GameManager.ShowMouseCursor("pauseMenu", true);
		// The group also serves as the input layer.
		mActiveGroup = Game.isCamera ? cameraGroup.cachedGameObject : controllerGroup.cachedGameObject;
		InputManager.PushLayer(mActiveGroup);
		mActiveGroup.SetActive(true);
		mTimer = 0f;
		mDest = Destination.None;
		atrophy.Gamepad.OnButtonDown += OnButtonDown;
		GUISFXManager.Instance.PlayShowPause();
	}

	public void Hide () {
		MenuTester.Stop(this);
		GameManager.ShowMouseCursor("pauseMenu", false);
		mActiveGroup.SetActive(false);
		atrophy.Gamepad.OnButtonDown -= OnButtonDown;
		InputManager.RemoveLayer(mActiveGroup);
		mActiveGroup = null;
		GUISFXManager.Instance.PlayHidePause();
	}

	void OnButtonDown (atrophy.Gamepad gamepad, int buttonIndex, uint alias) {
		if (mActiveGroup == null
			|| GameManager.Instance.isLoadingScene
			|| !InputManager.CanReceiveInput(mActiveGroup)
			|| !InputManager.CanReceiveInput(gamepad)
			|| mTimer < kInputDelay) {
			return;
		}
		// Pause or cancel resumes play, while up and down only play the focus sound.
		if (GameInput.IsPause(alias) || GameInput.IsMenuCancel(alias)) {
			Resume();
		}
		if (GameInput.IsMenuDown(alias) || GameInput.IsMenuUp(alias)) {
			GUISFXManager.Instance.PlayMoveFocus();
		}
	}

	void Update () {
		if (mActiveGroup != null && mTimer > kInputDelay && Input.GetKeyDown(KeyCode.Escape) && InputManager.CanReceiveInput(mActiveGroup)) {
			Resume();
		}
		// Unscaled time keeps the delay counting when the game's time scale is changed by pausing.
		mTimer += Time.unscaledDeltaTime;
	}
}
