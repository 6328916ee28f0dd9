/*
 * Base component for a game phase. A phase becomes active by placing itself in
 * GameManager.Instance.phaseManager and raising the static OnPhaseStarted event; ending it clears
 * that slot and raises OnPhaseStopped. While the phase is active, metronome measure and beat
 * events fire controller vibration bursts and reload the counters that DrawMetronomeDebugGUI
 * fades. Start collects all Beat objects in the scene and deactivates them, and CountdownBeats
 * then activates them and counts them down as the current frame approaches each beat's frame.
 * StopFinalPhase records the run into save data, posts a new best score to the leaderboard,
 * schedules the achievement checks and reports progress before the shared phase-end steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhaseManager : MonoBehaviour
{
	public static event System.Action<PhaseManager> OnPhaseStarted;
	public static event System.Action<PhaseManager> OnPhaseStopped;

	protected MusicManager musicMan;
	protected Metronome metronome;

	/// <summary>
	/// Each *Count is the length of a debug flash, and each *CountDown is how many
	/// DrawMetronomeDebugGUI calls remain in it. The metronome handlers reload the measure and beat
	/// countdowns; DrawMetronomeDebugGUI reloads the eighth countdown itself.
	/// </summary>
	float measureCount;
	float measureCountDown;
	float beatCount;
	float beatCountDown;
	int numBeats;
    protected int totalBeatCount;
	float eighthCount;
	float eighthCountDown;

	Beat[] beats;
	/// <summary>
	/// GetBeatsBetweenFrames reuses this list on every call instead of building a new list.
	/// </summary>
	List<Beat> scratchBeatList = new List<Beat>(32);

    protected const float kEndOfLevelAchievementDelay = 11f;

	[Range(0f, 4f)]
	public float debugStartProgress = 1f;

	protected void Awake() {
		Debug.Log(GetType().Name + ": Awake!");

		musicMan = MusicManager.Instance;
		metronome = Metronome.Instance;

		measureCount = 32;
		measureCountDown = 0;
		beatCount = 16;
		beatCountDown = 0;
		numBeats = 0;
		eighthCount = 8;
		eighthCountDown = 0;

        // Stays -1 unless something else assigns it; totalBeats exposes it.
        totalBeatCount = -1;
	}

	protected void Start () {
		// The metronome events are static, so OnDisable must unsubscribe from them.
		Metronome.OnMeasure += HandleOnMeasure;
		Metronome.OnBeat += HandleOnBeat;

		// The beats are collected once, so Beat objects created later are not included.
		beats = FindObjectsOfType<Beat>();
		for (int i = 0; i < beats.Length; i++) {
			beats[i].Deactivate();
		}
	}

	protected void OnDisable() {
		Metronome.OnMeasure -= HandleOnMeasure;
		Metronome.OnBeat -= HandleOnBeat;
		// IsPhaseActive reads GameManager.Instance, so that instance is checked for null first.
		if (GameManager.Instance != null && IsPhaseActive()) {
			StopPhase();
		}
	}

	bool IsDualshock(atrophy.Gamepad gamepad) {
		return gamepad != null && (gamepad.type == atrophy.Gamepad.Type.Dualshock3 || gamepad.type == atrophy.Gamepad.Type.Dualshock4);
	}

	/// <summary>
	/// Motor 1 gets the short beat bursts and motor 0 the longer measure bursts.
	/// </summary>
	int smallMotorIndex {
		get {
			return 1;
		}
	}

	int largeMotorIndex {
		get {
			return 1 - smallMotorIndex;
		}
	}

	void HandleOnMeasure() {
		// UnleashPhase instances do not vibrate, but the countdown below is still reset for them.
		if (Game.isController && this.IsPhaseActive() && !(this is UnleashPhase)) {
			InputManager.Instance.vibration[largeMotorIndex].PlayBurst(1f, 0.2f);
		}
		measureCountDown = measureCount;
	}

	void HandleOnBeat() {
		if (Game.isController && this.IsPhaseActive() && !(this is UnleashPhase)) {
			InputManager.Instance.vibration[smallMotorIndex].PlayBurst(0.75f, 0.1f);
		}
		beatCountDown = beatCount;
		numBeats++;
	}

	public bool IsPhaseActive() {
		// Only one phase is active at a time: whichever phase last took the slot.
		return GameManager.Instance.phaseManager == this;
	}

	public virtual void StartPhase() {
        // A disabled component cannot become the active phase.
        if (!enabled) return;

		// Taking the slot replaces any previous phase without calling that phase's StopPhase.
		GameManager.Instance.phaseManager = this;
		if (OnPhaseStarted != null) OnPhaseStarted(this);
	}

	void DoThePhaseEndStuff() {
        // Outside consoles, save data is written at every phase end. On consoles, it is written
        // only in StopFinalPhase.
        if (!Game.isConsole) {
            SaveData.Current.Save(false, false);
        }

		GameManager.Instance.phaseManager = null;
		if (OnPhaseStopped != null) OnPhaseStopped(this);
	}

	public virtual void StopPhase() {
		Debug.Log(GetType().Name + ".StopPhase");
		// End handling runs only when this phase is the active one.
		if (IsPhaseActive()) {
			DoThePhaseEndStuff();
		}            
	}

	/// <summary>
	/// Unlike StopPhase, this runs the end handling without checking whether this phase is the
	/// active one.
	/// </summary>
	protected void StopFinalPhase() {
		// Save data
		Score score = GameManager.Instance.score;

        var active_memory = SaveData.Current.GetActiveMemory();
        active_memory.completed = true;

        // Each stored stat keeps the best value across runs, and the perfected flag is only ever
        // set, never cleared.
        if (score.perfectMemory) {
            active_memory.perfected = true;
        }
        if (score.numMoleculesHit > active_memory.maxMoleculesCollected) {
            active_memory.maxMoleculesCollected = score.numMoleculesHit;
        }
        if (score.numGatesHit > active_memory.maxGatesHit) {
            active_memory.maxGatesHit = score.numGatesHit;
        }
        if (score.percent > active_memory.maxPercent) {
            active_memory.maxPercent = score.percent;
        }
        if (score.value > (int)active_memory.maxScore) {
            active_memory.maxScore = (ulong)score.value;

            // A leaderboard score is posted only when it beats the stored best.
            PostScoreToLeaderboard(score.value);
        }

        Debug.Log("finished memory with score " + score.value + ", " + score.percent + "%, " + score.numStars + " stars");

		// We do not want to play an intro movie when the memory is completed, even if not all of them
		// are completed.
		GameOptions.introMovie = false;

        // This runs after completed is set on the active memory.
        CheckCompletionAchievements();

        // Xbone native progress and statistics updates.
        Xbone.MemoryComplete((uint)score.value, (uint)score.chainCounter);
        Xbone.GameProgress(SaveData.Current.completionPercentage);

        // Called on level completion.
        Xbone.SectionEnd(Xbone.ExitStatus.Success);
        Xbone.SessionEnd(Xbone.ExitStatus.Success);

        if (Game.isConsole) {
            // The console save comes after the progress calls and before the shared end handling.
            SaveData.Current.Save(false, true);
        }

		DoThePhaseEndStuff();
	}

    void PostScoreToLeaderboard(int score) {
        if (Game.primaryUser == null) return;
                
        var user = Game.primaryUser;
        var lb = Game.GetActiveMemoryLeaderboard();
        if (user != null && lb != null) {
            lb.PostScoreAsync(user, (atrophy.Leaderboard.Score)score);
        }
    }

    /// <summary>
    /// Thresholds are 1, 4, 8 and 12 memories, and each check unlocks all lower tiers too; for
    /// example, 5 completed memories unlock the 1-memory and 4-memory achievements. If this
    /// GameObject is deactivated or destroyed during the wait, the unlocks do not happen.
    /// </summary>
    System.Collections.IEnumerator DelayedCheckAchievements(int numCompletedMemories) {
        // Give a literal delay before checking for achievements, so that we time them correctly after
        // the end of level boss splash.
        yield return new WaitForSeconds(kEndOfLevelAchievementDelay);

        if (numCompletedMemories >= 1)
        {
            Game.UnlockAchievement(Game.AchievementIndex.Uncover1Memory);
        }
        if (numCompletedMemories >= 4)
        {
            Game.UnlockAchievement(Game.AchievementIndex.Uncover4Memories);
        }
        if (numCompletedMemories >= 8)
        {
            Game.UnlockAchievement(Game.AchievementIndex.Uncover8Memories);
        }
        if (numCompletedMemories >= 12)
        {
            Game.UnlockAchievement(Game.AchievementIndex.Uncover12Memories);
        }
    }

    void CheckCompletionAchievements()
    {
        int numCompletedMemories = SaveData.Current.numMemoriesCompleted;
        Score score = GameManager.Instance.score;
        Debug.Log("completed " + numCompletedMemories + " memories; perfect? " + score.perfectMemory + "; final score " + score.value);

        // See comments in DelayedCheckAchievements().
        StartCoroutine(DelayedCheckAchievements(numCompletedMemories));
    }

	void OnCameraPathReached(CameraPathAnimator anim, float pct) {
		HudManager.Instance.ShowLevelEnd();
	}

	protected void StartEndGame(CameraPathAnimator anim) {
		if (anim) {
			// tFinal lies 1/duration short of the end of the path; for example, a duration of 20
			// gives 0.95.
			float tFinal = 1f - 1f / anim.GetPathDuration();

			// If the camera is already past that point, the level end is shown at once instead of
			// waiting for the callback.
			if (anim.percentage < tFinal) {
				anim.AddCallback(tFinal, OnCameraPathReached);
			}
			else {
				OnCameraPathReached(anim, tFinal);
			}
		}
		else {
			OnCameraPathReached(null, 1f);
		}
	}

	public void DSPLowPassOn() {
		// Only the first listener found is changed, and a listener without the filter is ignored
		// without any message.
		var listeners = FindObjectsOfType<AudioListener>();
		if (listeners.Length == 0) {
			Debug.LogError("PhaseManager: DSPLowPassOn() - there are no Audio Listeners in the scene - aborting");
			return;
		}
		if (listeners.Length > 1) {
			Debug.LogError("PhaseManager: DSPLowPassOn() - there is more than one Audio Listener in the scene - that shouldn't happen");
		}
		AudioListener listener = listeners[0];
		GameObject player = listener.gameObject;

		// turn on the low-pass filter
		AudioLowPassFilter my_filter = player.GetComponent<AudioLowPassFilter>();
		if (my_filter != null){
			my_filter.enabled = true;
		}
	}

	public void DSPLowPassOff() {
		var listeners = FindObjectsOfType<AudioListener>();
		if (listeners.Length == 0) {
			Debug.LogError("PhaseManager: DSPLowPassOff() - there are no Audio Listeners in the scene - aborting");
			return;
		}
		if (listeners.Length > 1) {
			Debug.LogError("PhaseManager: DSPLowPassOff() - there is more than one Audio Listener in the scene - that shouldn't happen");
		}
		AudioListener listener = listeners[0];
		GameObject player = listener.gameObject;

		// turn off the low-pass filter
		AudioLowPassFilter my_filter = player.GetComponent<AudioLowPassFilter>();
		if (my_filter != null){
			my_filter.enabled = false;
		}
	}

	public void PlaySFXRushing() {
		ModalRoundRobin rr = SFXManager.Instance.GetModalSFX(SFX.kHighVelocity);
		rr.Play(false);
	}

    public void PlaySFXMemoryEcho()
    {
        ModalRoundRobin rr = SFXManager.Instance.GetModalSFX(SFX.kMemoryEcho);
        rr.Play(false);
        // The memory echo also ends the music.
        MusicManager.Instance.FinishMusic();
    }

    protected void DrawMetronomeDebugGUI() {
		if (!GameOptions.debugDrawMetronome || !metronome) return;

		if (measureCountDown >= 0) {
			Color c = GUI.color;
			// At a reload the alpha is 1, and it fades out quadratically over count calls. With
			// measureCount at 32, after 16 calls a is 0.5 and the shown alpha is 0.75.
			float a = 1 - measureCountDown / measureCount;
			a = 1f - a*a;
			GUI.color = new Color(a, 0, 0, a);
			GUI.Button(new Rect(10, 30, 32, 20), "m");
			GUI.color = c;
			measureCountDown--;
		}
		if (beatCountDown >= 0) {
			Color c = GUI.color;
			float a = 1 - beatCountDown / beatCount;
			a = 1f - a*a;
			GUI.color = new Color(0, a, 0, a);
			GUI.Button(new Rect(60, 30, 32, 20), "b");
			GUI.color = new Color(0, 1, 0, 1);
			GUI.Label(new Rect(32+60, 30, 30, 20), numBeats.ToString());
			GUI.color = c;
			beatCountDown--;
		}
		// The eighth flash fires only on eighth beats that are not also full beats.
		if (metronome.eighthBeat && !metronome.beat) {
			eighthCountDown = eighthCount;
		}
		if (eighthCountDown >= 0) {
			Color c = GUI.color;
			float a = 1 - eighthCountDown / eighthCount;
			a = 1f - a*a;
			GUI.color = new Color(0, 0, a, a);
			GUI.Button(new Rect(110, 30, 32, 20), "8");
			GUI.color = c;
			eighthCountDown--;
		}
	}
	
	public Beat[] GetAllBeats() {
		return beats;
	}

	public Beat[] GetBeatsBetweenFrames(int minFrame, int maxFrame) {
		scratchBeatList.Clear();
		for (int i = 0; i < beats.Length; i++) {
			Beat beat = beats[i];
			// Both bounds are inclusive, and destroyed beats fail the Unity object check and are
			// skipped.
			if (beat && beat.frame >= minFrame && beat.frame <= maxFrame) {
				scratchBeatList.Add(beat);
			}
		}
		// Each call returns a new array.
		return scratchBeatList.ToArray();
	}

    private const int BEAT_COUNTDOWN_FRAME_MAX = 64;
    private const int BEAT_ACTIVATION_WARMUP_FRAMES = 2;

	public void CountdownBeats(int curFrame) {
		// The window covers curFrame up to curFrame + 66.
		int maxFrame = curFrame + BEAT_COUNTDOWN_FRAME_MAX + BEAT_ACTIVATION_WARMUP_FRAMES;
		foreach (Beat beat in GetBeatsBetweenFrames(curFrame, maxFrame)) {
			int frameDist = beat.frame - curFrame;
			// Beats up to 16, 32, 48 and 64 frames ahead get countdowns 1, 2, 3 and 4; for
			// example, a beat 40 frames ahead gets 3. A beat is activated here only while it is 65
			// or 66 frames ahead, so beats first seen closer than that get countdowns without
			// being activated here.
			if (frameDist <= 16) {
				beat.Countdown(1);
			}
			else if (frameDist <= 32) {
				beat.Countdown(2);
			}
			else if (frameDist <= 48) {
				beat.Countdown(3);
			}
			else if (frameDist <= BEAT_COUNTDOWN_FRAME_MAX) {
				beat.Countdown(4);
			}
			else if (!beat.IsActive()) {
				beat.Activate();
			}
		}
	}

    public int totalBeats {
        get {
            return totalBeatCount;
        }
    }
}
