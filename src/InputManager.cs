using UnityEngine;
using System;
using System.Collections.Generic;
using atrophy;

/// <summary>
/// Input the game shares: modal input layers, the bound gamepad (its button aliases and rumble), idle
/// time, and the depth camera (RealSense): the closest point, depth "buttons" pressed past the
/// player's threshold, the depth points past it, scrolling while pressed, hands, and the depth image.
/// Depth positions are in the -1..1 play space (y up) with z the depth across the camera's range
/// (0 near, 1 far); hand positions are in image space (0..1, y down).
/// </summary>
public class InputManager : MonoBehaviour
{
    public class HandInfo
    {
        public class Fingers
        {
            /// <summary>
            /// Thumb, index, middle, ring and pinky tips.
            /// </summary>
            public Vector2[] pos = new Vector2[5];
        }

        public int index;
        public Vector2 pos;
        public Vector2 wristPos;
        /// <summary>
        /// Null unless fingers are tracked.
        /// </summary>
        public Fingers fingers;
    }

    /// <summary>
    /// One motor of the bound gamepad; a burst runs at its intensity for its length in unscaled
    /// time, then stops.
    /// </summary>
    public class Vibration
    {
        int mMotor;
        float mIntensity;
        float mTimeLeft;

        public Vibration(int motor)
        {
            mMotor = motor;
        }

        public void PlayBurst(float intensity, float seconds)
        {
            if (!GameOptions.vibration) return;
            mIntensity = intensity;
            mTimeLeft = seconds;
            Apply(sInstance != null ? sInstance.mGamepad : null);
        }

        public void Update(float dt)
        {
            if (mTimeLeft <= 0f) return;
            mTimeLeft -= dt;
            if (mTimeLeft <= 0f || !GameOptions.vibration) Stop(sInstance != null ? sInstance.mGamepad : null);
        }

        public void Stop(Gamepad pad)
        {
            mTimeLeft = 0f;
            mIntensity = 0f;
            Apply(pad);
        }

        void Apply(Gamepad pad)
        {
            if (pad != null && mMotor < pad.numMotors) pad.SetMotorAt(mMotor, mIntensity);
        }
    }

    const int kNumMotors = 2;
    const float kIdleSeconds = 30f;
    /// <summary>
    /// The binary image is about this many cells wide; each cell keeps the nearest depth of its
    /// pixels.
    /// </summary>
    const int kBinaryImageWidth = 80;
    /// <summary>
    /// A depth button is released only once the closest point is this far beyond the threshold.
    /// </summary>
    const float kButtonReleaseMM = 10f;
    /// <summary>
    /// The camera's range until a device reports its own.
    /// </summary>
    const float kDefaultNearMM = 200f;
    const float kDefaultFarMM = 1200f;

    static InputManager sInstance = null;
    public static InputManager Instance
    {
        get { return sInstance; }
    }

    public static void CreateSingletonIfNecessary(GameObject go)
    {
        if (sInstance == null)
        {
            sInstance = go.AddComponent<InputManager>();
        }
    }

    public static event Action<Vector3> OnDepthButton;
    public static event Action<Vector3> OnDepthPoint;
    public static event Action<HandInfo> OnHandUpdated;
    public static event Action<float, float> OnDepthScroll;

    // input layers

    static List<GameObject> sLayers = new List<GameObject>();

    static GameObject topLayer
    {
        get
        {
            // Layers destroyed without being removed are dropped, so they never block input.
            for (int i = sLayers.Count - 1; i >= 0; --i)
            {
                if (sLayers[i]) return sLayers[i];
                sLayers.RemoveAt(i);
            }
            return null;
        }
    }

    /// <summary>
    /// Puts a layer on top; one already on the stack stays where it is.
    /// </summary>
    public static void PushLayer(GameObject layer)
    {
        if (layer == null || sLayers.Exists(l => ReferenceEquals(l, layer))) return;
        sLayers.Add(layer);
    }

    public static void RemoveLayer(GameObject layer)
    {
        sLayers.RemoveAll(l => ReferenceEquals(l, layer));
    }

    /// <summary>
    /// True when there is no layer, or the object is the top layer or inside it.
    /// </summary>
    public static bool CanReceiveInput(GameObject go)
    {
        GameObject top = topLayer;
        if (top == null) return true;
        return go != null && go.transform.IsChildOf(top.transform);
    }

    public static bool CanReceiveInput(Component component)
    {
        return CanReceiveInput(component != null ? component.gameObject : null);
    }

    /// <summary>
    /// Any pad while none is bound; otherwise the bound one only.
    /// </summary>
    public static bool CanReceiveInput(Gamepad pad)
    {
        return sInstance == null || sInstance.mGamepad == null || pad == sInstance.mGamepad;
    }

    public static bool idle
    {
        get { return sInstance != null && sInstance.mIdleTime >= kIdleSeconds; }
    }

    // gamepad

    Gamepad mGamepad;
    Vibration[] mVibration;
    float mIdleTime;

    public Gamepad gamepad
    {
        get { return mGamepad; }
        set
        {
            if (value == mGamepad) return;
            foreach (Vibration v in mVibration) v.Stop(mGamepad);
            mGamepad = value;
            Debug.Log("InputManager: bound gamepad " + (value != null ? "@" + value.index : "none"));
        }
    }

    public Vibration[] vibration
    {
        get { return mVibration; }
    }

    // depth camera

    public Color depthHighlightColor = new Color(0, 0, 1, 0.2f);
    public Color depthCloseColor = new Color(0, 0, 0.5f, 0.15f);
    public Color depthGhostColor = new Color(1, 1, 1, 0.05f);

    PXCMSenseManager mSenseManager;
    PXCMHandConfiguration mHandConfig;
    PXCMHandData mHandData;
    float mNearMM = kDefaultNearMM;
    float mFarMM = kDefaultFarMM;
    bool mTrackFingers;

    int mDepthWidth, mDepthHeight;
    ushort[] mDepth;
    int mCellSize, mCellsX, mCellsY;
    ushort[] mCells;
    HandInfo[] mHands = new HandInfo[2];

    bool mHaveClosest;
    Vector3 mClosest;
    float mClosestMM;
    bool mButtonDown;
    Vector3 mButtonPos;
    Texture2D mDepthTexture;
    Color[] mDepthColors;

    /// <summary>
    /// The depth button threshold as a fraction of the camera's range; stored in mm
    /// (GameOptions.depthButtonThresholdMM).
    /// </summary>
    public float normalizedDepthThreshold
    {
        get { return Mathf.Clamp01((GameOptions.depthButtonThresholdMM - mNearMM) / (mFarMM - mNearMM)); }
        set { GameOptions.depthButtonThresholdMM = (ushort)Mathf.RoundToInt(Mathf.Lerp(mNearMM, mFarMM, value)); }
    }

    /// <summary>
    /// Full-hand tracking (wrist and finger tips) costs more, so it is on only while wanted.
    /// </summary>
    public bool trackFingers
    {
        get { return mTrackFingers; }
        set
        {
            mTrackFingers = value;
            if (mHandConfig != null)
            {
                mHandConfig.SetTrackingMode(value ? PXCMHandData.TrackingModeType.TRACKING_MODE_FULL_HAND : PXCMHandData.TrackingModeType.TRACKING_MODE_EXTREMITIES);
                mHandConfig.ApplyChanges();
            }
        }
    }

    void Awake()
    {
        Debug.Log("InputManager awake!");
        mVibration = new Vibration[kNumMotors];
        for (int i = 0; i < kNumMotors; ++i)
            mVibration[i] = new Vibration(i);

        Gamepad.OnDeviceConnected += OnGamepadConnected;
        Gamepad.OnDeviceWillDisconnect += OnGamepadWillDisconnect;
        Gamepad.OnButtonDown += OnGamepadButtonDown;

        // pads connected before this existed
        if (Gamepad.numConnected > 0)
        {
            for (int i = 0; i < Gamepad.maxConnected; ++i)
            {
                Gamepad pad = Gamepad.GetGamepadAt(i);
                if (pad != null) OnGamepadConnected(pad);
            }
        }

        if (Game.isCamera) InitRealSense();
    }

    void Start()
    {
        DontDestroyOnLoad(transform.gameObject);
    }

    void OnDestroy()
    {
        Gamepad.OnDeviceConnected -= OnGamepadConnected;
        Gamepad.OnDeviceWillDisconnect -= OnGamepadWillDisconnect;
        Gamepad.OnButtonDown -= OnGamepadButtonDown;
        FinalizeRealSense();
        if (this == sInstance)
        {
            sInstance = null;
            sLayers.Clear();
        }
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        foreach (Vibration v in mVibration) v.Update(dt);

        mIdleTime += dt;
        if (Input.anyKey) mIdleTime = 0f;
        // the gate phases are steered with the sticks alone
        for (int i = 0; mGamepad != null && i < mGamepad.numJoysticks; ++i)
            if (mGamepad.GetJoystickAt(i).sqrMagnitude > 0.25f) mIdleTime = 0f;

        UpdateRealSense();
    }

    void OnGamepadConnected(Gamepad pad)
    {
        SetButtonAliases(pad);
        // Consoles bind the pad that signed in (FrontMenu); elsewhere the first pad is the player's.
        if (mGamepad == null && !Game.isConsole) gamepad = pad;
    }

    void OnGamepadWillDisconnect(Gamepad pad)
    {
        if (pad == null || pad != mGamepad) return;
        gamepad = null;
        if (Game.isConsole) return;
        for (int i = 0; i < Gamepad.maxConnected; ++i)
        {
            Gamepad other = Gamepad.GetGamepadAt(i);
            if (other != null && other != pad)
            {
                gamepad = other;
                return;
            }
        }
    }

    void OnGamepadButtonDown(Gamepad pad, int buttonIndex, uint alias)
    {
        mIdleTime = 0f;
    }

    static void SetAlias(Gamepad pad, int button, GameInput.Action action)
    {
        if (button < pad.numButtons) pad.SetButtonAlias(button, (uint)action);
    }

    /// <summary>
    /// The GameInput actions the menus, the pause and the collect phase read. Start confirms on the
    /// start screen, opens the options in the main menu and pauses in play; in the scores screen the
    /// scores button steps the difficulty and the shoulders turn the pages.
    /// </summary>
    static void SetButtonAliases(Gamepad pad)
    {
        const GameInput.Action kStart = GameInput.Action.MenuConfirm | GameInput.Action.MenuOptions | GameInput.Action.Pause;
        const GameInput.Action kScores = GameInput.Action.MenuScores | GameInput.Action.MenuDifficulty;
        const GameInput.Action kLeft = GameInput.Action.CollectLeft | GameInput.Action.MenuPrevPage;
        const GameInput.Action kRight = GameInput.Action.CollectRight | GameInput.Action.MenuNextPage;
        switch (pad.type)
        {
        case Gamepad.Type.Dualshock3:
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Cross, GameInput.Action.MenuConfirm);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Circle, GameInput.Action.MenuCancel);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Triangle, kScores);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Square, GameInput.Action.MenuFilter);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Start, kStart);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Select, GameInput.Action.MenuCancel);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Up, GameInput.Action.MenuUp);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Down, GameInput.Action.MenuDown);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Left, GameInput.Action.MenuLeft);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.Right, GameInput.Action.MenuRight);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.L1, kLeft);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.L2, GameInput.Action.CollectLeft);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.R1, kRight);
            SetAlias(pad, (int)Dualshock3.ButtonIndex.R2, GameInput.Action.CollectRight);
            break;
        case Gamepad.Type.Dualshock4:
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Cross, GameInput.Action.MenuConfirm);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Circle, GameInput.Action.MenuCancel);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Triangle, kScores);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Square, GameInput.Action.MenuFilter);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Options, kStart);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Up, GameInput.Action.MenuUp);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Down, GameInput.Action.MenuDown);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Left, GameInput.Action.MenuLeft);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.Right, GameInput.Action.MenuRight);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.L1, kLeft);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.L2, GameInput.Action.CollectLeft);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.R1, kRight);
            SetAlias(pad, (int)Dualshock4.ButtonIndex.R2, GameInput.Action.CollectRight);
            break;
        default:
            // Xbox layout, which SDL game controllers and the other pads report too
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.A, GameInput.Action.MenuConfirm);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.B, GameInput.Action.MenuCancel);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.Y, kScores);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.X, GameInput.Action.MenuFilter);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.Start, kStart);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.Back, GameInput.Action.MenuCancel);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.Up, GameInput.Action.MenuUp);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.Down, GameInput.Action.MenuDown);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.Left, GameInput.Action.MenuLeft);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.Right, GameInput.Action.MenuRight);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.LeftShoulder, kLeft);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.LeftTrigger, GameInput.Action.CollectLeft);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.RightShoulder, kRight);
            SetAlias(pad, (int)XboxGamepad.ButtonIndex.RightTrigger, GameInput.Action.CollectRight);
            break;
        }
    }

    // control mode

    /// <summary>
    /// Needs a depth camera unless forced; the choice is saved.
    /// </summary>
    public bool SwitchToCameraControls(bool force)
    {
        if (!InitRealSense() && !force)
        {
            Debug.Log("InputManager: can't switch to camera controls, no depth camera");
            return false;
        }
        SetControlMode(Game.ControlMode.Camera);
        return true;
    }

    /// <summary>
    /// Needs a connected gamepad unless forced; the choice is saved and the camera is let go.
    /// </summary>
    public bool SwitchToGamepadControls(bool force)
    {
        if (Gamepad.numConnected == 0 && !force)
        {
            Debug.Log("InputManager: can't switch to gamepad controls, no gamepad");
            return false;
        }
        FinalizeRealSense();
        SetControlMode(Game.ControlMode.Controller);
        return true;
    }

    void SetControlMode(Game.ControlMode mode)
    {
        Debug.Log("InputManager: control mode " + mode);
        GameOptions.preferredControlMode = mode;
        GameOptions.Save();
    }

    // depth camera

    bool InitRealSense()
    {
        if (mSenseManager != null) return true;

        PXCMSenseManager senseManager = PXCMSenseManager.CreateInstance();
        if (senseManager == null) return false;
        senseManager.EnableStream(PXCMCapture.StreamType.STREAM_TYPE_DEPTH, 0, 0, 30);
        senseManager.EnableHand();
        pxcmStatus status = senseManager.Init();
        if (status < pxcmStatus.PXCM_STATUS_NO_ERROR)
        {
            Debug.Log("InputManager: no depth camera (" + status + ")");
            senseManager.Dispose();
            return false;
        }

        PXCMRangeF32 range = senseManager.QueryCaptureManager().QueryDevice().QueryDepthSensorRange();
        if (range.max > range.min)
        {
            mNearMM = range.min;
            mFarMM = range.max;
        }

        PXCMHandModule handModule = senseManager.QueryHand();
        if (handModule != null)
        {
            mHandConfig = handModule.CreateActiveConfiguration();
            mHandConfig.Update();
            mHandConfig.DisableAllGestures();
            mHandConfig.DisableAllAlerts();
            mHandData = handModule.CreateOutput();
        }
        mSenseManager = senseManager;
        trackFingers = mTrackFingers;
        Debug.Log("InputManager: depth camera started, range " + mNearMM + "-" + mFarMM + " mm");
        return true;
    }

    public void FinalizeRealSense()
    {
        if (mSenseManager == null) return;
        if (mHandData != null) mHandData.Dispose();
        if (mHandConfig != null) mHandConfig.Dispose();
        mSenseManager.Dispose();
        mHandData = null;
        mHandConfig = null;
        mSenseManager = null;
        ClearDepth();
        Debug.Log("InputManager: depth camera stopped");
    }

    /// <summary>
    /// Texture quality changes drop textures' native data, so the depth texture is made anew on its
    /// next use.
    /// </summary>
    public void RefreshTexturePtrs()
    {
        if (mDepthTexture != null) Destroy(mDepthTexture);
        mDepthTexture = null;
    }

    void ClearDepth()
    {
        mDepth = null;
        mCells = null;
        mCellsX = mCellsY = 0;
        mHands[0] = mHands[1] = null;
        mHaveClosest = false;
        mButtonDown = false;
        RefreshTexturePtrs();
    }

    void UpdateRealSense()
    {
        if (mSenseManager == null) return;

        pxcmStatus status = mSenseManager.AcquireFrame(false, 0);
        if (status == pxcmStatus.PXCM_STATUS_NO_ERROR)
        {
            PXCMCapture.Sample sample = mSenseManager.QuerySample();
            ReadDepth(sample.depth);
            ReadHands();
            mSenseManager.ReleaseFrame();

            GestureManager gestures = FindObjectOfType<GestureManager>();
            if (gestures != null) gestures.UpdateHands(mHands);
            for (int i = 0; i < mHands.Length; ++i)
            {
                if (mHands[i] == null && gestures != null) gestures.AbortHandAt(i);
                if (mHands[i] == null) continue;
                mIdleTime = 0f;
                if (OnHandUpdated != null) OnHandUpdated(mHands[i]);
            }
        }
        else if (status != pxcmStatus.PXCM_STATUS_EXEC_TIMEOUT)
        {
            // device lost: no depth until it comes back
            ClearDepth();
            return;
        }

        if (mCells == null) return;
        UpdateButton();
        UpdateDepthPoints();
        if (mDepthTexture != null) UpdateDepthTexture();
    }

    void ReadDepth(PXCMImage image)
    {
        PXCMImage.ImageData data;
        if (image == null || image.AcquireAccess(PXCMImage.Access.ACCESS_READ, PXCMImage.PixelFormat.PIXEL_FORMAT_DEPTH, out data) < pxcmStatus.PXCM_STATUS_NO_ERROR)
            return;
        mDepthWidth = image.info.width;
        mDepthHeight = image.info.height;
        mDepth = data.ToUShortArray(0, mDepth);
        image.ReleaseAccess(data);

        // binary image: the nearest depth of each cell
        mCellSize = Mathf.Max(1, mDepthWidth / kBinaryImageWidth);
        int cellsX = (mDepthWidth + mCellSize - 1) / mCellSize;
        int cellsY = (mDepthHeight + mCellSize - 1) / mCellSize;
        if (mCells == null || cellsX != mCellsX || cellsY != mCellsY)
        {
            mCellsX = cellsX;
            mCellsY = cellsY;
            mCells = new ushort[cellsX * cellsY];
            RefreshTexturePtrs();
        }
        for (int i = 0; i < mCells.Length; ++i) mCells[i] = 0;
        for (int y = 0; y < mDepthHeight; ++y)
        {
            int row = (y / mCellSize) * mCellsX;
            for (int x = 0; x < mDepthWidth; ++x)
            {
                ushort d = mDepth[y * mDepthWidth + x];
                int cell = row + x / mCellSize;
                if (d > 0 && (mCells[cell] == 0 || d < mCells[cell])) mCells[cell] = d;
            }
        }

        mHaveClosest = false;
        for (int i = 0; i < mCells.Length; ++i)
        {
            if (mCells[i] > 0 && (!mHaveClosest || mCells[i] < mClosestMM))
            {
                mHaveClosest = true;
                mClosestMM = mCells[i];
                mClosest = CellPosition(i);
            }
        }
    }

    Vector3 CellPosition(int cell)
    {
        float u = ((cell % mCellsX) + 0.5f) / mCellsX;
        float v = ((cell / mCellsX) + 0.5f) / mCellsY;
        return new Vector3(2f * u - 1f, 1f - 2f * v, (mCells[cell] - mNearMM) / (mFarMM - mNearMM));
    }

    Vector2 ImagePosition(PXCMPointF32 p)
    {
        return new Vector2(p.x / mDepthWidth, p.y / mDepthHeight);
    }

    Vector2 ImagePosition(PXCMPoint3DF32 p)
    {
        return new Vector2(p.x / mDepthWidth, p.y / mDepthHeight);
    }

    static readonly PXCMHandData.JointType[] kFingerTips = {
        PXCMHandData.JointType.JOINT_THUMB_TIP,
        PXCMHandData.JointType.JOINT_INDEX_TIP,
        PXCMHandData.JointType.JOINT_MIDDLE_TIP,
        PXCMHandData.JointType.JOINT_RING_TIP,
        PXCMHandData.JointType.JOINT_PINKY_TIP,
    };

    void ReadHands()
    {
        mHands[0] = mHands[1] = null;
        if (mHandData == null || mDepthWidth == 0) return;
        mHandData.Update();

        int numHands = Mathf.Min(mHands.Length, mHandData.QueryNumberOfHands());
        for (int i = 0; i < numHands; ++i)
        {
            PXCMHandData.IHand hand;
            if (mHandData.QueryHandData(PXCMHandData.AccessOrderType.ACCESS_ORDER_BY_ID, i, out hand) < pxcmStatus.PXCM_STATUS_NO_ERROR)
                continue;

            HandInfo info = new HandInfo();
            info.index = i;
            info.pos = ImagePosition(hand.QueryMassCenterImage());
            info.wristPos = info.pos;

            PXCMHandData.JointData joint;
            if (mTrackFingers && hand.QueryTrackedJoint(PXCMHandData.JointType.JOINT_WRIST, out joint) == pxcmStatus.PXCM_STATUS_NO_ERROR)
            {
                info.wristPos = ImagePosition(joint.positionImage);
                info.fingers = new HandInfo.Fingers();
                for (int f = 0; f < kFingerTips.Length; ++f)
                {
                    if (hand.QueryTrackedJoint(kFingerTips[f], out joint) == pxcmStatus.PXCM_STATUS_NO_ERROR)
                        info.fingers.pos[f] = ImagePosition(joint.positionImage);
                }
            }
            mHands[i] = info;
        }
    }

    /// <summary>
    /// Presses when the closest point comes nearer than the threshold, and scrolls by its movement
    /// while pressed.
    /// </summary>
    void UpdateButton()
    {
        float threshold = GameOptions.depthButtonThresholdMM;
        if (!mButtonDown)
        {
            if (mHaveClosest && mClosestMM < threshold)
            {
                mButtonDown = true;
                mButtonPos = mClosest;
                mIdleTime = 0f;
                if (OnDepthButton != null) OnDepthButton(mClosest);
            }
        }
        else if (!mHaveClosest || mClosestMM >= threshold + kButtonReleaseMM)
        {
            mButtonDown = false;
        }
        else if (mClosest.x != mButtonPos.x || mClosest.y != mButtonPos.y)
        {
            float horz = mClosest.x - mButtonPos.x;
            float vert = mClosest.y - mButtonPos.y;
            mButtonPos = mClosest;
            if (OnDepthScroll != null) OnDepthScroll(horz, vert);
        }
    }

    /// <summary>
    /// One point per cell of the binary image nearer than the threshold, every frame.
    /// </summary>
    void UpdateDepthPoints()
    {
        if (OnDepthPoint == null) return;
        ushort threshold = GameOptions.depthButtonThresholdMM;
        for (int i = 0; i < mCells.Length; ++i)
        {
            if (mCells[i] > 0 && mCells[i] < threshold) OnDepthPoint(CellPosition(i));
        }
    }

    public bool GetClosestPosition(out Vector3 pos)
    {
        pos = mClosest;
        return mHaveClosest;
    }

    /// <summary>
    /// The depth in mm at an image position (0..1, y down); 0 where there is no reading.
    /// </summary>
    public ushort GetRawDepth(Vector2 pos)
    {
        if (mDepth == null) return 0;
        int x = Mathf.Clamp((int)(pos.x * mDepthWidth), 0, mDepthWidth - 1);
        int y = Mathf.Clamp((int)(pos.y * mDepthHeight), 0, mDepthHeight - 1);
        return mDepth[y * mDepthWidth + x];
    }

    public Vector2 GetCurBinaryImageSize()
    {
        return new Vector2(mCellsX, mCellsY);
    }

    public HandInfo GetHandAt(int index)
    {
        return (index >= 0 && index < mHands.Length) ? mHands[index] : null;
    }

    /// <summary>
    /// The binary image in colour: highlight past the threshold, close within the camera's range,
    /// ghost beyond it, clear where there is no reading. Null without a depth image.
    /// </summary>
    public Texture2D GetDepthTexture()
    {
        if (mCells == null) return null;
        if (mDepthTexture == null)
        {
            mDepthTexture = new Texture2D(mCellsX, mCellsY, TextureFormat.RGBA32, false);
            mDepthColors = new Color[mCellsX * mCellsY];
            UpdateDepthTexture();
        }
        return mDepthTexture;
    }

    void UpdateDepthTexture()
    {
        ushort threshold = GameOptions.depthButtonThresholdMM;
        for (int i = 0; i < mCells.Length; ++i)
        {
            ushort d = mCells[i];
            Color c = d == 0 ? new Color(0, 0, 0, 0) : d < threshold ? depthHighlightColor : d <= mFarMM ? depthCloseColor : depthGhostColor;
            // texture rows go up from the bottom, image rows down from the top
            mDepthColors[(mCellsY - 1 - i / mCellsX) * mCellsX + i % mCellsX] = c;
        }
        mDepthTexture.SetPixels(mDepthColors);
        mDepthTexture.Apply();
    }
}
