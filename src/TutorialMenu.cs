using UnityEngine;

public class TutorialMenu : MonoBehaviour {
	/// <summary>
	/// Set before the hand tutorial loads: true when it was opened from the options menu (return
	/// there), false when it runs before the player's first memory.
	/// </summary>
	public static bool returnToOptions = false;
}
