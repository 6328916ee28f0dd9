/*
 * Runs the wall phase for whichever memory config matches the GameManager's level and memory
 * indices. Awake starts that config's camera and laser paths and points the laser at the laser
 * path. It then disables the other configs' objects before the base Awake. Walls report hits to
 * OnHitWall, which lowers progress and clears the perfect flag. StopPhase restores the camera time
 * scale and unlocks an achievement if no wall was hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChargePhase : PhaseManager {
	[System.Serializable]
	public class MemoryConfig {
		public MemoryID memory = new MemoryID();
		public CameraPathAnimator cameraPath;
		public CameraPathAnimator laserPath;
		public ChargeLaser laser;
	}
	public List<MemoryConfig> memories = new List<MemoryConfig>();

	CameraPathAnimator mCameraPathAnim;
	ChargeLaser mLaser;
	public ChargeLaser laser { get { return mLaser; } }

	public CameraPathAnimator gamepadFinalAnim;

	public float hitWallPenalty=0.1f;

	private bool perfect = true;

	void DeactivateOtherMemories() {
		for (int i = 0; i < memories.Count; ++i) {
			var memory = memories[i];
			// The selected config is skipped; in the others, only objects not shared with it are
			// switched off, so this must run after Awake has chosen mCameraPathAnim and mLaser.
			if (memory.memory.levelIndex == GameManager.Instance.levelIndex
			    && memory.memory.memoryIndex == GameManager.Instance.memoryIndex)
				continue;
			if (memory.cameraPath != mCameraPathAnim)
				memory.cameraPath.gameObject.SetActive(false);
			if (memory.laserPath.gameObject != mLaser.positionPath)
				memory.laserPath.gameObject.SetActive(false);
			if (memory.laser != mLaser)
				memory.laser.gameObject.SetActive(false);
		}
	}

	void Awake() {
		for (int i = 0; i < memories.Count; ++i) {
			var memory = memories[i];
			if (memory.memory.levelIndex == GameManager.Instance.levelIndex
			    && memory.memory.memoryIndex == GameManager.Instance.memoryIndex) {
				memory.cameraPath.Play();
				memory.laserPath.Play();
				// The laser path faces the laser, and the laser follows that path's object.
				memory.laserPath.orientationTarget = memory.laser.transform;
				mCameraPathAnim = memory.cameraPath;
				memory.laser.positionPath = memory.laserPath.gameObject;
				mLaser = memory.laser;
				break;
			}
		}
		DeactivateOtherMemories();

		base.Awake();

		// In the editor with no current track, cues the debug memory music, indices raised by one,
		// and waits for it to load.
		if (Application.isEditor && MusicManager.Instance) {
			if (MusicManager.Instance.currentTrack == null) {
				var gameManager = UnityEngine.Object.FindObjectOfType<MakeGameManager>();
				var debugLevelIndex = gameManager.debugLevelIndex+1;
				var debugMemoryIndex = gameManager.debugMemoryIndex+1;
				MusicManager.Instance.CueMemoryMusic(debugLevelIndex,debugMemoryIndex);
				MusicManager.Instance.WaitForLoad(true);
			}
		}
	}

	void Start() {
		base.Start();
	}

	float GetEventPct(string methodName) {
		var events = mCameraPathAnim.cameraPath.eventList;
		// Returns the percent of the first camera path event aimed at this object with the given
		// method name; 0 when none is found, which looks the same as an event at the path's start.
		for (int i = 0; i < events.numberOfPoints; ++i) {
			if (events[i].target == this.gameObject && events[i].methodName == methodName) {
				return events[i].percent;
			}
		}
		return 0f;
	}

	void OnDisable() {
		base.OnDisable();
	}

	public override void StartPhase() {
		// A disabled component does not start the phase or set presence.
		if (!enabled)
			return;

		base.StartPhase();

		Xbone.SetPresence("richPresPhase3");
	}

	public override void StopPhase() {
		// Returns early when the phase is not active, so the achievement and time-scale reset run
		// only for an active phase.
		if (!IsPhaseActive())
			return;

		base.StopPhase();

		if (!GameManager.Instance.gameOver) {
			if (mCameraPathAnim)
				mCameraPathAnim.timeScale = 1f;

			if (perfect) {
				Game.UnlockAchievement (Game.AchievementIndex.PerfectPhase3);
			}
		}
	}

	void Update() {
		if (!IsPhaseActive() || GameManager.Instance.gameOver)
			return;
	}

	public void OnHitWall(Wall wall) {
		// In debugPerfectMode wall hits cost nothing and keep the perfect flag.
		if (GameOptions.debugPerfectMode)
			return;
		
		var score = GameManager.Instance.score;
		score.BreakChain();

		// With hitWallPenalty 0.1, progress 0.05 drops to -0.05 and the game ends.
		score.progress -= hitWallPenalty;
		if (score.progress < 0f)
			GameManager.Instance.GameOver();

		perfect = false;
	}

	public void OnMissWall(Wall wall) {
	}
}
