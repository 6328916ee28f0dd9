/*
 * Each test wires the UI objects it needs under an inactive scene object and then activates them.
 * It then feeds fake depth frames and hand positions through RealSenseHost, one per game frame,
 * and checks menu state, clicks, log lines and options. The constructor saves three GameOptions
 * values, forces camera control, a 500 mm depth threshold and the tutorial on, connects the fake
 * camera and boots the game. Dispose writes the options back and disconnects the camera only after
 * the base cleanup has run.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Camera play: a 16x12 depth camera (200..1200 mm) served through RealSenseHost drives the ring menu's fill
// buttons, the depth button, the calibration, the depth overlay and the hand effects.
public class CameraModeTests : GameTest
{
	/// <summary>
	/// Depth arrays are row-major with W*H entries (pixel x, y at index y*W+x), and hand positions
	/// are given as fractions of W and H.
	/// </summary>
	const int W = 16, H = 12;
	/// <summary>
	/// GameOptions is static and shared by every test, so the original values are kept here and
	/// written back in Dispose.
	/// </summary>
	readonly Game.ControlMode mMode;
	readonly ushort mThreshold;
	readonly bool mSkipTutorial;
	/// <summary>
	/// Add parents new objects here unless given another parent; because it starts inactive, their
	/// Awake and OnEnable wait until a test sets the fields and activates it.
	/// </summary>
	GameObject mScene;

	public CameraModeTests()
	{
		mMode = GameOptions.preferredControlMode;
		mThreshold = GameOptions.depthButtonThresholdMM;
		mSkipTutorial = GameOptions.skipTutorial;
		// The tutorial is forced on so that a first camera play of memory 1-1 loads the hand
		// tutorial scene.
		GameOptions.skipTutorial = false;
		GameOptions.preferredControlMode = Game.ControlMode.Camera;
		// Against the 1000 mm far wall of Depth, 500 mm means a pixel at 480 presses and one at
		// 520 does not.
		GameOptions.depthButtonThresholdMM = 500;
		// The camera is connected before Boot, so the game comes up with a depth source already
		// present.
		RealSenseHost.Connect(W, H);
		Boot();
		mScene = new GameObject("scene");
		mScene.SetActive(false);
	}

	public override void Dispose()
	{
		GameOptions.preferredControlMode = mMode;
		GameOptions.depthButtonThresholdMM = mThreshold;
		GameOptions.skipTutorial = mSkipTutorial;
		// One calibration test sets this static flag, and it would otherwise send later Skip calls
		// to the options.
		CalibrationMenu.sComingFromOptions = false;
		SaveData.InvalidateCurrentSave();
		base.Dispose();
		// The disconnect comes after base.Dispose, so the camera stays connected through the base
		// cleanup.
		RealSenseHost.Disconnect();
	}

	// A far wall at 1000 mm, with pixel (x, y) at mm.
	static ushort[] Depth(int x = -1, int y = 0, ushort mm = 0)
	{
		var d = new ushort[W * H];
		for (int i = 0; i < d.Length; ++i) d[i] = 1000;
		// The default x of -1 leaves a plain wall; Depth(4, 6, 520) writes 520 at index 6*16+4 =
		// 100.
		if (x >= 0) d[y * W + x] = mm;
		return d;
	}

	/// <summary>
	/// Hand(0.5f, 0.5f) puts the mass centre at pixel (8, 6), the middle of the 16x12 frame.
	/// </summary>
	static RealSenseHost.Hand Hand(float x, float y) => new RealSenseHost.Hand { massCenter = new PXCMPointF32(x * W, y * H) };

	// A hand whose finger tips are curled (0) or spread (1) about the wrist.
	static RealSenseHost.Hand Fingers(int spread)
	{
		var hand = new RealSenseHost.Hand { massCenter = new PXCMPointF32(8, 8), wrist = new PXCMPoint3DF32(8, 10, 600), fingertips = new PXCMPoint3DF32[5] };
		// With spread 0 the tips sit at x 6..10 on row 6; with spread 1 they sit at x 4, 6, 8, 10,
		// 12 on row 5, so alternating the two makes the fingers move every frame.
		for (int f = 0; f < 5; ++f) hand.fingertips[f] = new PXCMPoint3DF32(6 + f + spread * (f - 2), 6 - spread, 600);
		return hand;
	}

	// The camera serves a frame every game frame.
	static void Hold(float seconds, ushort[] depth, params RealSenseHost.Hand[] hands)
	{
		// Runs about seconds / PlayerLoop.deltaTime frames, serving the frame before each one so
		// input reads it that frame.
		for (float t = 0f; t < seconds; t += PlayerLoop.deltaTime)
		{
			RealSenseHost.ServeFrame(depth, hands);
			PlayerLoop.Frame();
		}
	}

	T Add<T>(string name, Transform parent = null) where T : Component
	{
		var go = new GameObject(name);
		// With no parent given, the object goes under mScene.
		go.transform.parent = parent ?? mScene.transform;
		// Setting a parent keeps the world scale, so under the scaled UI root the local scale
		// would grow; resetting it keeps widgets at their given pixel size.
		go.transform.localScale = Vector3.one;
		return go.AddComponent<T>();
	}

	// The main camera, and an NGUI root (1280x720 virtual pixels) with its orthographic camera.
	Transform AddCameras()
	{
		Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
		var ui = Add<UIRoot>("UI Root").transform;
		// A scale of 2/720 makes the 720 virtual pixels span 2 world units, which matches the UI
		// camera's orthographic size of 1 (half-height 1).
		ui.localScale = Vector3.one * (2f / 720f);
		var uiCam = Add<Camera>("UICamera", ui);
		uiCam.orthographic = true;
		uiCam.orthographicSize = 1f;
		return ui;
	}

	T Widget<T>(string name, Transform parent, float x = 0f, float y = 0f) where T : UIWidget
	{
		var w = Add<T>(name, parent);
		// Every widget is 200x200 virtual pixels, which is the area a hand must cover to hover it.
		w.width = w.height = 200;
		w.transform.localPosition = new Vector3(x, y, 0f);
		return w;
	}

	FillButton Button(Transform ui, float x, float y, EventDelegate click = null)
	{
		// A FillButton sits on a sprite widget; quit, options and scores are given no click
		// handler.
		var b = Widget<UISprite>("Button", ui, x, y).gameObject.AddComponent<FillButton>();
		if (click != null) b.onClick.Add(click);
		return b;
	}

	// Two icons, the first facing the main camera.
	RingMenu Ring()
	{
		var ring = Add<RingMenu>("Ring");
		// The ring sits 10 units along z, so its icons end up at z 8 and z 12.
		ring.transform.localPosition = new Vector3(0f, 0f, 10f);
		for (int i = 0; i < 2; ++i)
		{
			var icon = new GameObject("Icon");
			icon.transform.parent = ring.transform;
			icon.transform.localPosition = new Vector3(0f, 0f, i == 0 ? -2f : 2f);
			ring.icons.Add(icon);
		}
		return ring;
	}

	// The camera main menu of a new save, its level ring showing.
	CameraMainMenu MainMenu()
	{
		// A fresh save is made current first, so every memory but the first is locked.
		SaveData.CreateSessionAndMakeCurrent("camera");
		Transform ui = AddCameras();
		var menu = Add<CameraMainMenu>("CameraMainMenu");
		menu.levelMenu = Ring();
		menu.memoryMenus.Add(Ring());
		menu.memoryMenus.Add(Ring());
		// EventDelegate calls the menu's methods by name: the centre button advances, the right
		// one selects the next item and the left one goes back.
		menu.levelButton = Button(ui, 0f, 0f, new EventDelegate(menu, "Advance"));
		menu.nextButton = Button(ui, 500f, 0f, new EventDelegate(menu, "SelectTheNextThing"));
		menu.previousButton = Button(ui, -500f, 0f, new EventDelegate(menu, "Back"));
		menu.quitButton = Button(ui, -500f, 300f);
		menu.optionsButton = Button(ui, 500f, 300f);
		menu.scoresButton = Button(ui, 0f, 300f);
		menu.lockedIcon = Widget<UISprite>("Locked", ui);
		// All three star sprites and both labels share one widget, since the tests only need the
		// references to be set.
		menu.oneStar = menu.twoStars = menu.threeStars = Widget<UISprite>("Sprite", ui, 0f, -300f);
		menu.scoreLabel = menu.percentLabel = Widget<UILabel>("Label", ui, 0f, -300f);
		menu.memScoresGroup = menu.scoreLabel.gameObject;
		mScene.SetActive(true);
		// One frame lets the menu's startup code run before the test holds any hands.
		PlayerLoop.Frame();
		return menu;
	}

	[Fact]
	public void HeldHandsPressTheRingMenuButtonsFromLevelToMemoryToTheHandTutorial()
	{
		CameraMainMenu menu = MainMenu();
		Assert.True(menu.levelMenu.gameObject.activeSelf);

		// A hand at the centre is held over the level button at (0, 0) long enough to fill it.
		Hold(1.2f, Depth(), Hand(0.5f, 0.5f));
		Assert.True(menu.memoryMenus[0].gameObject.activeSelf);
		Assert.False(menu.levelMenu.gameObject.activeSelf);
		Assert.False(menu.quitButton.cachedGameObject.activeSelf);
		Assert.True(menu.previousButton.cachedGameObject.activeSelf);

		// memory 2 of a new save is locked: the lock icon takes the level button's place
		Hold(1.2f, Depth(), Hand(0.89f, 0.5f));
		Assert.Equal(1, menu.memoryMenus[0].selectedIndex);
		Assert.True(menu.lockedIcon.cachedGameObject.activeSelf);
		Assert.False(menu.levelButton.cachedGameObject.activeSelf);
		// A frame with no hand ends the hover, so the next hold starts a new press.
		Hold(0.2f, Depth());
		// A second press of next moves off the locked memory, and the level button comes back.
		Hold(1.2f, Depth(), Hand(0.89f, 0.5f));
		Assert.True(menu.levelButton.cachedGameObject.activeSelf);

		// memory 1-1: a first camera play goes through the hand tutorial
		bool tutorial = false;
		// RegisterScene runs the callback when that scene loads, so the flag shows that the
		// tutorial was reached.
		PlayerLoop.RegisterScene("tutorialHands", () => tutorial = true);
		Hold(0.2f, Depth());
		Hold(1.2f, Depth(), Hand(0.5f, 0.5f));
		PlayerLoop.RunSeconds(2f);
		Assert.True(tutorial);
		Assert.Contains("loading into memory 1-1", mLog);
		Assert.Empty(mErrors);
	}

	[Fact]
	public void TheHandTutorialsContinueGoesOnToTheMemoryAndEscapeBackToTheOptions()
	{
		PlayerLoop.RegisterScene("tutorialHands", () =>
		{
			// Replacing mScene with an active object makes the later Add calls build the tutorial
			// scene live.
			mScene = new GameObject("tutorial");
			Button(AddCameras(), 0f, 0f, new EventDelegate(Add<TutorialMenu>("TutorialMenu"), "Continue"));
		});
		FrontMenu front = null;
		PlayerLoop.RegisterScene("frontMenu", () =>
		{
			mScene = new GameObject("front");
			// The front menu is built inactive and activated only after its groups and modals are
			// set.
			mScene.SetActive(false);
			front = Add<FrontMenu>("FrontMenu");
			front.startMenuGroup = new GameObject("Start");
			front.mainMenuGroup = new GameObject("Main");
			front.optionsModal = Add<UIWidget>("Options");
			front.scoresModal = Add<UIWidget>("Scores");
			Add<FrontMenuStateController>("State");
			mScene.SetActive(true);
		});

		// memory 1-1 of a new save: the tutorial, then its continue button held
		CameraMainMenu menu = MainMenu();
		// The first Advance opens the memory ring and the second picks memory 1-1, which goes to
		// the tutorial because the save is new.
		menu.Advance();
		menu.Advance();
		PlayerLoop.RunSeconds(3f);
		Assert.Equal("tutorialHands", Application.loadedLevelName);
		Hold(1.2f, Depth(), Hand(0.5f, 0.5f));
		PlayerLoop.RunSeconds(2f);
		Assert.Equal("mainTrack_01", Application.loadedLevelName);

		// from the camera options' tutorial button
		mScene = new GameObject("options");
		mScene.SetActive(false);
		var options = Add<CameraOptionsMenu>("Options");
		options.depthSlider = Add<UISlider>("Depth");
		mScene.SetActive(true);
		options.OpenTutorial();
		PlayerLoop.RunSeconds(3f);
		Assert.Equal("tutorialHands", Application.loadedLevelName);
		// Escape from a tutorial opened through the options goes back to the front menu with its
		// options modal open.
		PlayerLoop.PressKey(KeyCode.Escape);
		PlayerLoop.ReleaseKey(KeyCode.Escape);
		PlayerLoop.RunSeconds(2f);
		Assert.True(front.optionsModal.cachedGameObject.activeSelf);
		Assert.Empty(mErrors);
	}

	[Fact]
	public void AFillButtonPressesOncePerFullHoverAndNotUnderAnotherInputLayer()
	{
		int clicks = 0;
		// above the centre: hand images run top-down
		FillButton button = Button(AddCameras(), 0f, 200f, new EventDelegate(() => ++clicks));
		button.fillSprite = Widget<UISprite>("Fill", button.transform);
		mScene.SetActive(true);

		Hold(0.5f, Depth(), Hand(0.5f, 0.22f));
		// Half a second of hover gives a fill of about one half, so a full fill takes roughly a
		// second.
		Assert.InRange(button.fillSprite.fillAmount, 0.4f, 0.6f);
		Hold(0.2f, Depth());
		Assert.Equal(0f, button.fillSprite.fillAmount);
		// Two and a half seconds of hover still gives one click: the button presses once and then
		// waits for the hand to leave.
		Hold(2.5f, Depth(), Hand(0.5f, 0.22f));
		Assert.Equal(1, clicks);
		// y = 0.78 lies away from the button, which resets it for a second press.
		Hold(0.2f, Depth(), Hand(0.5f, 0.78f));
		Hold(1.1f, Depth(), Hand(0.5f, 0.22f));
		Assert.Equal(2, clicks);

		Hold(0.2f, Depth());
		// When another input layer is pushed, the button no longer responds to the hand.
		InputManager.PushLayer(new GameObject("modal"));
		Hold(1.5f, Depth(), Hand(0.5f, 0.22f));
		Assert.Equal(2, clicks);
	}

	[Fact]
	public void TheDepthButtonPressesOncePastTheThresholdScrollsWhileHeldAndReleasesBeyondIt()
	{
		var presses = new List<Vector3>();
		var scrolls = new List<Vector2>();
		System.Action<Vector3> onPress = presses.Add;
		System.Action<float, float> onScroll = (h, v) => scrolls.Add(new Vector2(h, v));
		InputManager.OnDepthButton += onPress;
		InputManager.OnDepthScroll += onScroll;
		Hold(0.05f, Depth(4, 6, 520));
		Assert.Empty(presses);
		Hold(0.05f, Depth(4, 6, 480));
		Vector3 p = Assert.Single(presses);
		// The expected values agree with pixel centre (4.5, 6.5) mapped to -1..1 with y flipped,
		// for example 4.5/16*2-1 = -0.4375, and with 480 mm placed in the 200..1200 range:
		// (480-200)/1000 = 0.28.
		Assert.Equal(new[] { -0.4375f, -0.0833f, 0.28f }, new[] { p.x, p.y, p.z }, (a, b) => Mathf.Abs(a - b) < 1e-3f);
		// held within 10 mm past the threshold; moving scrolls
		Hold(0.05f, Depth(8, 6, 505));
		Assert.Single(presses);
		// Moving from pixel 4 to pixel 8 shifts x from -0.4375 to 0.0625, a scroll of 0.5.
		Assert.Equal(new Vector2(0.5f, 0f), Assert.Single(scrolls));
		// 515 mm is more than 10 mm past the threshold, which releases the button; 480 mm then
		// presses it again.
		Hold(0.05f, Depth(8, 6, 515));
		Hold(0.05f, Depth(8, 6, 480));
		Assert.Equal(2, presses.Count);
		InputManager.OnDepthButton -= onPress;
		InputManager.OnDepthScroll -= onScroll;

		// unplugged: no depth until it comes back
		RealSenseHost.Disconnect();
		PlayerLoop.Frame();
		Vector3 closest;
		Assert.False(InputManager.Instance.GetClosestPosition(out closest));
		Assert.Null(InputManager.Instance.GetDepthTexture());
		Assert.Empty(mErrors);
	}

	CalibrationMenu BuildCalibration()
	{
		Transform ui = AddCameras();
		var menu = Add<CalibrationMenu>("CalibrationMenu", ui);
		menu.moleculeTemplate = Add<Molecule>("Molecule");
		menu.calibrateGroup = Widget<UIWidget>("Calibrate", ui);
		menu.confirmGroup = Widget<UIWidget>("Confirm", ui);
		menu.handIcon = Widget<UISprite>("Hand", menu.calibrateGroup.transform);
		menu.handDetectedIcon = Widget<UISprite>("HandDetected", menu.calibrateGroup.transform);
		mScene.SetActive(true);
		return menu;
	}

	[Fact]
	public void CalibrationTakesTheRestingHandDepthThenAPressCollectsTheMoleculeAndContinueSavesAndGoesToTheFrontMenu()
	{
		bool frontMenu = false;
		PlayerLoop.RegisterScene("frontMenu", () => frontMenu = true);
		CalibrationMenu menu = BuildCalibration();

		Hold(3.5f, Depth(8, 6, 640), Hand(0.5f, 0.5f));
		// 655 is the measured 640 mm plus 15, and it becomes the new depth threshold.
		Assert.Contains("calibration depth = 655 (640 / 0)", mLog);
		Assert.Equal(655, GameOptions.depthButtonThresholdMM);
		Assert.True(menu.confirmGroup.gameObject.activeSelf);
		Assert.False(menu.calibrateGroup.gameObject.activeSelf);

		// the hand goes back, then presses toward the molecule at the top right
		Hold(0.1f, Depth());
		// Pixel (14, 1) lies near the top right, and 600 mm is nearer than the new 655 threshold,
		// so it counts as a press.
		Hold(0.1f, Depth(14, 1, 600));
		Assert.Contains("collecting molecule", mLog);

		menu.Continue();
		PlayerLoop.RunSeconds(1.5f);
		Assert.True(frontMenu);
		Assert.Equal(FrontMenu.Source.Boot, FrontMenu.source);
		Assert.Empty(mErrors);
		// The threshold read after PlayerLoop.Reset comes from PlayerPrefs, which shows that
		// Continue saved it.
		PlayerLoop.Reset();
		Assert.Equal(655, PlayerPrefs.GetInt("DepthButtonThresholdMM"));
	}

	[Fact]
	public void AnUnsteadyHandKeepsCalibratingAndSkipRestoresTheThresholdAndGoesBackToTheOptions()
	{
		// With this flag set, Skip goes back to the front menu with the options as its source.
		CalibrationMenu.sComingFromOptions = true;
		CalibrationMenu menu = BuildCalibration();
		PlayerLoop.Frame();
		Assert.False(menu.handDetectedIcon.gameObject.activeSelf);

		// 600 and 720 mm in turn: over 100 mm apart, the window never settles
		for (int i = 0; i < 60; ++i)
			Hold(0.05f, Depth(8, 6, (ushort)(i % 2 == 0 ? 600 : 720)), Hand(0.5f, 0.5f));
		Assert.True(menu.handDetectedIcon.gameObject.activeSelf);
		Assert.True(menu.calibrateGroup.gameObject.activeSelf);
		Assert.Equal(500, GameOptions.depthButtonThresholdMM);

		// only the hand over the hand icon is measured (the second by its edge, 170 of 212 screen pixels out)
		Hold(3f, Depth(9, 6, 640), Hand(0.9f, 0.9f), Hand(0.59f, 0.5f));
		Assert.Contains("calibration depth = 655 (0 / 640)", mLog);
		menu.Skip();
		Assert.Equal(500, GameOptions.depthButtonThresholdMM);
		PlayerLoop.RunSeconds(1.5f);
		Assert.Equal("frontMenu", Application.loadedLevelName);
		Assert.Equal(FrontMenu.Source.CalibrationMenu, FrontMenu.source);
	}

	[Fact]
	public void TheDepthOverlayColoursCellsByTheThresholdInTheScenesColours()
	{
		var config = Add<DepthImageConfig>("DepthImage");
		config.highlightColor = Color.red;
		config.closeColor = Color.green;
		config.ghostColor = Color.blue;
		mScene.SetActive(true);
		ushort[] d = Depth(3, 2, 400);
		// Pixel (5, 2) has no reading and pixel (7, 2) lies past the camera's 1200 mm range.
		d[2 * W + 5] = 0;
		d[2 * W + 7] = 1300;
		Hold(0.05f, d);

		// rows go up from the bottom: image row 2 is texture row H - 3
		Texture2D tex = InputManager.Instance.GetDepthTexture();
		// The nearer-than-threshold cell gets the highlight, a zero reading is transparent, the
		// too-far cell gets the ghost colour, and the 1000 mm wall gets the close colour.
		Assert.Equal(new[] { Color.red, new Color(0, 0, 0, 0), Color.blue, Color.green },
			new[] { tex.GetPixel(3, H - 3), tex.GetPixel(5, H - 3), tex.GetPixel(7, H - 3), tex.GetPixel(0, 0) });
		// Raising the threshold past 1000 mm turns the wall cells into highlights too.
		GameOptions.depthButtonThresholdMM = 1100;
		Hold(0.02f, d);
		Assert.Equal(Color.red, tex.GetPixel(0, 0));
		Assert.Empty(mErrors);
	}

	[Fact]
	public void WigglingFingersInTheUnleashPhaseTurnItsProgressIntoPointsUntilTheyStop()
	{
		AddCameras();
		Add<GameplayUI>("HUD");
		var unleash = Add<UnleashPhase>("Unleash");
		var lasers = Add<FingerLasers.FXFingerLasers>("FingerLasers");
		lasers.prefab = Add<TrailRenderer>("Laser").gameObject;
		// The centre effects array is empty, so only the finger lasers and their prefab take part.
		lasers.fx_center = new TrailRenderer[0];
		mScene.SetActive(true);
		PlayerLoop.Frame();
		Score score = GameManager.Instance.score;
		// Progress starts full so that the test can measure how much the wiggling turns into
		// points.
		score.progress = 1f;
		unleash.StartPhase();
		Assert.True(InputManager.Instance.trackFingers);

		// Sixty frames of alternating curled and spread fingers take progress from 1 to about 0.9
		// and add about 480 points.
		for (int i = 0; i < 60; ++i) Hold(0.01f, Depth(), Fingers(i % 2));
		Assert.InRange(score.progress, 0.88f, 0.92f);
		Assert.InRange(score.value, 450, 510);

		// fingers held still: activity stops after a few frames
		Hold(0.1f, Depth(), Fingers(0));
		float progress = score.progress;
		Hold(1f, Depth(), Fingers(0));
		Assert.Equal(progress, score.progress);

		// leaving the phase stops finger tracking
		GameManager.Instance.phaseManager = null;
		Hold(0.05f, Depth(), Fingers(1));
		Assert.Null(InputManager.Instance.GetHandAt(0).fingers);
		Assert.Empty(mErrors);
	}
}
