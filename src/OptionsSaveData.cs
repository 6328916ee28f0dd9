using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable()]
public class OptionsSaveData : ISerializable
{
    const int               kDataVersion = 1;

    const string            kMasterVolumeKey = "MasterVolume";
    const string            kMusicVolumeKey = "MusicVolume";
    const string            kSfxVolumeKey = "SfxVolume";
    const string            kDifficultyKey = "Difficulty";
    const string            kVibrationKey = "Vibration";

    public OptionsSaveData()
    {
        // When options come from player prefs, this leaves GameOptions unchanged instead of
        // overwriting them with defaults.
        if (!GameOptions.usePlayerPrefs)
        {
            // game defaults
            GameOptions.masterVolume = GameOptions.kDefaultMasterVolume;
            GameOptions.musicVolume = GameOptions.kDefaultMusicVolume;
            GameOptions.sfxVolume = GameOptions.kDefaultSfxVolume;
            GameOptions.difficulty = GameOptions.kDefaultDifficulty;
            GameOptions.vibration = GameOptions.kDefaultVibration;
        }
	}

    /// <summary>
    /// Loading writes directly into the static GameOptions, so deserializing this object changes
    /// the live settings as a side effect, unless options come from player prefs, as in the
    /// default constructor. The version is not checked, so all five keys must be present.
    /// </summary>
    private OptionsSaveData(SerializationInfo info, StreamingContext context)
    {
        if (GameOptions.usePlayerPrefs)
            return;
        GameOptions.masterVolume    = info.GetSingle(kMasterVolumeKey);
        GameOptions.musicVolume     = info.GetSingle(kMusicVolumeKey);
        GameOptions.sfxVolume       = info.GetSingle(kSfxVolumeKey);
        // Stored as an int, so reordering the Difficulty enum values would change what older saves
        // load as.
        GameOptions.difficulty      = (Game.Difficulty)info.GetInt32(kDifficultyKey);
        GameOptions.vibration       = info.GetBoolean(kVibrationKey);
    }

    /// <summary>
    /// This object has no fields of its own. It writes whatever GameOptions holds at the moment of
    /// saving.
    /// </summary>
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("version", kDataVersion);

        info.AddValue(kMasterVolumeKey, GameOptions.masterVolume);
        info.AddValue(kMusicVolumeKey, GameOptions.musicVolume);
        info.AddValue(kSfxVolumeKey, GameOptions.sfxVolume);
        info.AddValue(kDifficultyKey, (int)GameOptions.difficulty);
        info.AddValue(kVibrationKey, GameOptions.vibration);
    }
}
