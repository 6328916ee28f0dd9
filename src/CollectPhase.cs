/*
 * Runs the molecule-collection phase as a timed state machine. Awake binds the laser, cues the
 * level music, sets up the metronome and hooks Reset to the camera path's loop event. Start counts
 * the molecules and finds the one with the highest frame. OnMoleculeCollected and OnMoleculeMissed
 * score each molecule, and the collection or miss of that last molecule starts the end sequence,
 * which Update advances on mTimer to a success or failure screen. After success, a fade runs and
 * OnFadeDone loads the scene in memories chosen by GameManager.memoryIndex.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectPhase : PhaseManager {
	/// <summary>
	/// Awake fills this from PlayerLaser.FindLaser when the inspector leaves it empty, and
	/// OnValidate fills it in the editor. Awake dereferences it right away, so it must resolve.
	/// </summary>
	public CollectLaser laser = null;
	
	[System.Serializable]
	public class MemoryExit {
		public string levelName = string.Empty;
	}
	/// <summary>
	/// OnFadeDone indexes this list with GameManager.Instance.memoryIndex, so it needs an entry for
	/// every memory index that can be active.
	/// </summary>
	public List<MemoryExit> memories = new List<MemoryExit>();
	
	public enum FrameTimingRank {
		FTR_PERFECT,
		FTR_GREAT,
		FTR_GOOD,
		FTR_OUT_OF_RANGE
	}
	
	/// <summary>
	/// Most of these are compared against mTimer in Update, and mTimer is zeroed on each state
	/// change except the one into FadeOut. kFadeOutSec and kMemoryFadeInSec are passed as
	/// transition durations instead.
	/// </summary>
	const float kSuccessScreenSec = 5.0f;
	const float kFadeOutSec = 1.0f;
	const float kMemoryFadeInSec = 2.0f;
	const float kEndOfPhaseDelaySec = 1.0f;
	const float kDesiredFailScreenSec = 4.0f;
	const float kLastMoleculeDelaySec = 0.1f;
	int mNumCollectedMolecules = 0;
	int mNumTotalMolecules = 0;
	/// <summary>
	/// This is the molecule with the highest frame. Collecting or missing it, not reaching a count,
	/// is what ends gameplay.
	/// </summary>
	Molecule mLastMolecule = null;
	
	/// <summary>
	/// These three limits apply to the absolute frame delta and are tested in this order, so each
	/// must be no smaller than the one before it. With 1/4/8, a delta of -3 is Great, 6 is Good and
	/// 9 is out of range.
	/// </summary>
	public int perfectScoreMaxFrame = 1;	// frames (inclusive)
	public int greatScoreMaxFrame = 4;		// frames (inclusive)
	public int goodScoreWindow = 8;	// frames (inclusive)
	
	/// <summary>
	/// Flow: Gameplay, then WaitingToDetermineSuccess, then WaitingToSucceed or WaitingToFail, then
	/// Success (followed by FadeOut) or Failure. Failure lasts until a path loop calls Reset.
	/// </summary>
	enum State {
		Gameplay,
		WaitingToDetermineSuccess,
		WaitingToSucceed,
		WaitingToFail,
		Success,
		FadeOut,
		Failure
	}
	
	/// <summary>
	/// This is zero-based. Awake passes level+1 to the music cue and copies it into
	/// GameManager.levelIndex, which OnFadeDone and DesignData read later.
	/// </summary>
	[Range(0, 2)]
	public int level = 0;
	
	public bool debugMemory1Completed = false;
	public bool debugMemory2Completed = false;
	public bool debugMemory3Completed = false;
	public bool debugMemory4Completed = false;
	
	bool memory1Completed {
		get {
			if (Debug.isDebugBuild)
				return debugMemory1Completed;
			return SaveData.Current.GetCurrentMemory(level, (int)Game.LevelLetter.A).completed;
		}
	}
	bool memory2Completed {
		get {
			if (Debug.isDebugBuild)
				return debugMemory2Completed;
			return SaveData.Current.GetCurrentMemory(level, (int)Game.LevelLetter.B).completed;
		}
	}
	bool memory3Completed {
		get {
			if (Debug.isDebugBuild)
				return debugMemory3Completed;
			return SaveData.Current.GetCurrentMemory(level, (int)Game.LevelLetter.C).completed;
		}
	}
	bool memory4Completed {
		get {
			if (Debug.isDebugBuild)
				return debugMemory4Completed;
			return SaveData.Current.GetCurrentMemory(level, (int)Game.LevelLetter.D).completed;
		}
	}
	
	public GameObject controllerHitMoleculePartSys;
	
	State mState = State.Gameplay;
	float mTimer = 0.0f;
	bool haveHiddenGrabGuide = false;
	bool musicStarted = false;
	
	/// <summary>
	/// base.Awake runs first. The music cue is skipped if a track is already cued, and the
	/// metronome is set up only when the cued track has a bundle.
	/// </summary>
	void Awake() {
		base.Awake();
		
		// newly spawned
		if (!laser) {
			laser = PlayerLaser.FindLaser() as CollectLaser;
		}
		
		mState = State.Gameplay;
		
		Debug.Log("Collect Phase: Awake!");
		
		GameManager.Instance.levelIndex = level;
		
		// looks like Start() is too late for this method of starting the level music
		if (!MusicManager.Instance.nextTrackCued)
			MusicManager.Instance.CueMainTrackMusic(level+1);
		
		if (Application.isEditor)
			MusicManager.Instance.WaitForLoad(false);
		else
			MusicManager.Instance.SetCurrentBPM();
		
		if (MusicManager.Instance.cued.bundle != null) {
			MusicInterface mi = (MusicInterface)MusicManager.Instance.cued.bundle.mainAsset;
			Metronome.Instance.Initialize(mi.beatsPerMinute(), mi.beatsPerMeasure());
		}
		
		// make sure we hit the goal
		if (laser.GetPathAnimator()) {
			// Reset now runs every time the path animation loops, which is how a failed run
			// restarts.
			laser.GetPathAnimator().AnimationLoopedEvent += new CameraPathAnimator.AnimationLoopedEventHandler(Reset);
		}
	}
	
	// Use this for initialization
	void Start () {
		// The attempt counter rises on every start of this phase.
		SaveData.Current.GetActiveLevel().numAttempts++;
		
		mNumTotalMolecules = 0;
		mLastMolecule = null;
		
		// count and find last molecule
		if (laser && laser.numBeats > 0) {
			List<Beat> beats = laser.beats;
			for (int i = 0; i < beats.Count; ++i) {
				Molecule molecule = beats[i] as Molecule;
				if (molecule) {
					mNumTotalMolecules++;
					// The strict comparison keeps the first molecule found when two share the top
					// frame.
					if (!mLastMolecule || molecule.frame > mLastMolecule.frame)
						mLastMolecule = molecule;
				}
			}
			
			// make sure the last molecule is not the last frame of the laser
			if (Debug.isDebugBuild && mLastMolecule) {
				// The checks measure one and five seconds of path frames. For a 1800-frame path at
				// 60 fps, a last molecule at frame 1740 or later is an error, and one at frame
				// 1500 or later is a warning.
				if (mLastMolecule.frame >= laser.GetPathNumFrames() - (1.0f * laser.fps)) {
					Debug.LogError("BEAT LAYOUT FAIL: last molecule @ frame " + mLastMolecule.frame + ", should be no later than " + (laser.GetPathNumFrames() - (1.0f * laser.fps)));
				}
				else if (mLastMolecule.frame >= laser.GetPathNumFrames() - (5.0f * laser.fps)) {
					Debug.LogWarning("BEAT LAYOUT: last molecule @ frame " + mLastMolecule.frame + ", should be no later than " + (laser.GetPathNumFrames() - (5.0f * laser.fps)));					
				}
			}
		}
		else {
			Debug.LogError("no beats!");
		}

		// The molecule count is stored before base.Start and StartPhase run.
		totalBeatCount = mNumTotalMolecules;
		
		musicStarted = false;
				
		base.Start();
		
		StartPhase();
		
		Xbone.SetPresence("richPresPhase1");

		GameManager.Instance.score.Reset();
		GameManager.Instance.ClearCheckpoint();

		HudManager.Instance.numMolecules = 0;
		HudManager.Instance.totalMolecules = mNumTotalMolecules;
		HudManager.Instance.ShowCollectTutorials();
	}
	
	/// <summary>
	/// The WaitingToDetermineSuccess window lets a hit that lands just after the last molecule
	/// still count before DetermineSuccess decides.
	/// </summary>
	public bool isPlayable {
		get {
			return mState == State.Gameplay || mState == State.WaitingToDetermineSuccess;
		}
	}
		
	public override void StopPhase()
	{
		// Nothing is saved on game over. Best chain and best score only ever rise, and the perfect
		// flags are set only when every molecule was collected.
		if (!GameManager.Instance.gameOver)
		{
			LevelSaveData levelSaveData = SaveData.Current.GetActiveLevel();
			MemorySaveData memorySaveData = SaveData.Current.GetActiveMemory();
			Score score = GameManager.Instance.score;
			
			if (mNumCollectedMolecules == mNumTotalMolecules)
			{
				memorySaveData.perfectPhase1 = true;
				
				// keep track of perfect phase1 in level total
				levelSaveData.perfectedMolecules = true;

				Game.UnlockAchievement(Game.AchievementIndex.AllTrackMolecules);
				
				if (SaveData.Current.HasCollectedAllMolecules())
					Game.UnlockAchievement(Game.AchievementIndex.AllMolecules);
			}
			
			if (score.chainCounter > levelSaveData.maxChain)
			{
				levelSaveData.maxChain = score.chainCounter;
			}
			if ((ulong)score.value > levelSaveData.maxScore)
			{
				levelSaveData.maxScore = (ulong)score.value;
			}
		}
		
		base.StopPhase();
	}
	/// <summary>
	/// When the loop event fires in Success, FadeOut or WaitingToSucceed, this returns without
	/// changes, so a passed phase is not undone. In any other state it clears beats, counters and
	/// score and returns to Gameplay.
	/// </summary>
	private void Reset()
	{
		Debug.Log("CollectPhase.Reset");
		
		if (mState == State.WaitingToFail || mState == State.WaitingToSucceed) {
			Debug.LogError("SERIOUS, GAME-BREAKING BUG: resetting phase 1 while still waiting to show phase end UI");
		}
		
		if (mState == State.Success || mState == State.FadeOut || mState == State.WaitingToSucceed)
		{
			return;
		}
		
		// reset states
		HudManager.Instance.HidePhase1EndScreen ();
		mState = State.Gameplay;
		mTimer = 0.0f;
		if (laser) {
			laser.ResetBeats();
		}
		
		mNumCollectedMolecules = 0;
		HudManager.Instance.numMolecules = 0;
		
		GameManager.Instance.score.Reset ();
	}
	
	void FinishLoading()
	{
		// OnFadeDone hands this to StartLoadingScene as the callback, and it lets the loaded scene
		// activate with the memory fade-in time.
		GameManager.Instance.AllowSceneActivation(true, kMemoryFadeInSec);
	}
	
	void OnFadeDone() {
		// It unsubscribes first so one fade triggers one load.
		HudManager.Instance.transition.OnDone -= OnFadeDone;
		
		string levelName = memories[GameManager.Instance.memoryIndex].levelName;
		int levelIndex = GameManager.Instance.levelIndex;
		int memoryIndex = GameManager.Instance.memoryIndex;
		
    	Debug.Log("memory activated!  loading " + levelName + "(" + (levelIndex+1) + "-" + (memoryIndex+1) + ")");
		
		// cue up the 2nd memory music (from the 1st memory)
		MusicManager.Instance.CueMemoryMusic(levelIndex+1, memoryIndex+1);
		
		GameManager.Instance.StartLoadingScene(levelName, FinishLoading);
    	GameManager.Instance.RecordCheckpoint(levelName);
	}

	void Update () {
		// While paused, mTimer stops too, so every state delay pauses with the game.
		if (GameManager.Instance.paused)
			return;
		
		// Music is started on the first unpaused frame instead of in Awake.
		if (!musicStarted) {
			MusicManager.Instance.SetCurrentMusic();
			musicStarted = true;
		}

		mTimer += Time.deltaTime;
		
		// after last beat
		if (mState == State.WaitingToDetermineSuccess && mTimer > kLastMoleculeDelaySec)
		{
			DetermineSuccess();
		}
		else if (mState == State.WaitingToSucceed && mTimer >= kEndOfPhaseDelaySec)
		{
			ShowSuccessScreen();
		}
		else if (mState == State.WaitingToFail && mTimer >= kEndOfPhaseDelaySec)
		{
			ShowFailureScreen();
		}
		else if (mState == State.Success && mTimer > kSuccessScreenSec)
		{
			ModalRoundRobin rr = SFXManager.Instance.GetModalSFX(SFX.kPhaseTransition);
			rr.Play(false);
			
			HudManager.Instance.HidePhase1EndScreen ();
			
			// OnFadeDone is subscribed before the transition starts so its completion is not
			// missed. Switching to FadeOut keeps this branch from running again.
			HudManager.Instance.transition.OnDone += OnFadeDone;
			HudManager.Instance.StartSceneTransition(kFadeOutSec);
			
			mState = State.FadeOut;
		}
		else if (mState == State.Failure) {
			CameraPathAnimator anim = laser.GetPathAnimator();
			float timeLeft = anim.GetTimeRemaining();
			
			// This runs every frame in Failure once the path animator reports less than 2
			// remaining, until the loop calls Reset.
			if (timeLeft < 2.0f) {
				HudManager.Instance.ShowStartCountdownStuff();
			}
		}
	}
	
	void CheckCollectionAchievements(Molecule m, bool wasPerfect)
	{
		// Any molecule that is neither MoleculeDrag nor MoleculeHold counts as a grab.
		bool isGrabbing = !(m is MoleculeDrag || m is MoleculeHold);
		
		if (wasPerfect && isGrabbing)
		{
			Game.UnlockAchievement(Game.AchievementIndex.PerfectGrabMolecule);
		}
	}
	
	HudManager.TimingLabel GetTimingLabel(int frameDelta)
	{
		FrameTimingRank ftr = GetFrameTimingRankForFrameDelta(frameDelta);
		
		switch (ftr)
		{
			case FrameTimingRank.FTR_PERFECT:
				return HudManager.TimingLabel.Perfect;
			case FrameTimingRank.FTR_GREAT:
				return HudManager.TimingLabel.Great;
			case FrameTimingRank.FTR_GOOD:
				return HudManager.TimingLabel.Good;
		}
		
		// FTR_OUT_OF_RANGE falls through to None.
		return HudManager.TimingLabel.None;
	}
	void DetermineSuccess()
	{
		// Meeting the requirement exactly passes. With 12 required, 12 collected leads to
		// WaitingToSucceed and 11 leads to WaitingToFail.
		int required = laser.activeLayout.GetRequiredBeatsToAdvance();
		
		Debug.Log("passed last molecule; " + mNumCollectedMolecules + " / " + required);
		
		// determine failure
		if (mNumCollectedMolecules >= required)
		{
			mState = State.WaitingToSucceed;
		}
		else
		{
			mState = State.WaitingToFail;
		}
		// Resetting the timer makes kEndOfPhaseDelaySec count from this decision.
		mTimer = 0.0f;
	}
	public void OnMoleculeCollected(Molecule molecule, int frameDelta)
	{
		// Collections are ignored once the outcome is decided.
		if (!isPlayable)
			return;
		
		/* update score */
		// frameDelta: 3 frames = 3 points off of 10
		Score score = GameManager.Instance.score;
		// Points fall by one per frame of error, with a floor of one. A delta of 3 gives 7 points,
		// and a delta of -12 gives 1.
		int points = Mathf.Max(1, 10 - Mathf.Abs(frameDelta));
		mNumCollectedMolecules++;
		score.numMoleculesHit++;
		score.IncreaseChain();
		score.IncreaseScore(points);
		// The Max guard avoids dividing by zero when nothing is required. Progress can exceed 1
		// once more than the required count is collected.
		score.progress = (float)mNumCollectedMolecules / Mathf.Max(1, laser.activeLayout.GetRequiredBeatsToAdvance());
		
		// we need to know this for time trials if the player replays the level
		MemorySaveData memorySaveData = SaveData.Current.GetActiveMemory();
		
		// This saved best only ever rises.
		if (mNumCollectedMolecules > memorySaveData.maxMoleculesCollected)
			memorySaveData.maxMoleculesCollected = mNumCollectedMolecules;
		
		// after 2 beats, get rid of the grab hidden guide
		if (mNumCollectedMolecules > 2 && !haveHiddenGrabGuide) {
			haveHiddenGrabGuide = true;
		}
				
		// state, UI, etc
		if (molecule == mLastMolecule) {
			mState = State.WaitingToDetermineSuccess;
			mTimer = 0.0f;
		}
		
		HudManager.TimingLabel timing = GetTimingLabel(frameDelta);
		
		HudManager.Instance.numMolecules = mNumCollectedMolecules;
		// A label is created even for None, but no effect is emitted for it.
		HudManager.proxy.CreateTimingLabel(molecule.transform, timing);
		
		if (timing == HudManager.TimingLabel.Good)
			EffectsUIManager.Instance.goodTiming.Emit(true);

		else if (timing == HudManager.TimingLabel.Great)
			EffectsUIManager.Instance.greatTiming.Emit(true);

		else if (timing == HudManager.TimingLabel.Perfect)
			EffectsUIManager.Instance.perfectTiming.Emit(true);
		
		
		// achievements
		CheckCollectionAchievements(molecule, timing == HudManager.TimingLabel.Perfect);
	}
	
	public void OnMoleculeMissed(Molecule m)
	{
		// Unlike collection, a miss breaks the chain in any state.
		GameManager.Instance.score.BreakChain();
		
		if (m == mLastMolecule) {
			mState = State.WaitingToDetermineSuccess;
			mTimer = 0.0f;
		}
	}
	
	void ShowSuccessScreen()
	{
		HudManager.Instance.ShowPhase1SuccessScreen ();
		mState = State.Success;
		mTimer = 0.0f;
	}
	void ShowFailureScreen()
	{
		HudManager.Instance.ShowPhase1FailureScreen ();
		mState = State.Failure;
		mTimer = 0.0f;
	}
	
	void OnValidate ()
	{
		// In the editor this fills an empty slot with the first CollectLaser found in the scene.
		if (!laser)
			laser = GameObject.FindObjectOfType(typeof(CollectLaser)) as CollectLaser;
	}
	
	public FrameTimingRank GetFrameTimingRankForFrameDelta(int delta)
	{
		int absOffset = Mathf.Abs(delta);
		
		
		// success
		if (absOffset <= perfectScoreMaxFrame)
		{
			return FrameTimingRank.FTR_PERFECT;
		}
		
		if (absOffset <= greatScoreMaxFrame)
		{
			return FrameTimingRank.FTR_GREAT;
		}
		
		if (absOffset <= goodScoreWindow)
		{
			return FrameTimingRank.FTR_GOOD;
		}
		
		return FrameTimingRank.FTR_OUT_OF_RANGE;
	}
}
