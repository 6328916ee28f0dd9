/*
 * Provides no-op versions of platform session, achievement, presence and user-overlay calls. Every
 * method returns at once, ShowLoginOverlay reports false and GetUserForGamepad returns null. The
 * two login callbacks are public fields that nothing here invokes.
 */
using System;

public static class Xbone {
    public enum ExitStatus {
        Success,
        Failure,
        Quit,
        Restart,
    }

    public static void Begin() { }
    public static void End() { }

    public static void UnlockAchievement(Game.AchievementIndex ach) { }
    public static void MemoryComplete(uint score, uint maxChain) { }
    public static void GameProgress(float pct) { }
    public static void SessionEnd(ExitStatus status) { }
    public static void SessionPause() { }
    public static void SessionResume() { }
    public static void SessionStart() { }
    public static void SectionEnd(ExitStatus status) { }
    public static void SectionStart() { }
	public static Action<atrophy.User> OnLoginOverlayDidSelectUser;
	public static Action OnLoginOverlayDidNotSelectUser;

	/// <summary>
	/// Since this returns false, callers get no overlay and no callback follows.
	/// </summary>
	public static bool ShowLoginOverlay(atrophy.Gamepad gamepad) { return false; }

	public static atrophy.User GetUserForGamepad(atrophy.Gamepad gamepad) { return null; }

	public static void SetPresence(string key) { }

	public static void ShowUserOverlay(atrophy.User.OnlineID userId)
	{ }
}
