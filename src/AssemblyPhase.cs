/*
 * Runs the gate phase, in which gates report hits and misses that move the shared score and step
 * the laser's convergence level up or down. Awake cues music if none is cued yet, and Start sizes
 * the gate counters from the laser's beat list before starting the phase. The first Update that is
 * neither paused nor game over switches the music on. StopPhase unlocks an achievement when every
 * gate was hit.
 */
using System;
using UnityEngine;

public class AssemblyPhase : PhaseManager {
	public AssemblyLaser laser;
	
	private int laserLevel;

	private int numGatesHitTotal;
	private int numGatesHit;
	private int numGatesMissed;
	private int numTotalGates;
	private int numRemainingGates;

	private bool musicStarted = false;
	private SystemTimer timer;
	
	public float gateMissPenalty=0.1f;
	public float gateHitBonus=0.05f;
	public int gateHitScore=1;

	private int convergenceInterval = 5;

	public bool debugMusic = true;
	
	void Awake() {
		base.Awake();

		// Falls back to the debug level and memory from MakeGameManager, each index raised by one,
		// only when no track is already cued.
		if( !MusicManager.Instance.nextTrackCued ) {
			var gameManager = UnityEngine.Object.FindObjectOfType<MakeGameManager>();
			var debugLevelIndex = gameManager.debugLevelIndex+1;
			var debugMemoryIndex = gameManager.debugMemoryIndex+1;
			MusicManager.Instance.CueMemoryMusic(debugLevelIndex,debugMemoryIndex);
		}

		if (Application.isEditor) {
			MusicManager.Instance.WaitForLoad(false);
		} else {
			MusicManager.Instance.SetCurrentBPM();
		}
	}
	
	void Start () {
		int numBeats = laser.beats.Count;
		numTotalGates = numBeats;
		numRemainingGates = numBeats;
		// One level step per tenth of the beats, at least one: 47 beats gives 4, while 5 beats
		// gives 0, which is raised to 1 so every hit or miss changes the level.
		convergenceInterval = Mathf.Max(numBeats / 10, 1);

		SaveData.Current.GetActiveMemory().numAttempts++;

		timer = new SystemTimer();

		base.Start();
		
		StartPhase();
	}

	public override void StartPhase(){
		base.StartPhase();

		GameManager.Instance.score.numGatesHit=0;

		Xbone.SetPresence("richPresPhase2");
	}

	public override void StopPhase() {
		base.StopPhase();

		if (!GameManager.Instance.gameOver) {
			Debug.Log("Phase 2: hit " + numGatesHitTotal + " / " + numTotalGates + " gates");
			// unlock perfect 
			if (numGatesHitTotal == numTotalGates) {
				Game.UnlockAchievement (Game.AchievementIndex.HitAllGates);
			}
		}
	}

	void Update() {
		if (GameManager.Instance.gameOver || GameManager.Instance.paused)
			return;
		
		if (!musicStarted) {
			// The timer has been running since Start, so this logs how long the first active frame
			// came after it.
			Debug.Log("Start -> Update delay = " + timer.elapsedTime + "; Time.deltaTime = " + Time.deltaTime);

			MusicManager.Instance.SetCurrentMusic();
			musicStarted = true;
		}
		DoMusicGameplay();
	}

	void MinusOneRemainingGate() {
		--numRemainingGates;
	}

	public void OnHitGate(Gate gate) {
		// update visuals
		var score = GameManager.Instance.score;
		score.IncreaseChain();
		score.IncreaseScore(gateHitScore);
		score.progress += gateHitBonus;
		++score.numGatesHit;
		++numGatesHitTotal;
		++numGatesHit;
		// numGatesHit counts hits since the last level drop; with an interval of 4, the 4th and
		// 8th hits each raise the level and clear the miss streak.
		if (numGatesHit % convergenceInterval == 0) {
			numGatesMissed = 0;
			++laserLevel;

			laser.setConvergenceLevel(laserLevel);

			// play sfx
			var modal = SFXManager.Instance.GetModalSFX(SFX.kLaserAbsorb);
			modal.Play(true);
		}
		MinusOneRemainingGate();
	}

	public void OnMissGate(Gate gate) {
		// update visuals
		var score = GameManager.Instance.score;
		score.BreakChain();
		score.progress -= gateMissPenalty;
		// Progress below zero ends the game, but the miss is still counted below.
		if (score.progress < 0f)
			GameManager.Instance.GameOver();

		++numGatesMissed;
		if (numGatesMissed % convergenceInterval == 0) {
			numGatesHit = 0;
			// The level never goes below zero, so misses at level 0 still reset the hit streak
			// without lowering anything.
			laserLevel = Mathf.Max(laserLevel - 1, 0);

			laser.setConvergenceLevel(laserLevel);

			// play sfx
			var modal = SFXManager.Instance.GetModalSFX(SFX.kLaserBleed);
			modal.Play(true);
		}
		MinusOneRemainingGate();
	}
	
	void DoMusicDebugDraw() {
		DrawMetronomeDebugGUI();
	}

	void DoMusicGameplay() {
		
	}

	void OnValidate() {
		// Fills the laser reference in the editor when it is left empty.
		if (!laser) {
			laser = UnityEngine.Object.FindObjectOfType<AssemblyLaser>();
		}
	}
}
