/*
 * Tracks score, chain, progress and percent of the target score for one run, mirroring each change
 * to HudManager through property setters. The chain grows only after kChainDelay calls following a
 * reset or break. Each IncreaseScore call multiplies its base by the chain clamped to 1..40.
 * RecordCheckpoint stores the score so ResetToCheckpoint can restore it with full progress.
 */
using UnityEngine;

public class Score {
    private const int kChainDelay = 5;

    private int mScore;

    private int mChainDelay;
    private int mChainCounter;

    private float mProgress;

    private float mPercent;
    public int numStars { get { return GetNumStars(mPercent); } }
    public int numMoleculesHit = 0;
    public int numGatesHit = 0;
    public bool perfectMemory;

    private int mCheckpointScore;

    public int value {
        get { return mScore; }
        private set {
            mScore = value;
            HudManager.Instance.score = value;
        }
    }

    public int scoreMultiplier {
        // A chain of 0 still scores at 1x, and a chain of 50 scores at 40x.
        get { return Mathf.Clamp(mChainCounter, 1, 40); }
    }

    public int chainCounter {
        get { return mChainCounter; }
        private set {
            mChainCounter = value;
            // The HUD receives the clamped multiplier, not the raw chain count.
            HudManager.Instance.chainCounter = scoreMultiplier;
        }
    }

    public float progress {
        get { return mProgress; }
        set {
            // since progress is granular and therefore can go past 100%, we need to clamp it
            mProgress = Mathf.Min(1f, value); // sometimes we can go slightly over 100%
            // mProgress is capped only above, so a negative value is stored as is; only the HUD
            // copy is clamped at 0.
            HudManager.Instance.totalProgress = Mathf.Clamp01(mProgress);
        }
    }

    public float percent {
        get { return mPercent; }
        set { 
            mPercent = Mathf.Clamp01(value);
            HudManager.Instance.percent = (int)(100f * mPercent);
        HudManager.Instance.numStars = numStars;
        }
    }

    public void Reset() {
        value = 0;
        mChainDelay = kChainDelay;
        chainCounter = 0;
        progress = 0f;
        percent = 0f;
        numMoleculesHit = 0;
        numGatesHit = 0;
        perfectMemory = true;
        HudManager.Instance.SyncProgress();
    }

    public void ResetToCheckpoint() {
        Reset();
        // Reset has already cleared the chain and set perfectMemory, so only the score, percent
        // and progress come back.
        value = mCheckpointScore;
        percent = (float)value / Mathf.Max(1f, DesignData.GetTargetScore());
        progress = 1f;
        HudManager.Instance.SyncProgress();
    }

    public void IncreaseChain() {
        // The first five calls after a reset or break only count down; the sixth starts the chain
        // at 1.
        if(mChainDelay > 0) {
            mChainDelay--;
            return;
        }

        chainCounter++;

        MemorySaveData activeMemory = SaveData.Current.GetActiveMemory();
        if (chainCounter > activeMemory.maxChain) {
            activeMemory.maxChain = chainCounter;
        }
        
        // These fire only on the increment that reaches exactly 25 or 100.
        if (chainCounter == 25) {
            Game.UnlockAchievement(Game.AchievementIndex.Chain25Things);
        }

        if (chainCounter == 100) {
            Game.UnlockAchievement(Game.AchievementIndex.Chain100Things);
        }
        
    }
    public void BreakChain() {
        chainCounter = 0;
        mChainDelay = kChainDelay;
        perfectMemory = false;
    }

    public void IncreaseScore(int baseScore) {
        value += baseScore * scoreMultiplier;
        // The divisor is at least 1, so a zero target cannot divide by zero; 4000 of a 5000 target
        // gives 0.8, which is three stars.
        percent = (float)value / Mathf.Max(1f, DesignData.GetTargetScore());
    }

    /// <summary>
    /// A value exactly on a boundary counts toward the higher tier; for example, 0.6 gives two
    /// stars.
    /// </summary>
    public static int GetNumStars(float percent) {
        if(percent >= 0.8f) { 
            return 3;
        } else if(percent >= 0.6f) {
            return 2;
        } else if(percent >= 0.3f) {
            return 1;
        } else {
            return 0;
        }
    }

    public void RecordCheckpoint() {
        mCheckpointScore = value;
    }
}
