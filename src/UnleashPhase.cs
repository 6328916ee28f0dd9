/*
 * Runs a draining phase. Each NotifyOfActivity call banks points at maxScore/drainTime per second
 * and drains score progress at 1/drainTime per second, so about drainTime seconds of activity
 * empties progress. Update pays banked whole points into the score, up to maxScore in total, and
 * shows gains as floating "+N" labels limited by minDisplayScore and minDisplaySec. StopPhase
 * plays a sound, starts a delayed achievement when at least 100000 points were scored since
 * StartPhase, and starts the end game.
 */
using UnityEngine;
using System.Collections;

public class UnleashPhase : PhaseManager {
	public int maxScore = 5000;
	public float drainTime = 10f;
	public int minDisplayScore = 1;
	public float minDisplaySec = 0.1f;

	[Range(0, 1)]
	public float editorOnlyHealthOverride;

	private bool scoreLeftness = true;
	private int pointsGiven = 0;
	private float pointsToGive = 0;
	private int lastDisplayScore;
	private float scoreIncreaseRate;
	private float progressReductionRate;
	private float lastDisplayTimer;

	private int mStartScore;
	private int palpatineCoolDown;

	public override void StartPhase() {
		if(!enabled) {
			return;
		}

		base.StartPhase();
		Debug.Log("starting unleash of memory " + GameManager.Instance.memoryIndex);
		// With the defaults, this is 500 points and 0.1 progress per second of activity.
		scoreIncreaseRate = maxScore / drainTime;
		progressReductionRate = 1f / drainTime;

		Score score = GameManager.Instance.score;
		lastDisplayScore = score.value;
		lastDisplayTimer = 0f;
		// Baseline used by StopPhase to measure what was scored during this phase.
		mStartScore = score.value;

        Xbone.SetPresence("richPresPhase4");
    }

    IEnumerator DelayedUnlockScoreAchievement() {
        yield return new WaitForSeconds(kEndOfLevelAchievementDelay);
        Game.UnlockAchievement(Game.AchievementIndex.Unleash100k);
    }

    public override void StopPhase() {
		if(!IsPhaseActive()) {
			return;
		}

		ModalRoundRobin sfx = SFXManager.Instance.GetModalSFX(SFX.kDeathStar);
		if(sfx != null && !sfx.isPlaying) {
			sfx.Play(false);
		}

		Debug.Log("stopping unleash of memory " + GameManager.Instance.memoryIndex);

		var scored_this_level = GameManager.Instance.score.value - mStartScore;
		if (scored_this_level >= 100000) {
            StartCoroutine(DelayedUnlockScoreAchievement());
		}

		StopFinalPhase();

        CameraPathAnimator camPathAnim = CameraPathAnimator.FindActiveAnimatorForObject(Camera.main.transform);

        StartEndGame(camPathAnim);
	}

	private void UpdateScoreDisplay() {
		Score score = GameManager.Instance.score;
		int delta = score.value - lastDisplayScore;
		// Both conditions must hold, and the timer only advances on frames that show no label.
		if(delta >= minDisplayScore && lastDisplayTimer >= minDisplaySec) {
			string display = "+" + delta;
			HudManager.proxy.CreateNucleusScore(display, scoreLeftness);
			lastDisplayScore = score.value;
			lastDisplayTimer = 0f;
		} else {
			lastDisplayTimer += Time.deltaTime;
		}
	}

	private void Update() {
		if(GameManager.Instance.paused || !IsPhaseActive()) {
			return;
		}

		if(!MathUtil.AreEqual(pointsToGive, 0f) && pointsGiven < maxScore) {
			Score score = GameManager.Instance.score;

			// Only whole points are paid; 7.6 banked pays 7 and keeps 0.6 for later frames.
			// pointsGiven counts base points, before Score applies its chain multiplier.
			int pointsToAdd = (int)Mathf.Floor(pointsToGive);
			if(pointsGiven + pointsToAdd > maxScore) {
				pointsToAdd = maxScore - pointsGiven;
			}

			score.IncreaseScore(pointsToAdd);
			pointsToGive -= pointsToAdd;
			pointsGiven += pointsToAdd;
		}

		UpdateScoreDisplay();

		// Counts Update frames, so the sound in NotifyOfActivity can restart at most once every
		// three frames.
		if(palpatineCoolDown > 0) {
			palpatineCoolDown--;
		}
	}

	public bool IsListeningForActivity() {
		return !MathUtil.AreEqual(GameManager.Instance.score.progress, 0f);
	}

	public void NotifyOfActivity() {
		Score score = GameManager.Instance.score;
		pointsToGive += scoreIncreaseRate * Time.deltaTime;
		// Progress floors at 0, which turns IsListeningForActivity false.
		score.progress = Mathf.Max(0f, score.progress - progressReductionRate * Time.deltaTime);

		if(palpatineCoolDown == 0) {
			ModalRoundRobin sfx = SFXManager.Instance.GetModalSFX(SFX.kPalpatineWiggle);
			sfx.Play(true);
			palpatineCoolDown = 3; /* hard-coded animation framerate */
		}
	}
}
