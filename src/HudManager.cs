/*
 * Holds the gameplay HUD's state, such as score, chain, stars, molecule counts, percent and a
 * smoothed progress meter, and pushes each change to the static GameplayUI proxy whenever one is
 * assigned. Progress is split into a target, set through totalProgress, and a displayed value that
 * Update moves toward the target every frame and sends to the proxy. Rising past meter thresholds
 * triggers modal sound effects and music row changes. The instance must be the singleton made by
 * CreateSingletonIfNecessary; Start and OnDestroy throw otherwise. It also drives the transition
 * overlay, hides and restores the HUD root, toggles the phase-1 end screens and, in debug builds,
 * draws an averaged FPS readout.
 */
using UnityEngine;
using System.Collections;

public class HudManager : MonoBehaviour
{
    public enum TimingLabel
    {
        Good,
        Great,
        Perfect,
        None
    }

    static HudManager sInstance;
    /// <summary>
    /// Every push is guarded by Unity's object check, so while no proxy is set, values are only
    /// stored and are not re-sent later, except progress, which Update sends every frame.
    /// </summary>
    public static GameplayUI proxy;

    TransitionOverlay mTransition;
    float[] fpsList;
    int fpsIndex = 0;

    int mScore;
    int mChain;
    int mNumStars;
    int mNumMolecules;
    int mTotalMolecules;
    int mPercent;
    ChaseFloat mProgress;
    UIRoot hiddenRoot; //!< killed HUD

    public static HudManager Instance { get { return sInstance; } }

    /// <summary>
    /// If a singleton already exists, the call does nothing, even with a different GameObject.
    /// </summary>
    public static void CreateSingletonIfNecessary(GameObject go)
    {
        if (sInstance == null) sInstance = go.AddComponent<HudManager>();
    }

    public TransitionOverlay transition { get { return mTransition; } }

    public int score
    {
        get { return mScore; }
        // Score, chain and molecule setters push on every assignment, while numStars and percent
        // skip values equal to the current one.
        set { mScore = value; if (proxy) proxy.SetScore(value); }
    }

    public int chainCounter
    {
        get { return mChain; }
        set { mChain = value; if (proxy) proxy.SetChain(value); }
    }

    public int numStars
    {
        get { return mNumStars; }
        set
        {
            if (mNumStars == value) return;
            mNumStars = value;
            if (proxy) proxy.SetStars(value);
        }
    }

    public int numMolecules
    {
        get { return mNumMolecules; }
        set { mNumMolecules = value; if (proxy) proxy.SetNumMoleclues(value); }
    }

    public int totalMolecules
    {
        get { return mTotalMolecules; }
        set { mTotalMolecules = value; if (proxy) proxy.SetTotalMolecules(value); }
    }
    
    public int percent
    {
        get { return mPercent; }
        set
        {
            if (mPercent == value) return;
            mPercent = value;
            if (proxy) proxy.SetPercent(value);
        }
    }

    public float totalProgress
    {
        get { return mProgress.value; }
        // The check runs before the target changes, so it compares the old target with the new raw
        // value. The stored target is clamped at 0, but the check sees the unclamped value.
        set { MeterSFXCheck(value); mProgress.target = Mathf.Max(0f, value); }
    }

    public void SyncProgress()
    {
        // Snaps the displayed value to the target at once, skipping the chase, and pushes it.
        mProgress.value = mProgress.target;
        if (proxy) proxy.SetProgress(mProgress.value);
    }
    
    void MeterSFXCheck(float value)
    {
        // Meter feedback is skipped entirely during AssemblyPhase.
        if (GameManager.Instance.phaseManager is AssemblyPhase) return;
        
        // The else-if chain fires at most one tier for each assignment, and only when rising. For
        // example, a jump from 0.3 to 0.9 matches the first branch (0.4, row 1), so the 0.6 and
        // 0.8 tiers are skipped.
        if (mProgress.target < 0.4f && value >= 0.4f)
        {
            Debug.Log("======== MEGA =================");
            SFXManager.Instance.GetModalSFX(SFX.kMeterUp).PlayModal(1, true);
            
            MusicInterface track = MusicManager.Instance.currentTrack;
            MusicObject musicTrack = (track as MusicObject);
            if (musicTrack != null)	musicTrack.setRow(1);      
        }

        else if (mProgress.target < 0.6f && value >= 0.6f)
        {
            Debug.Log("======== SUPER =================");
            SFXManager.Instance.GetModalSFX(SFX.kMeterUp).PlayModal(2, true);
            
            MusicInterface track = MusicManager.Instance.currentTrack;
            MusicObject musicTrack = (track as MusicObject);
            if (musicTrack != null)	musicTrack.setRow(2);      
        }

        else if (mProgress.target < 0.8f && value >= 0.8f)
        {
            Debug.Log("======== ULTRA =================");
            SFXManager.Instance.GetModalSFX(SFX.kMeterUp).PlayModal(3, true);

            MusicInterface track = MusicManager.Instance.currentTrack;
            MusicObject musicTrack = (track as MusicObject);
            if (musicTrack != null)	musicTrack.setRow(3);      
        }

        else if (mProgress.target < 1f && value >= 1f)
        {
            Debug.Log("======== EXTRA =================");
            SFXManager.Instance.GetModalSFX(SFX.kMeterUp).PlayModal(4, true);

            MusicInterface track = MusicManager.Instance.currentTrack;
            MusicObject musicTrack = (track as MusicObject);
            if (musicTrack != null)	musicTrack.setRow(4);      
        }
    }

    /// <summary>
    /// Samples once per frame at end of frame. The value from timer.Update() is used as the frame's
    /// duration, and 1/elapsed is written into a 10-slot ring that wraps through fpsIndex.
    /// </summary>
    IEnumerator UpdateFps()
    {
        SystemTimer timer = new SystemTimer();
        while (true)
        {
            yield return new WaitForEndOfFrame();
            
            float elapsed = timer.Update();
            fpsList[fpsIndex] = 1f/elapsed;
            fpsIndex = (fpsIndex+1) % fpsList.Length;
        }
    }

    void Awake()
    {
        // Needs GameManager.Instance and its overlay to exist already, because AddComponent runs
        // Awake straight away.
        mTransition = GameManager.Instance.overlay.gameObject.GetComponent<TransitionOverlay>();
        fpsList = new float[10];
        for (int i = 0; i < fpsList.Length; i++)
            fpsList[i] = 0f;
        mProgress = new ChaseFloat();
        mProgress.maxSpeed = 0.25f; //stay away from the limit for power bar readability
    }

    void Start()
    {
        if (this != sInstance) throw new UnityException("not singleton");
        // Keeps the HUD alive across scene loads.
        DontDestroyOnLoad(transform.gameObject);
        StartCoroutine(UpdateFps());
    }

    void OnDestroy()
    {
        if (this != sInstance) throw new UnityException("not singleton");
        sInstance = null;
    }

    void Update()
    {
        mProgress.Update(Time.deltaTime);
        if (proxy) proxy.SetProgress(mProgress.value);
    }

    /// <summary>
    /// Averages all 10 slots, including ones not yet filled. For example, after three frames at 60
    /// it shows 18.
    /// </summary>
    void DrawFps()
    {
        float total = 0f;
        foreach (float f in fpsList)
            total += f;
        total /= fpsList.Length;
        GUI.Label(new Rect(Screen.width - 100, 0, 100, 20), "FPS " + total);
    }

    void OnGUI()
    {
        if (Debug.isDebugBuild) DrawFps();
        if (!GameOptions.debugDraw) return;
    }

    public void StartSceneTransition(float duration, Color color)
    { 
        transition.Show(duration, color);
    }

    public void StartSceneTransition(float duration)
    {
        StartSceneTransition(duration, Color.white);
    }

    public void EndSceneTransition(float duration = 1f)
    {
        transition.Hide(duration);
    }

    /// <summary>
    /// Hides only the first UIRoot tagged HUD and remembers it so that Show can bring it back.
    /// </summary>
    public void Hide()
    {
		foreach (UIRoot root in UIRoot.list)
		{
			if (root.tag=="HUD")
			{
				hiddenRoot = root;
				hiddenRoot.gameObject.SetActive(false);
				return;
			}
		}
    }

    public void Show()
    {
        // Show clears the stored root after reactivating it, so a second Show does nothing.
        if (hiddenRoot)
        {
            hiddenRoot.gameObject.SetActive(true);
            hiddenRoot = null;
        }
    }

    /// <summary>
    /// The success group and start labels change only if the group exists, but hudGroup is hidden
    /// either way. HidePhase1EndScreen undoes both end groups and turns hudGroup back on.
    /// </summary>
    public void ShowPhase1SuccessScreen()
    {
        if (proxy && proxy.phase1SuccessGroup)
        {
            proxy.HideStartLabels();
            proxy.phase1SuccessGroup.SetActive(true);
        }
        if (proxy && proxy.hudGroup) proxy.hudGroup.SetActive(false);
    }

    public void ShowPhase1FailureScreen()
    {
        if (proxy && proxy.phase1FailureGroup)
        {
            proxy.HideStartLabels();
            proxy.phase1FailureGroup.SetActive(true);
        }
        if (proxy && proxy.hudGroup) proxy.hudGroup.SetActive(false);
    }

    public void HidePhase1EndScreen()
    {
        if (proxy && proxy.phase1SuccessGroup) proxy.phase1SuccessGroup.SetActive(false);
        if (proxy && proxy.phase1FailureGroup) proxy.phase1FailureGroup.SetActive(false);
        if (proxy && proxy.hudGroup) proxy.hudGroup.SetActive(true);
    }

    public void ShowStartCountdownStuff()
    {
        if (proxy)
            proxy.ShowStartLabels();
    }

    public void ShowLevelEnd()
    { 
        if (proxy)
            proxy.ShowLevelEnd();
    }

    public void ShowCollectTutorials()
    {
        if (proxy && proxy.collectTutorialGroup)
            proxy.collectTutorialGroup.SetActive(true);
    }
}
