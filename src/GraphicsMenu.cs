/*
 * Drives a graphics settings panel whose toggles and resolution label mirror GameOptions. Start
 * builds a list of 16:9 window sizes and then copies the stored options into the controls. Save
 * reads the controls back into GameOptions. Lower and higher resolution buttons step through
 * either the screen's resolutions or the window sizes, depending on the windowed toggle. The
 * resolution shown lives only as label text, and it is parsed back whenever it is needed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GraphicsMenu : MonoBehaviour {
	public List<UIToggle> textureQualityToggles;
	public List<UIToggle> modelQualityToggles;
	public List<UIToggle> lightingQualityToggles;
	public List<UIToggle> shadowQualityToggles;
	public List<UIToggle> particleQualityToggles;
	public UIToggle vsyncToggle;
	public UIToggle vsyncToggleOff;
	public UILabel resolutionLabel;
	public UILabel resolutionText;
	public UIToggle windowedToggle;
	public UIToggle windowedToggleOff;
	/// <summary>
	/// Candidate window sizes built by InitWindowSizes, in ascending width order.
	/// </summary>
	Resolution[] mWindowSizes;

	void Awake() {}

	/// <summary>
	/// Builds 16:9 sizes from 640 wide in steps of 320, up to the widest screen resolution but
	/// never below 1280. For example, a widest mode of 1920 gives 640x360, 960x540, 1280x720,
	/// 1600x900 and 1920x1080. A widest mode of 1366 stops at 1280x720, because 1600 exceeds it.
	/// </summary>
	void InitWindowSizes () {
		const int minWidth = 640;
		const int maxWidth = 1280;
		const int step = 320;
		int maxWndWidth = maxWidth;
		foreach (Resolution r in Screen.resolutions) {
			if (r.width > maxWndWidth) {
				maxWndWidth = r.width;
			}
		}
		var l = new List<Resolution>();
		for (int i = minWidth; i <= maxWndWidth; i += step) {
			var r = new Resolution();
			r.width = i;
			r.height = i * 9 / 16;
			l.Add(r);
		}
		mWindowSizes = l.ToArray();
	}

	void Start () {
		// The window sizes must exist before anything reads the resolution from them.
		InitWindowSizes();
		RefreshValues();
	}

	/// <summary>
	/// Copies GameOptions into the controls. The windowed toggles are set before SetResolution
	/// because the label key depends on the fullscreen property, which reads the toggle.
	/// </summary>
	public void RefreshValues () {
		SetQualityLevel(textureQualityToggles, GameOptions.textureQualityLevel);
		SetQualityLevel(modelQualityToggles, GameOptions.modelQualityLevel);
		SetQualityLevel(lightingQualityToggles, GameOptions.lightingQualityLevel);
		SetQualityLevel(shadowQualityToggles, GameOptions.shadowQualityLevel);
		SetQualityLevel(particleQualityToggles, GameOptions.particleQualityLevel);
		vsyncToggleOff.Set(!GameOptions.vsync);
		vsyncToggle.Set(GameOptions.vsync);
		// windowedToggle is on when the game is not fullscreen, and its Off partner carries the
		// opposite state.
		windowedToggleOff.Set(GameOptions.fullscreen);
		windowedToggle.Set(!GameOptions.fullscreen);
		SetResolution(GameOptions.fullscreen
			? GameOptions.fullscreenResolution
			: GameOptions.windowSize);
	}

	/// <summary>
	/// Turns on only the toggle at the given index. An index outside the list leaves every toggle
	/// off.
	/// </summary>
	void SetQualityLevel (List<UIToggle> toggles, int index) {
		for (int i = 0; i < toggles.Count; ++i) {
			toggles[i].Set(i == index);
		}
	}
	/// <summary>
	/// Returns the index of the first toggle that is on, or 0 when none are on.
	/// </summary>
	int GetQualityLevel (List<UIToggle> toggles) {
		for (int i = 0; i < toggles.Count; ++i) {
			if (toggles[i].value) {
				return i;
			}
		}
		return 0;
	}

	string GetResolutionString (Resolution r) {
		return r.width + "x" + r.height;
	}

	/// <summary>
	/// Labels with a UILocalize component get the key and its translation; other labels show the
	/// raw key.
	/// </summary>
	void SetLocalized (UILabel label, string key) {
		UILocalize loc = label.GetComponent<UILocalize>();
		if (loc) {
			loc.key = key;
			loc.value = Localization.Get(key);
		} else {
			label.text = key;
		}
	}

	/// <summary>
	/// Reads the toggle state that is currently on screen rather than the saved option.
	/// </summary>
	bool fullscreen {
		get { return !windowedToggle.value; }
	}

	void SetResolution (Resolution r) {
		SetLocalized(resolutionLabel, fullscreen ? "resolution" : "windowSize");
		resolutionText.text = GetResolutionString(r);
	}

	/// <summary>
	/// Matches by the "WxH" text, so a size not present in the list returns -1.
	/// </summary>
	int GetResolutionIndex (Resolution[] list) {
		string s = resolutionText.text;
		for (int i = 0; i < list.Length; ++i)
			if (GetResolutionString(list[i]) == s)
				return i;
		return -1;
	}

	/// <summary>
	/// Recovers the shown resolution. It prefers the matching entry in the active list, otherwise
	/// it parses the label text. For example, "800x600" parses to 800x600, while "600x400" or text
	/// that does not split into two parts falls back to 1280x720.
	/// </summary>
	Resolution GetResolution () {
		Resolution[] list = fullscreen ? Screen.resolutions : mWindowSizes;
		string s = resolutionText.text;
		int index = GetResolutionIndex(list);
		if (index >= 0) {
			return list[index];
		} else {
			Resolution r = new Resolution();
			r.width = r.height = 0;
			string[] parts = s.Split("x".ToCharArray());
			if (parts.Length == 2) {
				r.width = Convert.ToInt32(parts[0]);
				r.height = Convert.ToInt32(parts[1]);
			}
			if (r.width < 640 || r.height < 480) {
				r.width = 1280;
				r.height = 720;
			}
			return r;
		}
	}

	public void Save () {
		GameOptions.textureQualityLevel = GetQualityLevel(textureQualityToggles);
		GameOptions.modelQualityLevel = GetQualityLevel(modelQualityToggles);
		GameOptions.lightingQualityLevel = GetQualityLevel(lightingQualityToggles);
		GameOptions.shadowQualityLevel = GetQualityLevel(shadowQualityToggles);
		GameOptions.particleQualityLevel = GetQualityLevel(particleQualityToggles);
		GameOptions.vsync = vsyncToggle.value;
		Resolution r = GetResolution();
		// Only the option for the current mode is overwritten; the other mode keeps its stored
		// size.
		if (windowedToggle.value) {
			GameOptions.windowSize = r;
		} else {
			GameOptions.fullscreenResolution = r;
		}
	}

	public void OnFullscreenToggle () {
		SetResolution(fullscreen
			? GameOptions.fullscreenResolution
			: GameOptions.windowSize);
	}

	/// <summary>
	/// Chooses defaults for whichever mode the windowed toggle shows at the moment of the call.
	/// </summary>
	Resolution GetDefaultResolution () {
		Resolution r = new Resolution();
		if (windowedToggle.value) {
			r.width = GameOptions.kDefaultWindowWidth;
			r.height = GameOptions.kDefaultWindowHeight;
		} else {
			r.width = GameOptions.GetDefaultFullscreenWidth();
			r.height = GameOptions.GetDefaultFullscreenHeight();
		}
		return r;
	}

	/// <summary>
	/// The toggles are set before SetResolution so that GetDefaultResolution and the label see
	/// fullscreen mode.
	/// </summary>
	public void ResetToDefaultValues () {
		SetQualityLevel(textureQualityToggles, GameOptions.GetDefaultTextureQualityLevel());
		SetQualityLevel(modelQualityToggles, GameOptions.GetDefaultModelQualityLevel());
		SetQualityLevel(lightingQualityToggles, GameOptions.GetDefaultLightingQualityLevel());
		SetQualityLevel(shadowQualityToggles, GameOptions.GetDefaultShadowQualityLevel());
		SetQualityLevel(particleQualityToggles, GameOptions.GetDefaultParticleQualityLevel());
		vsyncToggleOff.Set(false);
		vsyncToggle.Set(true);
		windowedToggleOff.Set(true);
		windowedToggle.Set(false);
		SetResolution(GetDefaultResolution());
	}

	/// <summary>
	/// Orders by width first and then by height, so 1280x720 ranks below 1280x800.
	/// </summary>
	int CompareResolutions (Resolution a, Resolution b) {
		if (a.width != b.width) {
			return a.width - b.width;
		} else {
			return a.height - b.height;
		}
	}
	/// <summary>
	/// Scans from the end and shows the last entry that ranks below the current one; in the
	/// ascending window-size list, that is the next smaller size. Nothing changes when no entry is
	/// smaller.
	/// </summary>
	public void LowerResolution () {
		Resolution[] list = fullscreen ? Screen.resolutions : mWindowSizes;
		Resolution current = GetResolution();
		for (int i = list.Length - 1; i >= 0; --i) {
			Resolution r = list[i];
			if (CompareResolutions(r, current) < 0) {
				SetResolution(r);
				return;
			}
		}
	}
	/// <summary>
	/// Scans from the start and shows the first entry that ranks above the current one; nothing
	/// changes when the current entry is the largest.
	/// </summary>
	public void HigherResolution () {
		Resolution[] list = fullscreen ? Screen.resolutions : mWindowSizes;
		Resolution current = GetResolution();
		for (int i = 0; i < list.Length; ++i) {
			Resolution r = list[i];
			if (CompareResolutions(r, current) > 0) {
				SetResolution(r);
				return;
			}
		}
	}
}
