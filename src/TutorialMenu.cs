using UnityEngine;

/// <summary>
/// The hand tutorial scene's menu. Its first update starts loading where the player goes next; the
/// continue button, Escape or Return cover the screen, and activation waits until both the fade and
/// the next scene have finished loading.
/// </summary>
public class TutorialMenu : MonoBehaviour {
	/// <summary>
	/// Set before the hand tutorial loads: true when it was opened from the options menu (return
	/// there), false when it runs before the player's first memory.
	/// </summary>
	public static bool returnToOptions = false;

	bool firstUpdate = true;
	bool mTransitioning;
	bool mTransitionDone;

	void OnTransitionDone() {
		HudManager.Instance.transition.OnDone -= OnTransitionDone;

		mTransitionDone = true;
	}

	public void Continue() {
		// Guards against starting the fade twice and subscribing twice.
		if (mTransitioning) {
			return;
		}

		HudManager.Instance.transition.OnDone += OnTransitionDone;
		HudManager.Instance.StartSceneTransition(1f);

		mTransitioning = true;
	}

	void Update() {
		if (firstUpdate) {
			// The main menu already cued the music of the level it chose.
			if (returnToOptions) {
				FrontMenu.StartLoading(FrontMenu.Source.Tutorial);
			} else {
				GameManager.Instance.StartLoadingScene("mainTrack_0" + (GameManager.Instance.levelIndex + 1));
			}
			firstUpdate = false;
		}

		if (mTransitionDone && GameManager.Instance.isSceneLoaded) {
			GameManager.Instance.AllowSceneActivation(true, 1f);
		} else if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) {
			Continue();
		}
	}
}
