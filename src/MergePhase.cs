/*
 * Ends the game through the merge laser in controller mode. Update accumulates time while the
 * laser reports merged and zeroes it otherwise. Once the total passes mergedDuration, mSuccess is
 * set, and StopPhase then starts the end game with finalCameraAnim or calls GameOver.
 */
using UnityEngine;

public class MergePhase : PhaseManager {
	
	MergeLaser mLaser = null;
	
	float mTimer = 0.0f;
	bool mSuccess = false;
	
	public CameraPathAnimator finalCameraAnim = null;
	public float mergedDuration = 1;
	
	void Awake() {
		// In other control modes this returns before base.Awake and the component stays disabled.
		if (Game.controlMode != Game.ControlMode.Controller) {
			enabled = false;
			return;
		}
		
		// A MergeLaser on this object is preferred, with the scene searched only as a fallback.
		mLaser = GetComponent(typeof(MergeLaser)) as MergeLaser;
		if (!mLaser) {
			mLaser = GameObject.FindObjectOfType(typeof(MergeLaser)) as MergeLaser;
		}
		
		base.Awake();
	}
	
	void Start () {
		base.Start();
	}
	
	public override void StartPhase () {
		base.StartPhase();
	}
	
	public override void StopPhase () {
		if (!IsPhaseActive()) {
			return;
		}
		
		StopFinalPhase();
		mLaser.enabled = false;
		
		if (mSuccess || GameOptions.debugDisableGameOver)
			StartEndGame(finalCameraAnim);
		else
			GameManager.Instance.GameOver();
	}
	
	void Update() {
		if (!IsPhaseActive()) {
			return;
		}
		
		if (mLaser && mLaser.merged) {
			mTimer += Time.deltaTime;
			if (mTimer > mergedDuration) {
				mSuccess = true;
			}
		}
		else {
			mTimer = 0.0f;
		}
	}
	
	void LateUpdate() {
	}
}
