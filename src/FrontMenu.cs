/*
 * Runs the front-end menu as a state machine in which SetState is the one place that shows or
 * hides the start group, main menu group, options modal and scores modal, pushes or removes their
 * input layers, toggles the menu's mouse cursor and resets the timers. Confirming on the start
 * screen binds a user, which leads through save-device selection on Xbone and then save loading or
 * creation before OpenMainMenu enters MainActive. While in MainActive, Update eases the camera
 * toward a viewpoint; after a stretch without input it switches to MainIdle, plays a random idle
 * camera path and fades the HUD, and ResetIdle brings it back. The static StartLoading records
 * where the player came from, and OpenMenuBasedOnSource uses that to pick which menu to open.
 */
using UnityEngine;
using System.Collections.Generic;
using atrophy;

public class FrontMenu : MonoBehaviour
{
	/// <summary>
	/// Recorded by StartLoading and read by OpenMenuBasedOnSource; values it does not map fall
	/// through to the console-user check or the start menu.
	/// </summary>
	public enum Source
	{
		Invalid,
		Boot,
		GameOver,
		MemoryEnd,
		LevelEnd,
		PauseMenu,
		CalibrationMenu,
		OptionsMenuCredits,
		EndCredits,
		Tutorial,
		UserSignedOut,
	}

	/// <summary>
	/// Declaration order matters: hasPassedStartSreen compares with Start, so every state declared
	/// after Start counts as past it except WaitingForUser.
	/// </summary>
	private enum State
	{
		Invalid,
		Inactive,
		Start,
		MainIdle,
		MainActive,
		Options,
		Scores,
		WaitingForUser,
		WaitingForSaveDevice,
		ChangingUser,
	}

	/// <summary>
	/// Seconds without input in MainActive before Update switches to MainIdle.
	/// </summary>
	private const float kIdleTimeout = 7f;

	/// <summary>
	/// Static, so the value set by StartLoading is still there after the new scene's FrontMenu
	/// instance is created.
	/// </summary>
	private static Source sSource;

	public GameObject startMenuGroup;
	public GameObject mainMenuGroup;
	public UIWidget optionsModal;
	public UIWidget scoresModal;
	public UILabel usernameLabel;
	public Transform activeViewpoint = null;
	public Transform activeFocalPoint = null;
	public List<CameraPathAnimator> idleCamPaths = new List<CameraPathAnimator>();
	public CameraMainMenu cameraMainMenu;
	public ControllerMainMenu controllerMainMenu;

	/// <summary>
	/// Starts as Invalid so the SetState(Inactive) call in Awake is not dropped by SetState's
	/// same-value check.
	/// </summary>
	private State mState = State.Invalid;
	private float mTimer = 0f;
	/// <summary>
	/// Reset by ResetIdle and by every SetState call except the one entering MainIdle.
	/// </summary>
	private float mIdleTimer = 0f;
	private IdleLayer mIdleLayer;
	/// <summary>
	/// Gamepad that opened the login overlay, held until OnDidSelectUser binds it.
	/// </summary>
	private Gamepad mPendingGamepad = null;

	public ModalRoundRobin deathStarSFX;
	GameObject musicObj;
	ModalRoundRobin deathstar;
	private bool firstUpdate = true;

	public static Source source
	{
		get
		{
			return sSource;
		}
	}

	/// <summary>
	/// Chooses the controller menu when Game.isController is true, otherwise the camera menu;
	/// OnControlModeChanged activates the matching object.
	/// </summary>
	public MainMenu mainMenu
	{
		get
		{
			if (Game.isController)
			{
				return controllerMainMenu;
			}
			return cameraMainMenu;
		}
	}

	private bool inMainMenu
	{
		get
		{
			return (mState == State.MainIdle || mState == State.MainActive);
		}
	}

	/// <summary>
	/// For example, Options is declared after Start, so it gives true; Inactive, Start and
	/// WaitingForUser give false.
	/// </summary>
	public bool hasPassedStartSreen
	{
		get
		{
			return (mState > State.Start && mState != State.WaitingForUser);
		}
	}

	/// <summary>
	/// Public actions return early when this is false, and OnButtonUp only resets idle when it is
	/// true.
	/// </summary>
	private bool allowInput
	{
		get
		{
			return !GameManager.Instance.isLoadingScene &&
				!HudManager.Instance.transition.visible;
		}
	}

	/// <summary>
	/// The four groups are hidden directly, without touching input layers; SetState(Inactive) then
	/// only turns the cursor off. It runs before mIdleLayer exists, which SetState's null check
	/// tolerates.
	/// </summary>
	private void Awake()
	{
		startMenuGroup.SetActive(false);
		mainMenuGroup.SetActive(false);
		optionsModal.cachedGameObject.SetActive(false);
		scoresModal.cachedGameObject.SetActive(false);

		mState = State.Invalid;
		SetState(State.Inactive);

		firstUpdate = true;

		// The IdleLayer lives on an inactive object, so it stays off until SetState enters
		// MainIdle.
		var idle = new GameObject("idle hack");
		idle.SetActive(false);
		mIdleLayer = idle.AddComponent<IdleLayer>();
	}

	private void Start()
	{
		Xbone.SetPresence("richPresMenu");

		if (usernameLabel && Game.primaryUser != null)
		{
			usernameLabel.text = Game.primaryUser.name;
		}
	}

	void OnEnable()
	{
		Gamepad.OnButtonDown += OnButtonDown;
		Gamepad.OnButtonUp += OnButtonUp;
		InputManager.OnDepthButton += OnDepthButton;

		Xbone.OnLoginOverlayDidSelectUser += OnDidSelectUser;
		Xbone.OnLoginOverlayDidNotSelectUser += OnDidNotSelectUser;

		User.OnSaveDeviceDidSelect += OnXboneSaveDeviceReady;
		User.OnSaveDeviceFailedToSelect += OnXboneSaveDeviceError;
	}

	void OnDisable()
	{
		// All four layers are removed whichever were pushed, and each handler added in OnEnable is
		// unsubscribed so the static events stop calling this object.
		MenuTester.Stop(this);
		GameManager.ShowMouseCursor("frontMenu", false);

		InputManager.RemoveLayer(startMenuGroup);
		InputManager.RemoveLayer(mainMenuGroup);
		InputManager.RemoveLayer(optionsModal.cachedGameObject);
		InputManager.RemoveLayer(scoresModal.cachedGameObject);

		Gamepad.OnButtonDown -= OnButtonDown;
		Gamepad.OnButtonUp -= OnButtonUp;
		InputManager.OnDepthButton -= OnDepthButton;

		Xbone.OnLoginOverlayDidSelectUser -= OnDidSelectUser;
		Xbone.OnLoginOverlayDidNotSelectUser -= OnDidNotSelectUser;

		User.OnSaveDeviceDidSelect -= OnXboneSaveDeviceReady;
		User.OnSaveDeviceFailedToSelect -= OnXboneSaveDeviceError;
	}

	/// <summary>
	/// The user is bound first, which may start save loading, and the pending gamepad is bound
	/// afterwards.
	/// </summary>
	private void OnDidSelectUser(User user)
	{
		BindUser(user);
		if (mPendingGamepad != null)
		{
			BindGamepad(mPendingGamepad);
			mPendingGamepad = null;
		}
	}

	/// <summary>
	/// Cancelling during a user change returns to the main menu; after the start screen, or while
	/// waiting for a user, BindUser(null) asks whether to play as a guest.
	/// </summary>
	private void OnDidNotSelectUser()
	{
		if (mState == State.ChangingUser)
		{
			SetState(State.MainActive);
		}
		else if (hasPassedStartSreen || mState == State.WaitingForUser)
		{
			BindUser(null);
		}
	}

	/// <summary>
	/// Accepting starts a guest session with the default save name; declining returns to the start
	/// screen.
	/// </summary>
	private void OnNoUserDialogClose(bool result)
	{
		if (result)
		{
			// play as guest
			Debug.Log("playing as guest");
			Game.primaryUser = null;
			Game.playingAsGuest = true;
			SaveData.CreateSessionAndMakeCurrent(SaveData.GetDefaultName());
			OpenMainMenu();
		}
		else
		{
			SetState(State.Start);
		}
	}

	/// <summary>
	/// Accepting deletes the current save, or the default-named file if none loaded, writes a fresh
	/// one and reevaluates DeactivateOnAwake objects before the main menu opens; declining clears
	/// the user and returns to Start.
	/// </summary>
	private void OnOverwriteBadSaveClose(bool result)
	{
		if (result)
		{
			// delete bad save
			if (SaveData.Current != null)
			{
				SaveData.Current.Delete();
			}
			else
			{
				SaveData.DeleteFile(SaveData.GetDefaultName());
			}

			SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
			SaveData.Current.Save(false, false);
			DeactivateOnAwake.ReevaluateAll();
			OpenMainMenu();
		}
		else
		{
			Game.primaryUser = null;
			SetState(State.Start);
		}
	}

	private void OnXboneSaveDeviceReady(User user)
	{
		Debug.Log("save device ready");
		LoadOrCreateSaveData();
	}

	private void OnXboneSaveDeviceError(User user)
	{
		Debug.Log("save device error");
		GameManager.Instance.overlay.ShowLocalizedMessage("loadFailedSystemError", null);
		Game.primaryUser = null;
		SetState(State.Start);
	}

	/// <summary>
	/// An existing file that loads, or a missing file that is created, goes straight on to the main
	/// menu. An existing file that fails to load shows a confirmation worded by whether lastError
	/// is Corrupt, and OnOverwriteBadSaveClose finishes the flow.
	/// </summary>
	private void LoadOrCreateSaveData()
	{
		var saveDataName = SaveData.GetDefaultName();
		if (SaveData.Exists(saveDataName))
		{
			if (SaveData.LoadAndMakeCurrent(saveDataName) == null)
			{
				if (SaveData.lastError == SaveFile.Error.Corrupt)
				{
					GameManager.Instance.overlay.ShowLocalizedConfirmation("confirmOverwriteCorruptSave",
						OnOverwriteBadSaveClose);
				}
				else
				{
					GameManager.Instance.overlay.ShowLocalizedConfirmation("confirmOverwriteBadSave",
						OnOverwriteBadSaveClose);
				}

				return;
			}
		}
		else
		{
			SaveData.CreateAndMakeCurrent(saveDataName);
		}

		// Runs only after a save is current.
		DeactivateOnAwake.ReevaluateAll();
		OpenMainMenu();
	}

	/// <summary>
	/// A null user shows the no-user confirmation instead. On Xbone a valid save device loads at
	/// once, a started async selection waits in WaitingForSaveDevice for the User events, and a
	/// selection that cannot start takes the error path; other platforms load directly.
	/// </summary>
	private void BindUser(User user)
	{
		if (user == null)
		{
			GameManager.Instance.overlay.ShowLocalizedConfirmation("confirmNoUser", OnNoUserDialogClose);
			return;
		}

		Debug.Log("starting game with primary user " + user.name);
		Game.primaryUser = user;
		Game.playingAsGuest = false;

		if (usernameLabel)
		{
			usernameLabel.text = user.name;
		}

		if (Game.platform == Game.Platform.Xbone)
		{
			Xbone.SetPresence("richPresMenu");

			if (user.hasValidSaveDevice)
			{
				OnXboneSaveDeviceReady(user);
			}
			else if (user.SelectSaveDeviceAsync(0))
			{
				SetState(State.WaitingForSaveDevice);
			}
			else
			{
				OnXboneSaveDeviceError(user);
			}
		}
		else
		{
			LoadOrCreateSaveData();
		}
	}

	private void BindGamepad(Gamepad gamepad)
	{
		Debug.Log("binding gamepad @" + gamepad.index);
		InputManager.Instance.gamepad = gamepad;
	}

	/// <summary>
	/// A pad with a signed-in user binds both at once; otherwise the login overlay is shown and the
	/// pad kept pending. If the overlay does not open, the state is left unchanged.
	/// </summary>
	private void DoXboneStartMenuStuff(Gamepad pad)
	{
		var user = Xbone.GetUserForGamepad(pad);
		if (user != null)
		{
			BindUser(user);
			BindGamepad(pad);
		}
		else
		{
			if (Xbone.ShowLoginOverlay(pad))
			{
				mPendingGamepad = pad;
				SetState(State.WaitingForUser);
			}
		}
	}

	/// <summary>
	/// With user starting as null, the user comes from User.list at the pad's index, and the
	/// gamepad is bound before the user.
	/// </summary>
	private void DoPS4StartMenuStuff(Gamepad pad)
	{
		User user = null;

		if (user == null)
		{
			Debug.LogError("ps4: no initial user!");
			user = User.list[pad.index];
		}
		else if (pad.index != user.index)
		{
			Debug.Log("ps4: ignoring start using gamepad " + pad.index + ", initial user " + user.index);
			return;
		}

		if (user != null)
		{
			BindGamepad(pad);
			BindUser(user);
		}
		else
		{
			Debug.LogError("no user for gamepad @" + pad.index);
		}
	}

	/// <summary>
	/// The pad is not used; the first entry of User.list is always bound.
	/// </summary>
	private void DoTheStartMenuThing(Gamepad pad)
	{
		BindUser(User.list[0]);
	}

	/// <summary>
	/// In Start this binds the first user; in MainActive it advances the menu and plays the confirm
	/// sound; in other states it only resets idle.
	/// </summary>
	public void DoTheThing()
	{
		if (!allowInput)
		{
			return;
		}

		ResetIdle();

		if (mState == State.Start)
		{
			DoTheStartMenuThing(null);
		}
		else if (mState == State.MainActive)
		{
			mainMenu.Advance();
			GUISFXManager.Instance.PlayConfirm();
		}
	}

	private void Back()
	{
		if (mState == State.MainActive)
		{
			mainMenu.Back();
		}
	}

	private void HideStart()
	{
		InputManager.RemoveLayer(startMenuGroup);
		startMenuGroup.SetActive(false);
	}

	private void ShowStart()
	{
		InputManager.PushLayer(startMenuGroup);
		startMenuGroup.SetActive(true);
	}

	private void HideHUD()
	{
		var tween = mainMenuGroup.GetComponent<TweenAlpha>();
		// Setting the factor before playing makes the fade run from fully visible even if an
		// earlier tween stopped partway.
		tween.tweenFactor = 1.0f;
		tween.PlayReverse();
	}

	private void ShowHUD()
	{
		var tween = mainMenuGroup.GetComponent<TweenAlpha>();
		tween.tweenFactor = 0.0f;
		tween.PlayForward();
	}

	private void HideMainMenu()
	{
		InputManager.RemoveLayer(mainMenuGroup);
		mainMenuGroup.SetActive(false);
	}

	private void ShowMainMenu()
	{
		InputManager.PushLayer(mainMenuGroup);
		mainMenuGroup.SetActive(true);
		ShowHUD();
	}

	private void HideOptions()
	{
		InputManager.RemoveLayer(optionsModal.cachedGameObject);
		optionsModal.cachedGameObject.SetActive(false);
	}

	private void ShowOptions()
	{
		InputManager.PushLayer(optionsModal.cachedGameObject);
		optionsModal.cachedGameObject.SetActive(true);
	}

	private void HideScores()
	{
		InputManager.RemoveLayer(scoresModal.cachedGameObject);
		scoresModal.cachedGameObject.SetActive(false);
	}

	private void ShowScores()
	{
		InputManager.PushLayer(scoresModal.cachedGameObject);
		scoresModal.cachedGameObject.SetActive(true);
	}

	public void Options()
	{
		if (!allowInput)
		{
			return;
		}

		ResetIdle();
		if (mState == State.MainActive)
		{
			OpenOptions(true);
		}
	}

	/// <summary>
	/// Returns when already in the requested state unless force is set; for example, open=true
	/// while in Options does nothing. Closing returns to MainActive and lets the menu readjust.
	/// </summary>
	public void OpenOptions(bool open, bool force = false)
	{
		if (!force && (open == (mState == State.Options)))
		{
			return;
		}

		print("OpenOptions: " + open);

		if (open)
		{
			SetState(State.Options);
		}
		else
		{
			SetState(State.MainActive);
			mainMenu.AdjustAfterReturningFromOptionsMenu();
		}
	}

	public void OpenScores(bool open, bool force = false)
	{
		if (!force && (open == (mState == State.Scores)))
		{
			return;
		}

		if (open)
		{
			// Scores need an online primary user. Otherwise a message is shown, with the platform
			// name appended on consoles, so PS4 gives the key scoresUnavailablePS4.
			if (Game.primaryUser == null || !Game.primaryUser.isOnline)
			{
				var key = "scoresUnavailable";
				if (Game.platform == Game.Platform.PS4 ||
					Game.platform == Game.Platform.Xbone)
				{
					key += Game.platform.ToString();
				}

				GameManager.Instance.overlay.ShowLocalizedMessage(key, null);
				return;
			}
		}

		print("OpenScores: " + open);

		if (open)
		{
			SetState(State.Scores);
		}
		else
		{
			SetState(State.MainActive);
		}
	}

	private bool allowQuit
	{
		get
		{
			return !Game.isConsole;
		}
	}

	/// <summary>
	/// allowQuit is checked again when the confirmation answers, as well as in Quit before asking.
	/// </summary>
	private void MaybeQuit(bool result)
	{
		if (!result || !allowQuit)
		{
			return;
		}
		Application.Quit();
	}

	public void Quit()
	{
		if (allowInput && allowQuit)
		{
			GameManager.Instance.overlay.ShowLocalizedConfirmation("confirmQuit", MaybeQuit);
		}
	}

	public void Scores()
	{
		if (!allowInput)
		{
			return;
		}

		ResetIdle();
		if (mState == State.MainActive)
		{
			OpenScores(true);
		}
	}

	private void Update()
	{
		mTimer += Time.deltaTime;
		mIdleTimer += Time.deltaTime;

		// The camera eases toward the viewpoint only until the idle timeout; at 7 seconds the
		// state becomes MainIdle.
		if (inMainMenu && mState == State.MainActive)
		{
			if (mIdleTimer < kIdleTimeout)
			{
				LerpCamera();
			}
			else
			{
				SetState(State.MainIdle);
			}
		}

		// Runs in every state, including Start and Inactive.
		ProcessInput();
	}

	private void OnDepthButton(Vector3 v)
	{
		ResetIdle();
	}

	private void OnButtonDown(Gamepad gamepad, int buttonIndex, uint alias)
	{
		if (!InputManager.CanReceiveInput(gamepad) || !allowInput)
		{
			return;
		}
	}

	private void OnButtonUp(Gamepad gamepad, int buttonIndex, uint alias)
	{
		if (!InputManager.CanReceiveInput(gamepad))
		{
			return;
		}

		if (allowInput)
		{
			ResetIdle();
		}

		if (mState == State.Start && GameInput.IsMenuConfirm(alias) && InputManager.CanReceiveInput(startMenuGroup))
		{
			GUISFXManager.Instance.PlayConfirm();
			DoTheStartMenuThing(gamepad);
			return;
		}
	}

	private void ProcessInput()
	{
		if (mState == State.Start)
		{
			// Space and Return on the start screen are checked before allowInput, so they only
			// depend on the start group's input layer.
			if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
			{
				if (InputManager.CanReceiveInput(startMenuGroup))
				{
					DoTheStartMenuThing(null);
				}
			}
		}

		if (!allowInput)
		{
			return;
		}

		// Any key or mouse button resets idle once input is allowed.
		if (Input.anyKeyDown || Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
		{
			ResetIdle();
		}
	}

	/// <summary>
	/// Setting the current state again does nothing. Each visible state shows its own group and
	/// hides the others. MainIdle with an empty idleCamPaths still becomes the state but leaves the
	/// camera and HUD as they are.
	/// </summary>
	private void SetState(State value)
	{
		if (value == mState)
		{
			return;
		}

		GameManager.ShowMouseCursor("frontMenu", value != State.Inactive);

		if (value == State.Start)
		{
			ShowStart();
			HideMainMenu();
			HideScores();
			HideOptions();
		}
		else if (value == State.MainIdle
			&& idleCamPaths.Count > 0)
		{
			var pathIndex = UnityEngine.Random.Range(0, idleCamPaths.Count);
			Debug.Log("playing idle cam path " + pathIndex);
			idleCamPaths[pathIndex].Play();
			HideHUD();
		}
		else if (value == State.MainActive)
		{
			// Stops any path animator on the main camera, such as an idle path, so it does not
			// compete with LerpCamera.
			var animator = CameraPathAnimator.FindActiveAnimatorForObject(Camera.main.transform);
			if (animator)
			{
				animator.Stop();
			}

			HideStart();
			ShowMainMenu();
			HideOptions();
			HideScores();
		}
		else if (value == State.Options)
		{
			HideStart();
			HideMainMenu();
			HideScores();
			ShowOptions();
		}
		else if (value == State.Scores)
		{
			HideStart();
			HideMainMenu();
			HideOptions();
			ShowScores();
		}

		Debug.Log("main menu state " + value);
		mState = value;
		mTimer = 0f;

		// Leaving MainIdle restarts the idle countdown and turns the idle layer off; entering
		// MainIdle turns it on.
		if (value != State.MainIdle)
		{
			mIdleTimer = 0f;
			if (mIdleLayer && mIdleLayer.isActiveAndEnabled)
			{
				mIdleLayer.gameObject.SetActive(false);
			}
		}
		else
		{
			mIdleLayer.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Moves 5% of the remaining distance per frame, so 10 units away becomes 9.5 after one frame;
	/// the approach speed depends on frame rate.
	/// </summary>
	private void LerpCamera()
	{
		var camera = Camera.main;
		camera.transform.position =
			Vector3.Lerp(camera.transform.position, activeViewpoint.position, 0.05f);
		camera.transform.LookAt(activeFocalPoint.position);
	}

	/// <summary>
	/// Called by name from MenuTester sequences; Random.Range with ints excludes the maximum,
	/// giving an index from 0 to numIcons - 1.
	/// </summary>
	public void LevelSelectTest()
	{
		GameManager.Instance.levelIndex = UnityEngine.Random.Range(0, mainMenu.levelMenu.numIcons);
		OpenMemoryMenu();
	}

	public void MemorySelectTest()
	{
		GameManager.Instance.memoryIndex = UnityEngine.Random.Range(0, mainMenu.memoryMenus[GameManager.Instance.levelIndex].numIcons);
		Debug.Log("[SOAK] selected memory " + (GameManager.Instance.levelIndex + 1) + "-" + (GameManager.Instance.memoryIndex + 1));
		mainMenu.LoadSelectedLevel();
	}

	/// <summary>
	/// Automatic menu testing is started only off console. Menu track 1 is cued unless a track is
	/// already cued, and the death star sound starts if it is not already playing.
	/// </summary>
	public void OpenStartMenu()
	{
		if (!Game.isConsole)
		{
			MenuTester.Start(this,
			new string[] {
			"OpenMainMenu"
			},
				5.0f);
		}

		MusicManager.Instance.FinishMusic();
		if (!MusicManager.Instance.nextTrackCued)
			MusicManager.Instance.CueMenuMusic(1);

		deathstar = SFXManager.Instance.GetModalSFX(SFX.kDeathStar);
		if (deathstar != null && !deathstar.isPlaying)
		{
			deathstar.Play(false);
		}

		SetState(State.Start);
	}

	public void OpenMainMenu()
	{
		if (deathstar != null && deathstar.isPlaying)
		{
			deathstar.Stop(0.502f);
		}
		// levelIndex is reset to 0 first, so Mathf.Max(1, 0 + 1) cues track 1.
		GameManager.Instance.levelIndex = 0;
		if (MusicManager.Instance != null && !MusicManager.Instance.nextTrackCued)
			MusicManager.Instance.CueMenuMusic(Mathf.Max(1, GameManager.Instance.levelIndex + 1));
		MusicManager.Instance.SetCurrentMusic();

		MenuTester.Start(this,
		new string[] {
			"Scores",
			"OpenOptionsMenu",
			"LevelSelectTest",
			"LevelSelectTest",
			"LevelSelectTest"
		},
		5.0f);

		SetState(State.MainActive);
		mainMenu.OpenLevelMenu();
	}

	private void OpenLevelMenu()
	{
		if (MusicManager.Instance != null && !MusicManager.Instance.nextTrackCued)
			MusicManager.Instance.CueMenuMusic(Mathf.Max(1, GameManager.Instance.levelIndex + 1));
		MusicManager.Instance.SetCurrentMusic();

		MenuTester.Start(this,
		new string[] {
			"Scores",
			"OpenOptionsMenu",
			"LevelSelectTest",
			"LevelSelectTest",
			"LevelSelectTest"
		},
		5.0f);

		SetState(State.MainActive);
		mainMenu.OpenLevelMenu();
	}

	private void OpenMemoryMenu()
	{
		if (MusicManager.Instance != null && !MusicManager.Instance.nextTrackCued)
			MusicManager.Instance.CueMenuMusic(Mathf.Max(1, GameManager.Instance.levelIndex + 1));
		MusicManager.Instance.SetCurrentMusic();

		MenuTester.Start(this,
		new string[] {
			"MemorySelectTest",
			"LevelSelectTest"
		},
		1.0f);

		SetState(State.MainActive);
		mainMenu.OpenMemoryMenu();
	}

	private void OpenOptionsMenu()
	{
		if (MusicManager.Instance != null && !MusicManager.Instance.nextTrackCued)
			MusicManager.Instance.CueMenuMusic(Mathf.Max(1, GameManager.Instance.levelIndex + 1));
		MusicManager.Instance.SetCurrentMusic();

		SetState(State.Options);
	}

	/// <summary>
	/// Returning from a memory or pause goes to memory select; level end, game over and end credits
	/// go to level select; credits, tutorial and calibration go to options. Otherwise a console
	/// with a signed-in user skips the start screen.
	/// </summary>
	public void OpenMenuBasedOnSource()
	{
		if (source == Source.MemoryEnd ||
			source == Source.PauseMenu)
		{
			OpenMemoryMenu();
		}
		else if (source == Source.LevelEnd ||
				 source == Source.GameOver ||
				 source == Source.EndCredits)
		{
			OpenLevelMenu();
		}
		else if (source == Source.OptionsMenuCredits ||
				source == Source.Tutorial ||
				source == Source.CalibrationMenu)
		{
			OpenOptionsMenu();
		}
		else if (Game.isConsole && Game.primaryUser != null)
		{
			OpenLevelMenu();
		}
		else
		{
			OpenStartMenu();
		}
	}

	/// <summary>
	/// Leaving MainIdle through SetState also zeroes the timer; the explicit reset covers the other
	/// states.
	/// </summary>
	public void ResetIdle()
	{
		if (mState == State.MainIdle)
		{
			SetState(State.MainActive);
		}
		mIdleTimer = 0f;
	}

	public void OnApplicationFocus(bool focus)
	{
	}

	/// <summary>
	/// Both menu objects are toggled before the chosen menu is told, so mainMenu already reflects
	/// the new mode.
	/// </summary>
	public void OnControlModeChanged()
	{
		cameraMainMenu.gameObject.SetActive(Game.isCamera);
		controllerMainMenu.gameObject.SetActive(Game.isController);
		mainMenu.OnControlModeChanged();
	}

	/// <summary>
	/// sSource is written after the load request, and OpenMenuBasedOnSource reads it later.
	/// </summary>
	public static void StartLoading(Source fromWhere, GameManager.OnLoadFinished callback = null)
	{
		FrontMenuStateController.StartLoadingMusic(fromWhere);

		GameManager.Instance.StartLoadingScene("frontMenu", callback);

		sSource = fromWhere;
	}
}
