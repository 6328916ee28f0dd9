using System;
using UnityEngine;

/// <summary>
/// Game-wide state: the build's platform, the control mode and difficulty the options hold, and the
/// signed-in player.
/// </summary>
public static class Game
{
	public enum Difficulty
	{
		Easy,
		Normal,
		Hard,
	}

	/// <summary>
	/// Names are stored in the options (GameOptions.preferredControlMode); MAX means none chosen.
	/// </summary>
	public enum ControlMode
	{
		Camera,
		Controller,
		Controller4,
		MAX
	}

	/// <summary>
	/// One bit per control mode, bit (1 << (int)ControlMode); Gamepad covers both gamepad modes.
	/// </summary>
	[Flags]
	public enum ControlMask
	{
		Camera = 1 << (int)ControlMode.Camera,
		Gamepad = (1 << (int)ControlMode.Controller) | (1 << (int)ControlMode.Controller4),
	}

	/// <summary>
	/// Names build message keys, e.g. "scoresUnavailablePS4".
	/// </summary>
	public enum Platform
	{
		Windows,
		Xbone,
		PS4,
		XBox360,
	}

	public enum LevelLetter
	{
		A,
		B,
		C,
		D,
	}

	/// <summary>
	/// In the order of the achievement keys registered by GameManager.InitSocialConfig.
	/// </summary>
	public enum AchievementIndex
	{
		Uncover1Memory,
		Uncover4Memories,
		Uncover8Memories,
		Uncover12Memories,
		PerfectGrabMolecule,
		Chain25Things,
		Chain100Things,
		HitAllGates,
		Unleash100k,
		PerfectPhase3,
		AllTrackMolecules,
		AllMolecules,
	}

	/// <summary>
	/// Control mode used while the player has not chosen one.
	/// </summary>
	const ControlMode kDefaultControlMode = ControlMode.Controller;

	static atrophy.User sPrimaryUser;
	static bool sPlayingAsGuest;

	public static Platform platform
	{
		get
		{
#if UNITY_XBOXONE
			return Platform.Xbone;
#elif UNITY_PS4
			return Platform.PS4;
#elif UNITY_XBOX360
			return Platform.XBox360;
#else
			return Platform.Windows;
#endif
		}
	}

	public static bool isConsole
	{
		get { return platform == Platform.Xbone || platform == Platform.PS4 || platform == Platform.XBox360; }
	}

	/// <summary>
	/// The debug override first, then the player's saved choice, then the default.
	/// </summary>
	public static ControlMode controlMode
	{
		get
		{
			if (GameOptions.debugOverrideControlMode) return GameOptions.debugForcedControlMode;
			ControlMode mode = GameOptions.preferredControlMode;
			return mode == ControlMode.MAX ? kDefaultControlMode : mode;
		}
	}

	public static bool isCamera { get { return controlMode == ControlMode.Camera; } }

	public static bool isController
	{
		get { return controlMode == ControlMode.Controller || controlMode == ControlMode.Controller4; }
	}

	public static Difficulty difficulty { get { return GameOptions.difficulty; } }

	public static atrophy.User primaryUser
	{
		get { return sPrimaryUser; }
		set { sPrimaryUser = value; }
	}

	public static bool playingAsGuest
	{
		get { return sPlayingAsGuest; }
		set { sPlayingAsGuest = value; }
	}

	/// <summary>
	/// Unlocks for the primary user only; a guest earns nothing on the platform.
	/// </summary>
	public static void UnlockAchievement(AchievementIndex ach)
	{
		Xbone.UnlockAchievement(ach);
		if (primaryUser == null || atrophy.Achievement.list == null) return;

		// GameManager.InitSocialConfig registers the achievements in AchievementIndex order.
		atrophy.Achievement achievement = atrophy.Achievement.list[(int)ach];
		if (!primaryUser.HasUnlockedAchievement(achievement)) {
			Debug.Log("Game: unlocking achievement " + achievement.name);
			primaryUser.UnlockAchievement(achievement);
		}
	}

	/// <summary>
	/// The board "level-memory-difficulty" (1-based, difficulty in lower case) of the memory being
	/// played, or null when the platform has none.
	/// </summary>
	public static atrophy.Leaderboard GetActiveMemoryLeaderboard()
	{
		if (GameManager.Instance == null) return null;
		return GetMemoryLeaderboard(GameManager.Instance.levelIndex, GameManager.Instance.memoryIndex, difficulty);
	}

	/// <summary>
	/// The board of a memory (0-based indices) at a difficulty, or null when the platform has none.
	/// </summary>
	public static atrophy.Leaderboard GetMemoryLeaderboard(int levelIndex, int memoryIndex, Difficulty difficulty)
	{
		if (atrophy.Leaderboard.list == null) return null;

		string name = (levelIndex + 1) + "-" + (memoryIndex + 1) + "-" + difficulty.ToString().ToLower();
		foreach (atrophy.Leaderboard board in atrophy.Leaderboard.list) {
			if (board != null && board.name == name) return board;
		}
		return null;
	}
}
