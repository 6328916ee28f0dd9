/*
 * Holds the player's settings as static properties. Each getter reads through a per-type in-memory
 * cache that is backed by PlayerPrefs off console, and falls back to a default when nothing is
 * stored. Setters write both the cache and PlayerPrefs, and most also apply the value at once to
 * the engine, audio or screen. Init assigns each option its current value so stored settings take
 * effect at startup, ResetToDefaultValues assigns the defaults, and Save flushes to PlayerPrefs or
 * to console save data. Debug flags report true only in debug builds.
 */
using UnityEngine;
using System.Collections.Generic;

public static class GameOptions
{
	public const float kDefaultMasterVolume = 1f;
	public const float kDefaultMusicVolume = 1f;
	public const float kDefaultSfxVolume = 1f;
	private const string kMasterVolumeKey = "MasterVolume";
	private const string kMusicVolumeKey = "MusicVolume";
	private const string kSfxVolumeKey = "SfxVolume";

	public const Game.Difficulty kDefaultDifficulty = Game.Difficulty.Normal;
	public const ushort kDefaultDepthThresholdMM = 500;
	public const bool kDefaultVibration = true;
	private const string kDifficultyKey = "Difficulty";
	private const string kDepthButtonThresholdKey = "DepthButtonThresholdMM";
	private const string kVibrationKey = "Vibration";
	private const string kControlModeKey = "ControlMode";

	public const bool kDefaultFullscreen = true;
	private const string kFullscreenKey = "Fullscreen";
	private const string kFullscreenWidthKey = "FullscreenWidth";
	private const string kFullscreenHeightKey = "FullscreenHeight";

	public const int kDefaultWindowWidth = 1280;
	public const int kDefaultWindowHeight = 720;
	private const string kWindowWidthKey = "WindowWidth";
	private const string kWindowHeightKey = "WindowHeight";

	private const string kTextureQualityKey = "TextureQuality";
	private const string kModelQualityKey = "ModelQuality";
	private const string kLightingQualityKey = "LightingQuality";
	private const string kShadowQualityKey = "ShadowQuality";
	private const string kParticleQualityKey = "ParticleQuality";
	private const string kFsfxQualityKey = "FsfxQuality";
	private const string kAntiAliasLevelKey = "AntialiasLevel";

	public const bool kDefaultVsync = true;
	private const string kVsyncKey = "Vsync";

	private const string kIntroMovieKey = "IntroMovie";
	private const string kSkipTutorialKey = "SkipTutorial";
	private const string kLanguageKey = "Language";

	/// <summary>
	/// Checks the cache first; on a miss it loads from PlayerPrefs and caches the result. On
	/// console, PlayerPrefs is never consulted, so only values set during this session are found. A
	/// miss returns false with 0.
	/// </summary>
	private static bool TryGetIntValue(string key , out int value)
	{
		if (sIntCache.TryGetValue(key , out value))
			return true;
		if (usePlayerPrefs && PlayerPrefs.HasKey(key)) {
			value = PlayerPrefs.GetInt(key);
			// Add cannot collide here, because TryGetValue has just missed this key.
			sIntCache.Add(key , value);
			return true;
		} else {
			value = 0;
			return false;
		}
	}

	private static bool TryGetStringValue(string key , out string value)
	{
		if (sStringCache.TryGetValue(key , out value))
			return true;
		if (usePlayerPrefs && PlayerPrefs.HasKey(key)) {
			value = PlayerPrefs.GetString(key);
			sStringCache.Add(key , value);
			return true;
		} else {
			value = string.Empty;
			return false;
		}
	}

	private static bool TryGetFloatValue(string key , out float value)
	{
		if (sFloatCache.TryGetValue(key , out value))
			return true;
		if (usePlayerPrefs && PlayerPrefs.HasKey(key)) {
			value = PlayerPrefs.GetFloat(key);
			sFloatCache.Add(key , value);
			return true;
		} else {
			value = 0f;
			return false;
		}
	}

	/// <summary>
	/// Bools are stored as ints, where any nonzero value is true, and they share the int cache and
	/// PlayerPrefs int slots.
	/// </summary>
	private static bool TryGetBoolValue(string key , out bool value)
	{
		int i;
		if (TryGetIntValue(key , out i)) {
			value = (i != 0);
			return true;
		} else {
			value = false;
			return false;
		}
	}

	private static void SetIntValue(string key , int value)
	{
		if (usePlayerPrefs)
			PlayerPrefs.SetInt(key , value);
		// The indexer inserts or overwrites, so repeated sets of the same key are fine.
		sIntCache[key] = value;
	}
	private static void SetStringValue(string key , string value)
	{
		if (usePlayerPrefs)
			PlayerPrefs.SetString(key , value);
		sStringCache[key] = value;
	}
	private static void SetFloatValue(string key , float value)
	{
		if (usePlayerPrefs)
			PlayerPrefs.SetFloat(key , value);
		sFloatCache[key] = value;
	}
	private static void SetBoolValue(string key , bool value) {
		int i = value ? 1 : 0;
		if (usePlayerPrefs)
			PlayerPrefs.SetInt(key , i);
		sIntCache[key] = i;
	}

	public static float masterVolume {
		get {
			float volume;
			return TryGetFloatValue(kMasterVolumeKey , out volume) ? volume : kDefaultMasterVolume;
		}
		set {
			Debug.Log("options: set master volume to " + value);
			SetFloatValue(kMasterVolumeKey , value);
			MasterVolume.Instance.volume = value;
		}
	}

	public static float musicVolume {
		get {
			float volume;
			return TryGetFloatValue(kMusicVolumeKey , out volume) ? volume : kDefaultMusicVolume;
		}
		set {
			Debug.Log("options: set music volume to " + value);
			SetFloatValue(kMusicVolumeKey , value);
			if (MusicManager.Instance != null) {
				MusicManager.Instance.musicVolume = value;
			}
		}
	}

	public static float sfxVolume {
		get {
			float volume;
			return TryGetFloatValue(kSfxVolumeKey , out volume) ? volume : kDefaultSfxVolume;
		}
		set {
			Debug.Log("options: set sfx volume to " + value);
			SetFloatValue(kSfxVolumeKey , value);
			if (SFXManager.Instance != null) {
				SFXManager.Instance.sfxVolume = value;
			}
		}
	}

	/// <summary>
	/// Difficulty lives in this field rather than the caches; the stored string is read back only
	/// by Init.
	/// </summary>
	private static Game.Difficulty sDifficulty = kDefaultDifficulty;
	public static Game.Difficulty difficulty {
		get {
			return sDifficulty;
		}
		set {
			// Stored as the enum name so that Init can parse it back with Enum.Parse.
			if (usePlayerPrefs)
				PlayerPrefs.SetString(kDifficultyKey , value.ToString());
			sDifficulty = value;
			Debug.Log("options: set difficulty to " + value);
		}
	}
	public static ushort depthButtonThresholdMM {
		get {
			int value;
			// A missing key yields 500, which is then cast to ushort.
			return (ushort)(TryGetIntValue(kDepthButtonThresholdKey , out value) ? value : kDefaultDepthThresholdMM);
		}
		set {
			// Stored values are floored at 250; for example, setting 100 stores 250.
			SetIntValue(kDepthButtonThresholdKey , Mathf.Max(250 , (int)value));
		}
	}

	public static bool haveConfiguredDepthThreshold {
		get {
			return PlayerPrefs.HasKey(kDepthButtonThresholdKey);
		}
	}

	public static bool vibration {
		get {
			bool use_vibration = false;
			// In debug builds, debugDisableVibration forces this to false whatever is stored.
			return (TryGetBoolValue(kVibrationKey , out use_vibration) ? use_vibration : kDefaultVibration) && !debugDisableVibration;
		}
		set {
			SetBoolValue(kVibrationKey , value);
		}
	}
	public static Game.ControlMode preferredControlMode {
		get {
			string mode;
			if (TryGetStringValue(kControlModeKey , out mode)) {
				// Parses the stored enum name; when nothing is stored, Game.ControlMode.MAX is
				// returned.
				return (Game.ControlMode)System.Enum.Parse(typeof(Game.ControlMode) , mode);
			} else {
				return Game.ControlMode.MAX;
			}
		}
		set {
			SetStringValue(kControlModeKey , value.ToString());
		}
	}

	public static bool fullscreen {
		get {
			bool value;
			return TryGetBoolValue(kFullscreenKey , out value) ? value : kDefaultFullscreen;
		} 
		// The setter is private, so fullscreen changes only through fullscreenResolution,
		// windowSize or ResetToDefaultValues.
		private set {
			SetBoolValue(kFullscreenKey , value);
			Debug.Log("options: set fullscreen to " + value);
		}
	}
	public static Resolution fullscreenResolution {
		get {
			int width , height;
			return new Resolution() {
				width = TryGetIntValue(kFullscreenWidthKey , out width) ? width : GetDefaultFullscreenWidth() ,
				height = TryGetIntValue(kFullscreenHeightKey , out height) ? height : GetDefaultFullscreenHeight()
			};
		}
		set {
			SetIntValue(kFullscreenWidthKey , value.width);
			SetIntValue(kFullscreenHeightKey , value.height);
			Debug.Log("options: set fullscreen res to " + value.width + "x" + value.height);
			// The flag is updated before ShowMouseCursor reads it, so the cursor call receives
			// false here and true in windowSize.
			fullscreen = true;
			Screen.SetResolution(value.width , value.height , true);
			GameManager.ShowMouseCursor(null , !fullscreen);
		}
	}

	public static Resolution windowSize {
		get {
			int width,height;
			return new Resolution() {
				width = TryGetIntValue(kWindowWidthKey , out width) ? width : kDefaultWindowWidth ,
				height = TryGetIntValue(kWindowHeightKey , out height) ? height : kDefaultWindowHeight
			};
		}
		set {
			SetIntValue(kWindowWidthKey , value.width);
			SetIntValue(kWindowHeightKey , value.height);
			Debug.Log("options: set window size to " + value.width + "x" + value.height);
			fullscreen = false;
			Screen.SetResolution(value.width , value.height , false);
			GameManager.ShowMouseCursor(null , !fullscreen);
		}
	}

	public static bool debugOverrideQuality {
		get {
			return Debug.isDebugBuild && _debugOverrideQuality;
		}
		set {
			_debugOverrideQuality = value;
		}
	}
	public static int textureQualityLevel {
		get {
			if (debugOverrideQuality) return debugForcedQuality;
			// In the editor the getter reports level 3 whatever is stored, unless the debug
			// override is active.
			if (Application.isEditor) return 3;
			int level;
			return TryGetIntValue(kTextureQualityKey , out level) ? level : GetDefaultTextureQualityLevel();
		}
		set {
			int n_value = Mathf.Max(0 , value);
			// While the debug override is active, the setter applies the level without persisting
			// it, so forced levels do not replace the saved choice.
			if (!debugOverrideQuality)
				SetIntValue(kTextureQualityKey , n_value);
			// Outside the editor, or under the debug override, the level is pushed to
			// QualitySettings; otherwise it is only stored.
			if (!Application.isEditor || debugOverrideQuality) {
				// Level 0 gives a limit of 2, level 1 gives 1, and level 2 or above gives 0, which
				// is full-size textures.
				QualitySettings.masterTextureLimit = Mathf.Max(0 , 2 - n_value);
				if (n_value < 2) {
					QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
				} else {
					QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
				}
				if (InputManager.Instance != null)
					InputManager.Instance.RefreshTexturePtrs();
			}
			Debug.Log("set texture quality to " + n_value + "; reduce " + QualitySettings.masterTextureLimit + "; aniso " + QualitySettings.anisotropicFiltering);
		}
	}
	public static int modelQualityLevel {
		get {
			if (debugOverrideQuality) return debugForcedQuality;
			if (Application.isEditor) return 3;
			int level;
			return TryGetIntValue(kModelQualityKey , out level) ? level : GetDefaultModelQualityLevel();
		}
		set {
			int n_value = Mathf.Max(0 , value);
			if (!debugOverrideQuality)
				SetIntValue(kModelQualityKey , n_value);
			if (!Application.isEditor || debugOverrideQuality) {
				// LOD bias is 2^(2 - level): level 0 gives 4, level 1 gives 2, level 2 gives 1,
				// and level 3 gives 0.5.
				QualitySettings.lodBias = Mathf.Pow(2f , 2 - n_value);
				if (n_value >= 3) {
					QualitySettings.blendWeights = BlendWeights.FourBones;
				} else if (n_value == 2) {
					QualitySettings.blendWeights = BlendWeights.TwoBones;
				} else {
					QualitySettings.blendWeights = BlendWeights.OneBone;
				}
				QualitySettings.softVegetation = n_value >= 2;
			}
			Debug.Log("set model quality to " + n_value + "; LOD bias " + QualitySettings.lodBias + "; blending " + QualitySettings.blendWeights);
		}
	}
	public static int lightingQualityLevel {
		get {
			if (debugOverrideQuality) return debugForcedQuality;
			if (Application.isEditor) return 3;
			int level;
			return TryGetIntValue(kLightingQualityKey , out level) ? level : GetDefaultLightingQualityLevel();
		}
		set {
			int n_value = Mathf.Max(0 , value);
			if (!debugOverrideQuality)
				SetIntValue(kLightingQualityKey , n_value);
			if (!Application.isEditor || debugOverrideQuality) {
				// Two pixel lights per level, so the default level 1 allows 2; reflection probes
				// are enabled from level 2.
				QualitySettings.pixelLightCount = 2 * n_value;
				QualitySettings.realtimeReflectionProbes = n_value >= 2;
			}
			Debug.Log("set lighting quality to " + n_value + "; max pixel lights " + QualitySettings.pixelLightCount);
		}
	}
	public static int shadowQualityLevel {
		get {
			if (debugOverrideQuality) return debugForcedQuality;
			if (Application.isEditor) return 3;
			int level;
			return TryGetIntValue(kShadowQualityKey , out level) ? level : GetDefaultShadowQualityLevel();
		}
		set {
			int n_value = Mathf.Max(0 , value);
			if (!debugOverrideQuality)
				SetIntValue(kShadowQualityKey , n_value);
			if (!Application.isEditor || debugOverrideQuality) {
				QualitySettings.shadowCascades = 2 * n_value;
				// Cascades are 2 per level and distance is 20 + 30 per level: level 1 gives 2
				// cascades at distance 50.
				QualitySettings.shadowDistance = 20 + 30 * n_value;
				QualitySettings.shadowProjection = ShadowProjection.StableFit;
			}
			Debug.Log("set shadow quality to " + n_value + "; " + QualitySettings.shadowCascades + " cascades; distance " + QualitySettings.shadowDistance);
		}
	}
	public static int particleQualityLevel {
		get {
			if (debugOverrideQuality) return debugForcedQuality;
			if (Application.isEditor) return 3;
			int level;
			return TryGetIntValue(kParticleQualityKey , out level) ? level : GetDefaultParticleQualityLevel();
		}
		set {
			int n_value = Mathf.Max(0 , value);
			if (!debugOverrideQuality)
				SetIntValue(kParticleQualityKey , n_value);
			if (!Application.isEditor || debugOverrideQuality) {
				// The budget is 4 × 4^level: level 0 gives 4, level 1 gives 16, level 2 gives 64,
				// and level 3 gives 256.
				QualitySettings.particleRaycastBudget = 4 << (2 * n_value);
			}
			Debug.Log("set particle quality to " + n_value + "; max raycasts " + QualitySettings.particleRaycastBudget);
		}
	}
	public static int fsfxQualityLevel {
		get {
			if (debugOverrideQuality) return debugForcedQuality;
			if (Application.isEditor) return 3;
			int level;
			return TryGetIntValue(kFsfxQualityKey , out level) ? level : GetDefaultFsfxQualityLevel();
		}
		set {
			int n_value = Mathf.Max(0 , value);
			if (!debugOverrideQuality)
				SetIntValue(kFsfxQualityKey , n_value);
			Debug.Log("set fsfx quality to " + n_value);
		}
	}
	public static int antiAliasLevel {
		get {
			int level;
			return TryGetIntValue(kAntiAliasLevelKey , out level) ? level : GetDefaultAntiAliasLevel();
		}
		set {
			QualitySettings.antiAliasing = 0;
		}
	}
	public static bool vsync {
		get {
			bool value;
			return TryGetBoolValue(kVsyncKey , out value) ? value : kDefaultVsync;
		}
		set {
			SetBoolValue(kVsyncKey , value);
			// The vsync choice is stored in all cases but applied to QualitySettings only outside
			// the editor.
			if (!Application.isEditor)
				QualitySettings.vSyncCount = value ? 1 : 0;
			Debug.Log("set vsync to " + value);
		}
	}

	public static int GetDefaultTextureQualityLevel() {
		return 1;
	}
	public static int GetDefaultModelQualityLevel() {
		return 1;
	}
	public static int GetDefaultLightingQualityLevel() {
		return 1;
	}
	public static int GetDefaultShadowQualityLevel() {
		return 1;
	}
	public static int GetDefaultParticleQualityLevel() {
		return 1;
	}
	public static int GetDefaultFsfxQualityLevel() {
		return 1;
	}
	public static int GetDefaultAntiAliasLevel() {
		return 0;
	}
	public static int GetDefaultFullscreenWidth() {
		return 1366;
	}
	public static int GetDefaultFullscreenHeight() {
		return 768;
	}

	public static bool introMovie {
		get {
			bool value;
			return TryGetBoolValue(kIntroMovieKey , out value) ? value : true;
		}
		set {
			// The value is written and saved only when it differs from the current one; with
			// PlayerPrefs it is flushed to disk at once.
			if (value != introMovie) {
				SetBoolValue(kIntroMovieKey , value);
				if (usePlayerPrefs)
					Save();
			}
		}
	}
	public static bool skipTutorial {
		get {
			bool value;
			return TryGetBoolValue(kSkipTutorialKey , out value) ? value : false;
		}
		set {
			SetBoolValue(kSkipTutorialKey , value);
		}
	}
	public static string language {
		get {
			string value;
			return TryGetStringValue(kLanguageKey , out value) ? value : GetDefaultLanguage();
		}
		set {
			SetStringValue(kLanguageKey , value);
			Debug.Log("set language to " + value);
		}
	}

	public static bool usePlayerPrefs {
		get {
			return !Game.isConsole;
		}
	}

	private static string GetDefaultLanguage()
	{
		SystemLanguage sl = Application.systemLanguage;
		Debug.Log("system language: " + sl);
		// Each listed language returns its own enum name. Plain Chinese maps to ChineseSimplified,
		// and every other system language falls back to English.
		switch (sl) {
		case SystemLanguage.Italian:
		case SystemLanguage.Japanese:
		case SystemLanguage.Korean:
		case SystemLanguage.Portuguese:
		case SystemLanguage.Russian:
		case SystemLanguage.English:
		case SystemLanguage.French:
		case SystemLanguage.German:
		case SystemLanguage.ChineseSimplified:
		case SystemLanguage.ChineseTraditional:
		case SystemLanguage.Spanish:
			return Application.systemLanguage.ToString();
		case SystemLanguage.Chinese:
			return "ChineseSimplified";
		default:
			return "English";
		}
	}

	public static void Init() {
		string difficulty;
		if (TryGetStringValue(kDifficultyKey , out difficulty)) {
			// A stored name that does not match a Game.Difficulty member makes Enum.Parse throw
			// here.
			GameOptions.difficulty = (Game.Difficulty)System.Enum.Parse(typeof(Game.Difficulty) , difficulty);
		} else {
			// Assigning the property to itself runs its setter, which writes the default
			// difficulty to PlayerPrefs and logs it.
			GameOptions.difficulty = GameOptions.difficulty;
		}
		// Each self-assignment reads the stored or default value and runs the setter, which
		// applies it to the engine, audio or screen.
		GameOptions.vibration = vibration;
		GameOptions.masterVolume = masterVolume;
		GameOptions.sfxVolume = sfxVolume;
		GameOptions.musicVolume = musicVolume;
		GameOptions.textureQualityLevel = textureQualityLevel;
		GameOptions.modelQualityLevel = modelQualityLevel;
		GameOptions.lightingQualityLevel = lightingQualityLevel;
		GameOptions.shadowQualityLevel = shadowQualityLevel;
		GameOptions.particleQualityLevel = particleQualityLevel;
		GameOptions.antiAliasLevel = antiAliasLevel;
		GameOptions.vsync = vsync;
		GameOptions.language = language;
	}

	public static void Save() {
		if (usePlayerPrefs) {
			PlayerPrefs.Save();
		} else if (SaveData.Current != null) {
			SaveData.Current.Save();
		} else {
			Debug.LogError("no save data -- can't save options!");
		}
	}

	public static void ResetToDefaultValues() {
		GameOptions.textureQualityLevel = GetDefaultTextureQualityLevel();
		GameOptions.modelQualityLevel = GetDefaultModelQualityLevel();
		GameOptions.lightingQualityLevel = GetDefaultLightingQualityLevel();
		GameOptions.shadowQualityLevel = GetDefaultShadowQualityLevel();
		GameOptions.particleQualityLevel = GetDefaultParticleQualityLevel();
		// Resolution keys are written directly rather than through the properties, so no
		// Screen.SetResolution call is made here.
		SetIntValue(kFullscreenWidthKey , GetDefaultFullscreenWidth());
		SetIntValue(kFullscreenHeightKey , GetDefaultFullscreenHeight());
		SetIntValue(kWindowWidthKey , kDefaultWindowWidth);
		SetIntValue(kWindowHeightKey , kDefaultWindowHeight);
		vsync = kDefaultVsync;
		fullscreen = kDefaultFullscreen;
		masterVolume = kDefaultMasterVolume;
		musicVolume = kDefaultMusicVolume;
		sfxVolume = kDefaultSfxVolume;
		GameOptions.difficulty = kDefaultDifficulty;
		// The default of 500 already passes the setter's floor of 250.
		depthButtonThresholdMM = kDefaultDepthThresholdMM;
		vibration = kDefaultVibration;
	}

	private static bool _debugOverrideControlMode = false;
	public static Game.ControlMode debugForcedControlMode;
	/// <summary>
	/// Defaults to true but is reported only in debug builds.
	/// </summary>
	private static bool _debugDisableGameOver = true;
	private static bool _debugPerfectMode = false;
	private static bool _debugDrawEnabled = true;
	private static bool _debugDrawMetronome = true;
	private static bool _debugDrawBeatWindow = false;
	private static bool _debugTestRandomOverlays = false;
	private static bool _debugDisableVibration = false;
	public static bool _debugOverrideQuality = false;
	public static int debugForcedQuality;

	public static bool debugSoakTest {
		get {
			// True only in debug builds, on console or outside the editor, and only while input is
			// idle; AssemblyLaser uses it to score random gate hits.
			return Debug.isDebugBuild && (Game.isConsole || !Application.isEditor) && InputManager.idle;
		}
	}
	public static bool debugDisableGameOver {
		get {
			return Debug.isDebugBuild && _debugDisableGameOver;
		}
		set {
			_debugDisableGameOver = value;
		}
	}
	public static bool debugPerfectMode {
		get {
			return Debug.isDebugBuild && _debugPerfectMode;
		}
		set {
			_debugPerfectMode = value;
		}
	}
	public static bool debugDraw {
		get {
			return Debug.isDebugBuild && _debugDrawEnabled;
		}
		set {
			_debugDrawEnabled = value;
		}
	}
	public static bool debugDrawMetronome {
		get {
			return debugDraw && _debugDrawMetronome;
		}
		set {
			_debugDrawMetronome = value;
		}
	}
	public static bool debugDrawBeatWindow {
		get {
			return debugDraw && _debugDrawBeatWindow;
		}
		set {
			_debugDrawBeatWindow = value;
		}
	}
	public static bool debugOverrideControlMode {
		get {
			return Debug.isDebugBuild && _debugOverrideControlMode;
		}
		set {
			_debugOverrideControlMode = value;
		}
	}
	public static bool debugTestRandomOverlays {
		get {
			return Debug.isDebugBuild && _debugTestRandomOverlays;
		}
		set {
			_debugTestRandomOverlays = value;
		}
	}
	public static bool debugDisableVibration {
		get {
			return Debug.isDebugBuild && _debugDisableVibration;
		}
		set {
			_debugDisableVibration = value;
		}
	}

	/// <summary>
	/// Caches are shared by the getters and setters for the life of the process; bools sit in
	/// sIntCache.
	/// </summary>
	private static Dictionary<string , int> sIntCache = new Dictionary<string , int>();
	private static Dictionary<string , string> sStringCache = new Dictionary<string , string>();
	private static Dictionary<string , float> sFloatCache = new Dictionary<string , float>();
}
