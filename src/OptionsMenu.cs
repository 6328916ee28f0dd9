/*
 * Runs the options screen. It hides debug controls outside debug builds. It handles save resets
 * and debug unlocks behind confirmation overlays, and it starts scene changes that complete
 * through a fade transition. Each scene change subscribes OnTransitionDone to the transition's
 * OnDone event. That handler unsubscribes itself, lets subclasses discard unsaved changes, and
 * then activates the loaded scene.
 */
using UnityEngine;
using System;

public class OptionsMenu : MonoBehaviour {
	public GameObject debugGroup;

	public OptionsMenu () : base() {}

	protected bool allowInput { get { return InputManager.CanReceiveInput(this) && !GameManager.Instance.isLoadingScene && !HudManager.Instance.transition.visible; } }

	protected void Awake () {
		if (!Debug.isDebugBuild && debugGroup != null) {
			debugGroup.SetActive(false);
		}
	}

	/// <summary>
	/// Overlay callback. Only a confirmed result deletes the save, creates a fresh default save,
	/// clears PlayerPrefs and reports the reset.
	/// </summary>
	void MaybeDeleteSaveFile (bool result) {
		if (!result) {
			return;
		}
		SaveData.Current.Delete();
		SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
		PlayerPrefs.DeleteAll();
		GameManager.Instance.overlay.ShowLocalizedMessage("saveDataReset");
		DeactivateOnAwake.ReevaluateAll();
	}

	public void OnReset () {
		GameManager.Instance.overlay.ShowLocalizedConfirmation("saveDataResetPrompt", MaybeDeleteSaveFile);
	}

	public void OnEnable () {
		// Registers OpenCredits with MenuTester at a one-second interval while the menu is
		// enabled.
		MenuTester.Start(this, new string[]{"OpenCredits"}, 1f);
	}

	public void OnDisable () {
		MenuTester.Stop(this);
	}

	protected virtual void CancelChanges () {}

	protected void OnTransitionDone () {
		HudManager.Instance.transition.OnDone -= OnTransitionDone;
		CancelChanges();
		GameManager.Instance.AllowSceneActivation(true, 1f);
	}

	public void OpenCredits () {
		if (!allowInput) {
			return;
		}
		CreditsMenu.source = FrontMenu.Source.OptionsMenuCredits;
		MusicManager.Instance.CueMusic(MusicChoice.kCredits);
		// Loading starts with no completion callback; OnTransitionDone activates the scene once
		// the fade ends.
		GameManager.Instance.StartLoadingScene("credits", null);
		HudManager.Instance.transition.OnDone += OnTransitionDone;
		HudManager.Instance.StartSceneTransition(1f);
	}

	/// <summary>
	/// Debug aid that swaps between the first two known languages.
	/// </summary>
	public void TestLocalization () {
		if (!allowInput || !Debug.isDebugBuild || Localization.knownLanguages.Length < 2) {
			return;
		}
		if (Localization.language == Localization.knownLanguages[0]) {
			Localization.language = Localization.knownLanguages[1];
		} else {
			Localization.language = Localization.knownLanguages[0];
		}
	}

	/// <summary>
	/// Debug aid that marks four memories in each of three levels complete, for every difficulty,
	/// and then saves.
	/// </summary>
	public void UnlockEverything () {
		if (!allowInput || !Debug.isDebugBuild) {
			return;
		}
		foreach (Game.Difficulty d in Enum.GetValues(typeof(Game.Difficulty))) {
			GameSaveData gameData = SaveData.Current.GetGameData(d);
			for (int lev = 0; lev < 3; ++lev) {
				LevelSaveData levelData = gameData.levels[lev];
				for (int mem = 0; mem < 4; ++mem) {
					levelData.memories[mem].completed = true;
				}
			}
		}
		SaveData.Current.Save(false, false);
		DeactivateOnAwake.ReevaluateAll();
	}

	/// <summary>
	/// Ignores the result, so any dismissal of the message proceeds to the reload.
	/// </summary>
	void ResetGame(bool result) {
		FrontMenu.StartLoading(FrontMenu.Source.Tutorial, null);
		HudManager.Instance.transition.OnDone += OnTransitionDone;
		HudManager.Instance.StartSceneTransition(1f, Color.black);
	}

	protected void OnControlModeChanged (string messageKey) {
		DeactivateOnAwake.ReevaluateAll();
		// When a save must be loaded or created, the message is shown first and the reset waits
		// for it to close.
		if (SaveData.MustLoadOrCreate()) {
			GameManager.Instance.overlay.ShowLocalizedMessage(messageKey, ResetGame);
		} else {
			ResetGame(true);
		}
	}
}
