/*
 * Keeps one persistent game controller that starts the atrophy kernel, social services and design
 * data, and tracks the current level, memory, score and checkpoint. It also drives pausing, game
 * over and asynchronous scene changes. Other scripts reach it through Instance once
 * CreateSingletonIfNecessary has added the component; Awake sets up the systems and Start keeps
 * its object alive across scene loads. A scene change goes through StartLoadingScene, which holds
 * activation back; Update invokes the stored callback once the load is nearly done,
 * AllowSceneActivation releases the scene, and OnLevelWasLoaded then ends the screen transition
 * and clears a game over. Pause requests come from escape, gamepad, overlay, focus and sign-out,
 * and a static request table decides whether the mouse cursor is visible.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// This is the main controller script for the game.
// It deals with game state (paused/not), system setup,
//  and scene transitions.

// THIS SCRIPT PERSISTS ACROSS SCENES.
//  SO BE CAREFUL. Don't cache references to objects, etc.

public class GameManager : MonoBehaviour
{
    // we need to keep an instance here so
    //  that the side start functions like DesignData.Load() are only called once
    static GameManager sInstance = null;
    /// <summary>
    /// Returns null before CreateSingletonIfNecessary has run, and again after the registered
    /// instance's OnDestroy.
    /// </summary>
    public static GameManager Instance
    {
        get { return sInstance; }
    }

    /// <summary>
    /// Adds the component only when no instance exists, so repeated calls leave the first one in
    /// place; a copy added some other way throws in Start and in OnDestroy.
    /// </summary>
    public static void CreateSingletonIfNecessary(GameObject go)
    {
        if (sInstance == null)
        {
            sInstance = go.AddComponent<GameManager>();
        }
    }

    PhaseManager _phaseManager;
    public PhaseManager phaseManager
    {
        get
        {
            return _phaseManager;
        }
        set
        {
            // Finger tracking turns on only when the control mode is Camera and the incoming phase
            // is an UnleashPhase; any other phase, or null, turns it off. This runs before the
            // field is stored, so InputManager.Instance must exist whenever a phase is set.
            InputManager.Instance.trackFingers = Game.controlMode == Game.ControlMode.Camera && value is UnleashPhase;
            // Indices are logged one-based, so level 0 memory 2 prints as 1-3, and the debug start
            // value of -1 prints as 0.
            Debug.Log("GameManager: entering " + (value ? value.GetType().Name : "null phase") + ", memory " + (mLevelIndex + 1) + "-" + (mMemoryIndex + 1) + (InputManager.Instance.trackFingers ? "; tracking fingers" : string.Empty));
            _phaseManager = value;
        }
    }
    
    public PlayerLaser activeLaser
    {
        get
        {
            // Only the collect, assembly and charge phases expose a laser; any other phase, or no
            // phase, yields null.
            if (phaseManager is CollectPhase)
                return ((CollectPhase)phaseManager).laser;
            else if (phaseManager is AssemblyPhase)
                return ((AssemblyPhase)phaseManager).laser;
            else if (phaseManager is ChargePhase)
                return ((ChargePhase)phaseManager).laser;
            else
                return null;
        }
    }

    /// <summary>
    /// Set by GameOver and by a lost user, and cleared in OnLevelWasLoaded once the next scene
    /// arrives; while it is set, pausing is refused and GameOver returns early.
    /// </summary>
    bool _gameOver;

    /// <summary>
    /// Zero-based memory within the level; -1 in debug builds until gameplay sets it.
    /// </summary>
    int mMemoryIndex;
    /// <summary>
    /// Zero-based level; OnTransitionDone reads -1 as the front menu.
    /// </summary>
    int mLevelIndex;
    /// <summary>
    /// Scene reloaded after a game over while mHaveCheckpoint is set; RecordCheckpoint writes both
    /// together.
    /// </summary>
    string mCheckpointScene = string.Empty;
    bool mHaveCheckpoint;
    
    public bool paused
    {
        get
        {
            // Pause state lives in TimeManager, so this reads false whenever no TimeManager
            // exists.
            return TimeManager.Instance != null && TimeManager.Instance.isSimulationPaused;
        }
    }

    public bool allowPause
    {
        get
        {
            // Pausing is refused while already paused, with no active phase, during a scene load
            // or game over, while music or effects are still loading, or while the HUD transition
            // is on screen; a missing music, effects or HUD manager does not block it.
            return !paused
                && phaseManager != null
                && !isLoadingScene
                && !_gameOver
                && (MusicManager.Instance == null || !MusicManager.Instance.isLoading)
                && (SFXManager.Instance == null || !SFXManager.Instance.isLoading)
                && (HudManager.Instance == null || !HudManager.Instance.transition.visible);
        }
    }

    /// <summary>
    /// Polled every frame by Update, which pauses when this is true and allowPause permits.
    /// </summary>
    bool wantPause
    {
        get
        {
            // pause while the overlay UI is visible
            if (overlay.visible)
            {
                return true;
            }

            // pause on focus lost, except in the editor or in debug builds
            if (!mHaveFocus && !Application.isEditor && !Debug.isDebugBuild)
            {
                return true;
            }

            // on console, pause if the user is signed out
            //    (unless playing as Xbox Live guest)
            return Game.primaryUser == null && Game.isConsole && !Game.playingAsGuest;
        }
    }

    /// <summary>
    /// Both come from the OverlayUI prefab instantiated in Awake, which is kept across scene loads.
    /// </summary>
    PauseMenu mPauseMenu;
    Overlay mOverlay;
    /// <summary>
    /// Starts true in Awake, is updated by OnApplicationFocus and is read by wantPause.
    /// </summary>
    bool mHaveFocus;

    /// <summary>
    /// Lives as long as this persistent object; RecordCheckpoint and ResetToCheckpoint are called
    /// on it at checkpoints and after a game over that has one.
    /// </summary>
    Score mScore = new Score();

    /// <summary>
    /// Non-null only while a load started by StartLoadingScene waits for activation; isLoadingScene
    /// is derived from it.
    /// </summary>
    AsyncOperation loadingScene;
    public delegate void OnLoadFinished();
    /// <summary>
    /// Invoked at most once by Update when the pending scene is ready, then cleared.
    /// </summary>
    OnLoadFinished loadDoneCallback;

    /// <summary>
    /// Saved by AllowSceneActivation and read by OnLevelWasLoaded, which ends the HUD transition
    /// over mAutoTransitionSec seconds.
    /// </summary>
    bool mAutoTransition;
    float mAutoTransitionSec;

    // ---

    public bool gameOver
    {
        get { return _gameOver; }
    }

    public Score score
    {
        get { return mScore; }
    }

    public int memoryIndex
    {
        get { return mMemoryIndex; }
        set { mMemoryIndex = value; }
    }

    public int levelIndex
    {
        get { return mLevelIndex; }
        set { mLevelIndex = value; }
    }

    public Overlay overlay
    {
        get { return mOverlay; }
    }

    public bool haveFocus
    {
        get { return mHaveFocus; }
    }

    // ---

    void OnDisable()
    {
        Debug.Log(GetType().Name + ".OnDisable");

        // When OnDestroy is called for a singleton, it seems that the script may already be "disabled"
        // stop the cached phase so it doesn't keep updating
        if (phaseManager != null)
        {
            // Stops the current phase so it does not keep updating once this component is
            // disabled; the phase reference itself is kept.
            phaseManager.StopPhase();
        }
    }

    void OnDestroy()
    {
        // Only the registered instance runs teardown; any other copy throws, matching the check in
        // Start.
        if (this == sInstance)
        {
            // Restores the system sleep setting that Awake replaced with NeverSleep.
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            if (AudioBundle.Instance != null)
            {
                AudioBundle.Instance.Unload();
            }

            Debug.Log(GetType().Name + ".OnDestroy");

            sInstance = null;

            // Teardown runs in the reverse of Awake's start-up order: Xbone first, then social
            // services, then the kernel.
            Xbone.End();

            // Detaches each of the eight kernel, gamepad and user handlers that Awake attached,
            // before the services behind them are ended.
            atrophy.Gamepad.OnButtonDown -= OnButtonDown;
            atrophy.Kernel.OnOverlayDidActivate -= OnOverlayDidActivate;
            atrophy.Kernel.OnOverlayDidDeactivate -= OnOverlayDidDeactivate;
            atrophy.Kernel.OnWindowWillLoseFocus -= OnWindowWillLoseFocus;
            atrophy.Kernel.OnWindowDidGainFocus -= OnWindowDidGainFocus;
            atrophy.User.OnUserWillLogOut -= OnUserWillLogOut;
            atrophy.Kernel.OnApplicationWillLoseFocus -= OnAppWillLoseFocus;
            atrophy.Kernel.OnApplicationDidGainFocus -= OnAppDidGainFocus;

            atrophy.Social.End();
            atrophy.Kernel.End();
        }
        else
        {
            throw new UnityException("not singleton");
        }
    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");

        // The extra shutdown runs only on the XBox360 platform and outside the editor.
        if ((Game.platform == Game.Platform.XBox360) && !Application.isEditor)
        {
            if (InputManager.Instance != null)
            {
                InputManager.Instance.FinalizeRealSense();
            }
            atrophy.Kernel.Shutdown();
        }

        // Destroying the object triggers OnDestroy, which ends the kernel and social services.
        Destroy(this.gameObject);
    }

    void Awake()
    {
        Debug.Log("GameManager Awake!");

        loadingScene = null;
        _gameOver = false;

        // in debug mode, start at some arbitrary point before the main menu (this happens on desktop, anyways)
        mHaveCheckpoint = false;
        // In debug builds both indices start at -1, which OnTransitionDone reads as the front
        // menu; release builds start at level 0, memory 0.
        mLevelIndex = (Debug.isDebugBuild) ? -1 : 0;
        mMemoryIndex = (Debug.isDebugBuild) ? -1 : 0;

        // The prefab must carry both PauseMenu and Overlay components; like this object, it is
        // kept across scenes.
        GameObject overlay = Instantiate(Resources.Load("OverlayUI")) as GameObject;
        DontDestroyOnLoad(overlay);

        mPauseMenu = overlay.GetComponent<PauseMenu>();
        mOverlay = overlay.GetComponent<Overlay>();

        mHaveFocus = true;

        // finish loading
        try
        {
            // An exception from kernel, social, Xbone or design-data start-up is logged and shown
            // as a localized boot error; acknowledging it quits the application. Steps after the
            // failing one are skipped, but the rest of Awake still runs.
            atrophy.Kernel.Begin(new atrophy.KernelConfig()
            {
                projectName = "Laserlife",
                saveDir = "NorleTec/Laserlife",
            });

            // kernel events
            atrophy.Kernel.OnOverlayDidActivate += OnOverlayDidActivate;
            atrophy.Kernel.OnOverlayDidDeactivate += OnOverlayDidDeactivate;
            atrophy.Kernel.OnWindowWillLoseFocus += OnWindowWillLoseFocus;
            atrophy.Kernel.OnWindowDidGainFocus += OnWindowDidGainFocus;
            atrophy.Gamepad.OnButtonDown += OnButtonDown;
            atrophy.User.OnUserWillLogOut += OnUserWillLogOut;
            atrophy.Kernel.OnApplicationWillLoseFocus += OnAppWillLoseFocus;
            atrophy.Kernel.OnApplicationDidGainFocus += OnAppDidGainFocus;

            // social setup
            var config = new atrophy.SocialConfig();
            // The achievement and leaderboard keys must be filled in before Social.Begin receives
            // the config.
            InitSocialConfig(config);
            atrophy.Social.Begin(config);

            Xbone.Begin();

            // static design loading
            DesignData.Load();
        }
        catch (System.Exception e)
        {
            Debug.LogError("caught exception loading atrophy: " + e.Message);
            mOverlay.ShowLocalizedMessage("bootError", OnFatalMessageAcknowleged);
        }

        // debug logging
        Debug.Log("system info:");
        Debug.Log("       OS: " + SystemInfo.operatingSystem);
        Debug.Log(" cpu type: " + SystemInfo.processorType);
        Debug.Log("cpu count: " + SystemInfo.processorCount);
        Debug.Log("   memory: " + SystemInfo.systemMemorySize);

        Debug.Log("graphics info:");
        Debug.Log("  vendor: " + SystemInfo.graphicsDeviceVendor + " (" + SystemInfo.graphicsDeviceVendorID + ")");
        Debug.Log("  device: " + SystemInfo.graphicsDeviceName + " (" + SystemInfo.graphicsDeviceID + ")");
        Debug.Log("  memory: " + SystemInfo.graphicsMemorySize);
        Debug.Log("  shader: " + SystemInfo.graphicsShaderLevel);
        Debug.Log("    fill: " + SystemInfo.graphicsPixelFillrate);

        // mono doesn't want to use more than one core right now
        Debug.Log("load thread priority was " + Application.backgroundLoadingPriority);
        // Raises the priority of Unity's background loading thread, which carries the asynchronous
        // scene loads used below.
        Application.backgroundLoadingPriority = ThreadPriority.High;

        // customizable options
        GameOptions.Init();
        // Runs after GameOptions.Init because the language is read from the loaded options.
        InitLocalization();

        // never sleep
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnFatalMessageAcknowleged(bool result)
    {
        Application.Quit();
    }

    void Start()
    {
        // Start also runs on a component added while another one was already registered; only the
        // registered one may continue.
        if (this != sInstance)
        {
            throw new UnityException("not singleton");
        }

        // Together with the static instance, this keeps the manager alive for the whole session.
        DontDestroyOnLoad(transform.gameObject);

        // for debugging convenience, if we are starting the game from the editor
        //  automatically load a default when there is no profile
        //  otherwise, the PW07 will crash (because the save data is all invalid)
        if ((Application.isEditor)
         && (SaveData.Current == null))
        {
            // In the editor, loads the default save, or creates it when none loads, so a current
            // save exists when play starts without a profile.
            string saveName = SaveData.GetDefaultName();

            if (SaveData.LoadAndMakeCurrent(saveName) == null)
                SaveData.CreateAndMakeCurrent(saveName);
        }

        // always run in background when debugging
        if (Debug.isDebugBuild)
            Application.runInBackground = true;
    }

    public void Pause()
    {
        // Returns early when pausing is not allowed or the game is already paused, so several
        // triggers in one frame (escape, gamepad, overlay, focus loss) pause only once.
        if (!allowPause || paused)
            return;

        // The simulation is paused first, so OnPause receivers already see paused as true.
        TimeManager.Instance.PauseSimulation();

        // Each active GameObject is sent OnPause, and BroadcastMessage also walks its children, so
        // a child hears the message once for itself and once for each ancestor; objects without
        // the method are skipped.
        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        for (int i = 0; i < allObjects.Length; ++i)
        {
            allObjects[i].BroadcastMessage("OnPause", SendMessageOptions.DontRequireReceiver);
        }

        // The HUD hides while the pause menu shows; Unpause reverses both.
        HudManager.Instance.Hide();
        mPauseMenu.Show();
        Xbone.SessionPause();
    }

    public void Unpause()
    {
        // Unpause is not gated by allowPause, so it works during a load or game over, which
        // MaybeReturnToFrontMenuBecauseNoUser relies on.
        if (!paused)
            return;

        TimeManager.Instance.UnpauseSimulation();

        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        for (int i = 0; i < allObjects.Length; ++i)
        {
            allObjects[i].BroadcastMessage("OnUnpause", SendMessageOptions.DontRequireReceiver);
        }

        mPauseMenu.Hide();
        HudManager.Instance.Show();
        Xbone.SessionResume();
    }

    void FinishLoading()
    {
        // Used as the load callback from OnTransitionDone, so the new scene activates as soon as
        // it is ready, with the default one-second fade-in.
        AllowSceneActivation(true);
    }

    void OnTransitionDone()
    {
        // Handler added by GameOver; it unsubscribes itself first, so a later transition does not
        // call it again.
        HudManager.Instance.transition.OnDone -= OnTransitionDone;

        string sceneName;

        // Scene choice: a recorded checkpoint wins, then a level index, then the front menu. For
        // example, levelIndex 1 with no checkpoint loads mainTrack_02 and cues main-track music 2.
        if (mHaveCheckpoint)
        {
            // Music indices are one-based, so levelIndex 0 and memoryIndex 3 cue 1 and 4.
            MusicManager.Instance.CueMemoryMusic(levelIndex + 1, memoryIndex + 1);
            mScore.ResetToCheckpoint();
            sceneName = mCheckpointScene;
        }
        else if (levelIndex != -1) // main menu?
        {
            MusicManager.Instance.CueMainTrackMusic(levelIndex + 1);
            sceneName = "mainTrack_0" + (levelIndex + 1).ToString();
        }
        else
        {
            sceneName = "frontMenu";
        }

        if (sceneName != "frontMenu")
        {
            StartLoadingScene(sceneName, FinishLoading);
        }
        else
        {
            // The front menu has its own loader, which is handed the same FinishLoading callback.
            FrontMenu.StartLoading(FrontMenu.Source.GameOver, FinishLoading);
        }
    }

    public void GameOver()
    {
        // if we are debugging, ignore game over
        if (_gameOver || GameOptions.debugDisableGameOver)
            return;

        if (this.isLoadingScene) // this should never happen, right?
        {
            // A game over during a scene load is logged and refused, leaving _gameOver false.
            Debug.LogError("can't fire game over while scene is loading!");
            return;
        }

        Debug.Log("Game over!");

        MusicManager.Instance.KillMusic();
        // The simulation stays paused until OnLevelWasLoaded resumes it in the next scene.
        TimeManager.Instance.PauseSimulation();
        _gameOver = true;

        // after transitioning out, load next scene
        HudManager.Instance.transition.OnDone += OnTransitionDone;
        // Fades to black over half a second; OnTransitionDone then picks the next scene and loads
        // it.
        HudManager.Instance.StartSceneTransition(0.5f, Color.black);

        Xbone.SectionEnd(Xbone.ExitStatus.Failure);
    }

    public void ClearCheckpoint()
    {
        mHaveCheckpoint = false;
    }

    public void RecordCheckpoint(string sceneName)
    {
        // Pass the scene to restart; every later GameOver reloads it instead of the main track
        // until ClearCheckpoint is called.
        mScore.RecordCheckpoint();
        mCheckpointScene = sceneName;
        mHaveCheckpoint = true;
    }

    // ---

    // loading scene

    public bool isLoadingScene
    {
        get { return (loadingScene != null); }
    }

    public bool isSceneLoaded
    {
        // Unity stops an asynchronous load's progress at 0.9 while activation is held back, so
        // passing 0.89 means all loading is done except activation; the music and effects managers
        // must also have finished loading, or be absent.
        get { return loadingScene != null && loadingScene.progress > 0.89f && (MusicManager.Instance == null || !MusicManager.Instance.isLoading) && (SFXManager.Instance == null || !SFXManager.Instance.isLoading); }
    }

    public void StartLoadingScene(string name, OnLoadFinished callback = null)
    {
        // One load at a time: only AllowSceneActivation clears loadingScene, so the previous scene
        // must be released before another load starts.
        if (loadingScene != null)
            throw new UnityException("Can't load a level while one is already loading");

        Debug.Log("starting to load scene " + name + " with callback " + callback);
        loadDoneCallback = callback;

        // The timer measures only the LoadLevelAsync call, not the background load that follows.
        SystemTimer timer = new SystemTimer();
        timer.Start();

        loadingScene = Application.LoadLevelAsync(name);

        if (loadingScene != null)
        {
            // Holding activation back keeps the current scene running until AllowSceneActivation;
            // isSceneLoaded reports when the wait is over.
            loadingScene.allowSceneActivation = false;
        }
        else
        {
            //should never happen, because we generate the list of available scenes at boot
            throw new UnityException("Failed to find level!");
        }

        float elapsed = timer.elapsedTime;
        Debug.Log("Application.LoadLevelAsync took " + elapsed + " sec");
    }

    public void AllowSceneActivation(bool autoTransition, float transitionSec = 1.0f)
    {
        // With nothing pending this does nothing, and the stored transition settings stay as they
        // were.
        if (loadingScene != null)
        {
            Debug.Log("allowing scene activation, auto transition? " + autoTransition);
            loadingScene.allowSceneActivation = true;
            // The pending state is cleared right after activation is released, so isLoadingScene
            // turns false before the new scene arrives.
            loadingScene = null;
            loadDoneCallback = null;

            mAutoTransition = autoTransition;
            mAutoTransitionSec = transitionSec;
        }
    }

    void OnLevelWasLoaded(int level)
    {
        Debug.Log("level @" + level + " loaded; gameplay @ " + this.levelIndex + "-" + this.memoryIndex);
        if (mAutoTransition)
        {
            // Ends the screen transition only if the call that released the scene asked for it,
            // using the time that call passed.
            HudManager.Instance.EndSceneTransition(mAutoTransitionSec);
        }

        // if a game over happened, rest simulation
        if (_gameOver)
        {
            // Resumes the simulation paused by GameOver or by a lost user, and clears the flag so
            // pausing and GameOver work again.
            TimeManager.Instance.UnpauseSimulation();
            _gameOver = false;
        }
    }

    // ---

    void Update()
    {
        // Runs first on every frame, whatever the pause or game-over state.
        MenuTester.Update(); // always update this, even during game over

        // pause on escape
        if (Input.GetKeyDown(KeyCode.Escape) && !paused && InputManager.CanReceiveInput(this))
        {
            Pause();
        }

        // janky, but we need to give the game manager a chance to catch the game losing focus
        // (it doesn't seem to happen 100% of the time)

        // if we want to pause and the game is not paused
        if (wantPause && !paused && allowPause)
        {
            Pause();
        }

        // scene loaded?
        if (loadingScene != null && isSceneLoaded)
        {
            // The callback runs once per load, on the first frame isSceneLoaded is true; without a
            // callback, the scene stays held until someone calls AllowSceneActivation.
            if (loadDoneCallback != null)
            {
                Debug.Log("load done; invoking callback");

                // we can trigger the scene load if we want to
                loadDoneCallback.Invoke();
                loadDoneCallback = null;
            }
        }
        
        // did the user sign out while we were not in the menu?
        if (Game.primaryUser == null && !Game.playingAsGuest)
        {
            // Checked every frame; the called method returns early during a load, on scene 0, off
            // console, before the front menu's start screen, and during the intro cutscene.
            MaybeReturnToFrontMenuBecauseNoUser();
        }

        // testing overlay popups
        if (GameOptions.debugTestRandomOverlays && !overlay.visible)
        {
            // With 10000 possible rolls, each of the two chosen values comes up about once per
            // 10000 frames, roughly every three minutes at 60 frames per second.
            int roll = UnityEngine.Random.Range(0, 10000);
            if (roll == 0)
            {
                overlay.ShowMessage("random test", null);
            }
            else if (roll == 31)
            {
                overlay.ShowConfirmation("random confirmation?", null);
            }
        }
    }

    //--------
    //event listeners from the kernel

    void OnOverlayDidActivate()
    {
        // Cursor requests are keyed by source, so OnOverlayDidDeactivate can release the system
        // overlay's request without touching any other.
        ShowMouseCursor("systemOverlay", true);

        // force the game to pause
        Pause();
    }

    void OnOverlayDidDeactivate()
    {
        ShowMouseCursor("systemOverlay", false);
    }

    void OnApplicationFocus(bool focus)
    {
        Debug.Log("OnApplicationFocus " + focus);

        // for testing in editor; doesn't work on PW07
        if (!Application.isEditor)
        {
            // Outside the editor, losing focus pauses (when allowPause permits) and mutes the
            // master volume; regaining focus only unmutes, leaving the game paused for the player
            // to resume.
            if (!focus)
            {
                Pause();
                MasterVolume.Instance.mute = true;
            }
            else
            {
                MasterVolume.Instance.mute = false;
            }
        }

        // the front menu has a special handler
        if (Application.loadedLevelName == "frontMenu")
        {
            FrontMenu frontMenu = GameObject.FindObjectOfType<FrontMenu>();
            if(frontMenu)
            {
                frontMenu.OnApplicationFocus(focus);
            }
        }

        // HOWEVER, we will still respond to focus, regardless of UI (mouse visibility, etc.)
        mHaveFocus = focus;
    }

    void OnButtonDown(atrophy.Gamepad gamepad, int buttonIndex, uint alias)
    {
        // Both this manager and the gamepad that was pressed must be allowed input, and only a
        // button whose alias maps to pause does anything.
        if (!InputManager.CanReceiveInput(this) || !InputManager.CanReceiveInput(gamepad))
            return;

        if (GameInput.IsPause(alias))
            Pause();
    }

    void OnUserWillLogOut(atrophy.User user)
    {
        // Sign-outs of any user other than the primary one are ignored.
        if (user != Game.primaryUser)
            return;
        
        Debug.Log("primary user has logged out!");
        Game.primaryUser = null;

        // must clear this before transitioning to main menu
        SaveData.InvalidateCurrentSave();
        MaybeReturnToFrontMenuBecauseNoUser();
    }

    void FinishedLoadingAfterLostUser()
    {
        AllowSceneActivation(true);
    }

    void MaybeReturnToFrontMenuBecauseNoUser()
    {
        // can happen on bootup
        // can also happen when backing out of game over menu (go back to main menu)
        //    loadedLevel = 0 when loading, but loadedLevelName = "frontMenu"
        if (Application.isLoadingLevel ||
            Application.loadedLevel == 0 ||
            !Game.isConsole)
        {
            return;
        }

        if (Application.loadedLevelName == "frontMenu")
        {
            FrontMenu frontMenu = GameObject.FindObjectOfType<FrontMenu>();
            if(frontMenu && !frontMenu.hasPassedStartSreen)
                return;

            // don't handle this on the intro cutscene either, 
            // you just get a brief flash of the main menu otherwise
            FrontMenuStateController stateController = GameObject.FindObjectOfType<FrontMenuStateController>();
            if(stateController && stateController.watchingIntroCutscene)
                return;
        }

        // Unpause first hides the pause menu and sends OnUnpause, then the simulation is paused
        // again; _gameOver blocks further pausing until OnLevelWasLoaded clears it in the front
        // menu.
        Unpause();
        TimeManager.Instance.PauseSimulation();
        MusicManager.Instance.KillMusic();
        _gameOver = true;

        overlay.ShowLocalizedMessage("userLost", null);
        // The front menu load releases itself through FinishedLoadingAfterLostUser as soon as it
        // is ready, while the HUD fades to black over half a second.
        FrontMenu.StartLoading(FrontMenu.Source.UserSignedOut, FinishedLoadingAfterLostUser);
        HudManager.Instance.StartSceneTransition(0.5f, Color.black);
    }

    void OnWindowWillLoseFocus()
    {
    }

    void OnWindowDidGainFocus()
    {
    }

    void OnAppWillLoseFocus()
    {
    }

    void OnAppDidGainFocus()
    {
    }

    void OnXboneSuspend()
    {
    }

    void OnXboneResume(double suspendSec)
    {
        Debug.Log("XBONE RESUME, user: " + (Game.primaryUser != null ? Game.primaryUser.name : "none"));
    }

    // ---

    private void InitSocialConfig(atrophy.SocialConfig config)
    {
        // Twelve achievement keys are registered, in this order, from plain strings cast to
        // atrophy.AchievementKey.
        config.achievements = new atrophy.AchievementKey[] {
            (atrophy.AchievementKey)"uncover1Memory",
            (atrophy.AchievementKey)"uncover4Memories",
            (atrophy.AchievementKey)"uncover8Memories",
            (atrophy.AchievementKey)"uncover12Memories",
            (atrophy.AchievementKey)"perfectGrabMolecule",
            (atrophy.AchievementKey)"3chain",
            (atrophy.AchievementKey)"25chain",
            (atrophy.AchievementKey)"allGates",
            (atrophy.AchievementKey)"phase4_100k",
            (atrophy.AchievementKey)"perfectPhase3",
            (atrophy.AchievementKey)"allTrackMolecules",
            (atrophy.AchievementKey)"allMolecules",
        };

        // build out all leaderboards
        config.leaderboards = new atrophy.LeaderboardKey[36];
        // Three difficulties times three levels times four memories fills all 36 slots. Names are
        // level-memory-difficulty, one-based and lower case, so the first is 1-1-easy and the last
        // is 3-4-hard.
        int index = 0;
        Game.Difficulty[] difficulties = new Game.Difficulty[] {
            Game.Difficulty.Easy,
            Game.Difficulty.Normal,
            Game.Difficulty.Hard,
        };
        foreach (Game.Difficulty d in difficulties)
        {
            for (int i = 0; i < 3; ++i)
                for (int j = 0; j < 4; ++j)
                {
                    string leaderboardName = (i + 1).ToString() + "-" + (j + 1).ToString() + "-" + d.ToString().ToLower();
                    config.leaderboards[index++] = (atrophy.LeaderboardKey)leaderboardName;
                }
        }
    }

    private void InitLocalization()
    {
        Localization.language = GameOptions.language;
        Debug.Log("set language to " + Localization.language);
    }

    /// <summary>
    /// Each source id maps to 1 when it wants the cursor and 0 when it does not; the cursor shows
    /// if any source wants it or the default flag is set.
    /// </summary>
    static Dictionary<string, int> sCursorRequests = new Dictionary<string, int>();
    static bool sDefaultCursor = false;

    static void UpdateCursorVisibility()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("mouse cursor: default " + sDefaultCursor);
            foreach (KeyValuePair<string, int> pair in sCursorRequests)
            {
                Debug.Log("  " + pair.Key + ": " + pair.Value);
            }
        }

        // For example, systemOverlay at 1 and another id at 0 sum to 1, so the cursor shows even
        // with the default off.
        int sum = sCursorRequests.Sum(pair => pair.Value);
        Cursor.visible = sDefaultCursor || sum > 0;
    }

    public static void ShowMouseCursor(string id, bool show)
    {
        // A null, empty or "default" id sets the default flag instead of a table entry; because
        // each id stores only 0 or 1, repeated requests from one id overwrite each other rather
        // than stack.
        if (!string.IsNullOrEmpty(id) && !id.Equals("default"))
        {
            int val = show ? 1 : 0;
            if (sCursorRequests.ContainsKey(id))
            {
                sCursorRequests[id] = val;
            }
            else
            {
                sCursorRequests.Add(id, val);
            }
        }
        else
        {
            sDefaultCursor = show;
        }

        UpdateCursorVisibility();
    }
}
