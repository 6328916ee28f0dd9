using UnityEngine;

/// <summary>
/// Master, music and sfx volume sliders in the options menus. Slider changes apply at once so the
/// player hears them; Cancel puts back the values from the last RefreshValues, and Save keeps them.
/// The sliders' onChange lists call the On...Changed methods.
/// </summary>
public class SoundMenu : MonoBehaviour {
	public UISlider masterVolumeSlider;
	public UISlider musicVolumeSlider;
	public UISlider sfxVolumeSlider;

	float mCachedMaster;
	float mCachedMusic;
	float mCachedSfx;
	bool mRefreshing;

	/// <summary>
	/// Shows the stored volumes and takes them as the snapshot for Cancel. Setting the sliders here
	/// applies nothing and plays no click.
	/// </summary>
	public void RefreshValues () {
		mCachedMaster = GameOptions.masterVolume;
		mCachedMusic = GameOptions.musicVolume;
		mCachedSfx = GameOptions.sfxVolume;
		mRefreshing = true;
		masterVolumeSlider.value = mCachedMaster;
		musicVolumeSlider.value = mCachedMusic;
		sfxVolumeSlider.value = mCachedSfx;
		mRefreshing = false;
	}

	public void Save () {
		GameOptions.masterVolume = masterVolumeSlider.value;
		GameOptions.musicVolume = musicVolumeSlider.value;
		GameOptions.sfxVolume = sfxVolumeSlider.value;
	}

	public void Cancel () {
		GameOptions.masterVolume = mCachedMaster;
		GameOptions.musicVolume = mCachedMusic;
		GameOptions.sfxVolume = mCachedSfx;
	}

	/// <summary>
	/// Moves the sliders to the defaults, which their onChange applies like a player's change.
	/// </summary>
	public void ResetToDefaultValues () {
		masterVolumeSlider.value = GameOptions.kDefaultMasterVolume;
		musicVolumeSlider.value = GameOptions.kDefaultMusicVolume;
		sfxVolumeSlider.value = GameOptions.kDefaultSfxVolume;
	}

	public void OnMasterVolumeChanged () {
		if (mRefreshing) {
			return;
		}
		GameOptions.masterVolume = masterVolumeSlider.value;
		GUISFXManager.Instance.PlayClick();
	}

	public void OnMusicVolumeChanged () {
		if (mRefreshing) {
			return;
		}
		GameOptions.musicVolume = musicVolumeSlider.value;
		GUISFXManager.Instance.PlayClick();
	}

	public void OnSfxVolumeChanged () {
		if (mRefreshing) {
			return;
		}
		GameOptions.sfxVolume = sfxVolumeSlider.value;
		GUISFXManager.Instance.PlayClick();
	}
}
