/*
 * Measures the player's hand depth to set the depth-button threshold, then lets the player test it
 * by collecting a molecule before leaving the scene. Hand updates store each hand's viewport
 * position and a raw depth, which is zero unless the hand is over the hand icon. FixedUpdate
 * writes the closest non-zero depth into a 120-entry ring buffer. Update accepts calibration once
 * that buffer is full and its spread is under 100 mm, writes the depth plus 15 to GameOptions and
 * switches to Confirm, where beats drive a molecule countdown and a depth press collects the
 * molecule. Skip restores the threshold read at Start and Continue saves options; both start a
 * fade that ends in scene activation, and FadingOut blocks any further state change.
 */
using UnityEngine;

public class CalibrationMenu : MonoBehaviour {

    public Molecule moleculeTemplate;
    public UIWidget calibrateGroup;
    public UIWidget confirmGroup;
    
    Molecule mSourceMolecule;
    Molecule mMolecule;

    int mMoleculeCountdown;

    float mTimer;

    enum State {
        Calibrate,
        Confirm,
        FadingOut,
    }

    State mState;

    bool firstUpdate = true;

    public static bool sComingFromOptions = false;
    
    ushort mInitialDepthThreshold;

    void Awake() {
        // A hidden copy of the template, parked far off-screen, is the source that SpawnMolecule
        // and the Space key instantiate from.
        mSourceMolecule = Instantiate(moleculeTemplate) as Molecule;
        mSourceMolecule.transform.position = new Vector3(-10000, -10000, -10000);

        // Two slots indexed by HandInfo.index; z holds the raw depth, or 0 when the hand is not
        // over the hand icon.
        mHandPositions = new Vector3[2];
        for (int i = 0; i < mHandPositions.Length; ++i) {
            mHandPositions[i] = Vector3.zero;
        }

        firstUpdate = true;
    }

    void Start() {
        // Snapshot of the threshold so Skip can restore it after Update has overwritten it during
        // calibration.
        mInitialDepthThreshold = GameOptions.depthButtonThresholdMM;

        // Holds 120 samples, one per FixedUpdate; at a fixed step of 0.02 s that is 2.4 seconds of
        // steady hand.
        mSampleWindow = new ushort[120];

        StartCalibration();
    }
    
    void OnEnable() {
        InputManager.OnDepthButton += OnDepthButton;
        InputManager.OnHandUpdated += OnHandUpdated;
        Metronome.OnBeat += OnBeat;
    }

    void OnDisable() {
        InputManager.OnDepthButton -= OnDepthButton;
        InputManager.OnHandUpdated -= OnHandUpdated;
        Metronome.OnBeat -= OnBeat;
    }

    void OnDepthButton(Vector3 pos) {
        // Acts only when both press coordinates exceed 0.5 and a molecule exists; resetting the
        // countdown to 2 makes OnBeat spawn the next one two beats later (2, 1, 0) while
        // confirming.
        if (pos.x > 0.5f && pos.y > 0.5f && mMolecule) {
            Debug.Log("collecting molecule");

            mMolecule.Collect(0);
            // Checked again after Collect so Destroy only runs on a live object.
            if (mMolecule) {
                Destroy(mMolecule.gameObject);
            }

            mMolecule = null;

            mMoleculeCountdown = 2;
        }
    }

    void OnHandUpdated(InputManager.HandInfo hand) {
        // Depth is measured only while the calibration hand icon is shown.
        if (!handIcon.enabled) {
            return;
        }

        Camera camera = handIcon.root.GetCamera();

        Vector2 handPos = hand.pos;
        // Hand y is flipped (1 - y) into viewport space, whose y grows upward; the near-clip z
        // only gives ViewportToScreenPoint a valid depth.
        Vector3 handScreenPos = camera.ViewportToScreenPoint(new Vector3(handPos.x, 1f - handPos.y, camera.nearClipPlane));
        Bounds handBounds = handIcon.CalculateBounds();
        Vector3 handIconScreenPos = camera.WorldToScreenPoint(handIcon.transform.TransformPoint(handBounds.center));
        // The icon's screen radius is the distance from its bounds center to its max corner, so
        // the hit test below is a circle around the icon.
        float handIconRadius = Vector2.Distance(handIconScreenPos, camera.WorldToScreenPoint(handIcon.transform.TransformPoint(handBounds.max)));
        float dist = Vector2.Distance(handIconScreenPos, handScreenPos);

        ushort depth = 0;
        // Hands outside that circle record depth 0, which GetCalibrationDepth ignores.
        if (dist < handIconRadius) {
            depth = InputManager.Instance.GetRawDepth(handPos);
        }

        mHandPositions[hand.index].Set(handPos.x, handPos.y, depth);
    }

    /// <summary>
    /// The countdown cycles 4, 3, 2, 1, 0 and then wraps, because -1 is replaced by 4.
    /// </summary>
    void OnBeat() {
        mMoleculeCountdown--;
        if (mMoleculeCountdown < 0) {
            mMoleculeCountdown = 4;
        }

        if (mMolecule) {
            mMolecule.Countdown(mMoleculeCountdown);
        }
        else if (mMoleculeCountdown == 0 && mState == State.Confirm) {
            SpawnMolecule();
        }
    }

    /// <summary>
    /// Returns the smallest non-zero hand depth (closest to the camera), or 0 when no hand has one;
    /// for example z values 0 and 850 give 850, and both 0 give 0.
    /// </summary>
    ushort GetCalibrationDepth() {
        ushort min = ushort.MaxValue;
        for (int i = 0; i < mHandPositions.Length; ++i) {
            if (mHandPositions[i].z > 0) {
                min = (ushort)Mathf.Min(min, mHandPositions[i].z);
            }
        }

        if (min == ushort.MaxValue) {
            min = 0;
        }

        return min;
    }
    
    public void StartCalibration() {
        // Once fading out, a restart is ignored.
        if (mState == State.FadingOut) {
            return;
        }

        if (mMolecule) {
            Debug.Log("destroying molecule");

            mMolecule.Collect(0);
            if (mMolecule) {
                Destroy(mMolecule.gameObject);
            }

            mMolecule = null;
        }

        calibrateGroup.gameObject.SetActive(true);
        confirmGroup.gameObject.SetActive(false);

        mState = State.Calibrate;

        // Clearing the head and fill flag forces a full new 120-sample window before
        // IsCalibrationFinished can succeed again.
        mSampleHead = 0;
        mHaveFilledSamples = false;
    }

    void OnTransitionDone() {
        // Unsubscribes itself so the handler runs once per transition.
        HudManager.Instance.transition.OnDone -= OnTransitionDone;

        GameManager.Instance.AllowSceneActivation(true, 1f);
    }

    void StartTransition() {
        HudManager.Instance.transition.OnDone += OnTransitionDone;
        HudManager.Instance.StartSceneTransition(1f);

        // FadingOut makes Update, Skip, Continue and StartCalibration return early.
        mState = State.FadingOut;
    }

    public void Skip() {
        if (mState == State.FadingOut) {
            return;
        }

        // Undoes the threshold that Update wrote during calibration.
        GameOptions.depthButtonThresholdMM = mInitialDepthThreshold;
        StartTransition();
    }

    public void Continue() {
        if (mState == State.FadingOut) {
            return;
        }

        // Persists the threshold that Update wrote when calibration finished.
        GameOptions.Save();
        StartTransition();
    }
    
    public UISprite handIcon;
    public UISprite handDetectedIcon;

    void FixedUpdate() {
        // Collect the lowest depth from the current frame. (Closest to camera)
        mSampleWindow[mSampleHead] = GetCalibrationDepth();

        // Becomes true when the head writes the last slot (index 119) and stays true.
        mHaveFilledSamples = mHaveFilledSamples || ((mSampleHead + 1) == mSampleWindow.Length);

        // Wrapping the head keeps the latest 120 samples.
        mSampleHead = (mSampleHead + 1) % mSampleWindow.Length;
    }

    /// <summary>
    /// True only when the window is full, its smallest sample is non-zero (a hand was measured in
    /// every sample), and max minus min is under 100; samples from 800 to 880 pass, while 800 to
    /// 910 or any 0 fail.
    /// </summary>
    bool IsCalibrationFinished() {
        if (!mHaveFilledSamples) {
            return false;
        }

        // Sorts a copy so the ring buffer order is left intact.
        ushort[] sortedSamples = (ushort[])mSampleWindow.Clone();
        System.Array.Sort(sortedSamples);
        ushort first = sortedSamples[0];
        ushort last = sortedSamples[sortedSamples.Length - 1];

        const int thresholdMM = 100;

        return (first > 0 && last - first < thresholdMM);
    }

    /// <summary>
    /// Spawns at viewport (0.85, 0.85), 2 units in front of the main camera, with its countdown
    /// starting at 4.
    /// </summary>
    void SpawnMolecule() {
        if (mMolecule) {
            return;
        }

        Debug.Log("spawning molecule");

        mMolecule = Instantiate(mSourceMolecule) as Molecule;
        mMolecule.transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0.85f, 0.85f, 2f));

        mMoleculeCountdown = 4;
        mMolecule.Countdown(mMoleculeCountdown);
    }

    void StartConfirmation() {
        SpawnMolecule();

        calibrateGroup.gameObject.SetActive(false);
        confirmGroup.gameObject.SetActive(true);

        mState = State.Confirm;
    }

    void Update() {
        if (mState == State.FadingOut) {
            return;
        }

        if (firstUpdate) {
            // On the first frame FrontMenu loading starts, with the source chosen by
            // sComingFromOptions.
            FrontMenu.Source source = sComingFromOptions ? FrontMenu.Source.CalibrationMenu : FrontMenu.Source.Boot;
            FrontMenu.StartLoading(source);
            firstUpdate = false;
        }

        if (mState == State.Calibrate) {
            if (IsCalibrationFinished()) {
                // 15 is added to the current closest depth; a depth of 850 gives a threshold of
                // 865.
                ushort fudge = 15;

                ushort depth = (ushort)(GetCalibrationDepth() + fudge);

                Debug.Log("calibration depth = " + depth + " (" + mHandPositions[0].z + " / " + mHandPositions[1].z + ")"); 
                GameOptions.depthButtonThresholdMM = depth;

                StartConfirmation();
            }
            else {
                // The detected icon shows while any hand currently has a depth.
                handDetectedIcon.gameObject.SetActive(GetCalibrationDepth() > 0);
            }
        }
        else if (mState == State.Confirm) {
        }

        // Space toggles a molecule in both Calibrate and Confirm, without SpawnMolecule's state
        // checks.
        if (Input.GetKeyDown(KeyCode.Space)) {
            if (mMolecule) {
                Debug.Log("destroying molecule");

                mMolecule.Collect(0);

				Destroy(mMolecule.gameObject);
                mMolecule = null;
            }
            else {
                Debug.Log("spawning molecule");

                mMolecule = Instantiate(mSourceMolecule) as Molecule;
                mMolecule.transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0.85f, 0.85f, 2f));

                mMoleculeCountdown = 4;
                mMolecule.Countdown(mMoleculeCountdown);
            }
        }
    }

    int mSampleHead;
    ushort[] mSampleWindow;

    bool mHaveFilledSamples = false;

    Vector3[] mHandPositions;
}
