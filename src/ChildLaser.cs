using UnityEngine;

/// <summary>
/// One thin laser of a LaserSwarm. While idle it swarms around the parent laser head, at an offset that
/// jitters within its radius and angle ranges once per beat (scaled by the BPM factor); a following laser
/// trails behind its place, the others sit on it. The collect laser shoots it at track positions (MoveTo,
/// MoveToAttempt), from which it comes back by itself, and locks it onto grabbed molecules (LockTo) until
/// Release.
/// </summary>
public class ChildLaser : GameBehavior {
    enum State {
        Idle,
        Shot,
        Locked
    }

    const int kMaxControlPoints = 30;
    const float kHitBeats = 0.5f;       // a shot that hit stays on its molecule this long
    const float kAttemptBeats = 0.25f;  // a shot at nothing comes back sooner
    const float kMoveSpeed = 20f;       // how fast the laser closes on its place relative to the parent, per second
    const float kFollowSpeed = 8f;      // how fast a following laser catches up with its place, per second

    LaserSwarm mParent;
    PlayerLaser mPlayerLaser;
    LaserMesh mMesh;
    Material mMaterial;

    State mState = State.Idle;
    Vector2 mTarget;        // track position of a shot or lock
    float mShotTimer;

    Vector3 mOffset;        // from the parent head to this laser's place
    Vector3 mHead;

    float mBPMFactor = 1f;
    float mJitterRadiusMin = 0f;
    float mJitterRadiusMax = 0f;
    float mJitterAngleMin = 0f;
    float mJitterAngleMax = 2f * Mathf.PI;
    Vector2 mJitterFrom, mJitterTo;
    float mJitterTimer;
    bool mFollow = false;

    Color mColorFrom, mColor;
    float mColorTime, mColorTimer;

    public LaserSwarm parent { get { return mParent; } }

    public bool idle { get { return mState == State.Idle; } }

    public static ChildLaser Spawn(LaserSwarm parent, float radius) {
        GameObject go = new GameObject("ChildLaser");
        ChildLaser child = go.AddComponent<ChildLaser>();
        child.mParent = parent;
        // Each child laser gets its own material copy, so its color and emission are its own.
        child.mMaterial = new Material(parent.childLaserMaterial);
        child.mMesh = new LaserMesh(child.mMaterial, radius, radius, kMaxControlPoints, parent.maxSegmentTime);
        child.mHead = parent.position;
        return child;
    }

    /// <summary>
    /// Shoots at a molecule that was hit, at its track position, and comes back after half a beat.
    /// </summary>
    public void MoveTo(Vector2 trackPosition) {
        Shoot(trackPosition, kHitBeats);
    }

    /// <summary>
    /// Shoots at a track position where nothing was hit, and comes back after a quarter beat.
    /// </summary>
    public void MoveToAttempt(Vector2 trackPosition) {
        Shoot(trackPosition, kAttemptBeats);
    }

    void Shoot(Vector2 trackPosition, float beats) {
        mState = State.Shot;
        mTarget = trackPosition;
        mShotTimer = beats * Metronome.Instance.timePerBeat;
    }

    public void LockTo(Vector2 trackPosition) {
        mState = State.Locked;
        mTarget = trackPosition;
    }

    public void Release() {
        mState = State.Idle;
    }

    public void setBPMFactor(float factor) {
        mBPMFactor = factor;
    }

    public void setJitterRadius(float min, float max) {
        mJitterRadiusMin = min;
        mJitterRadiusMax = max;
        mJitterTo = PickJitter();
    }

    /// <summary>
    /// Angles in radians, around the parent's forward axis.
    /// </summary>
    public void setJitterAngle(float min, float max) {
        mJitterAngleMin = min;
        mJitterAngleMax = max;
        mJitterTo = PickJitter();
    }

    /// <summary>
    /// Fades to the color over time seconds; 0 sets it at once.
    /// </summary>
    public void setColor(Color color, float time) {
        mColorFrom = mColor;
        mColor = color;
        mColorTime = time;
        mColorTimer = 0f;
        if (time <= 0f) {
            mMaterial.SetColor("_TintColor", color);
        }
    }

    public void setFollow(bool follow) {
        mFollow = follow;
    }

    public void setEmissionGain(float emission) {
        mMaterial.SetFloat("_EmissionGain", emission);
    }

    Vector2 PickJitter() {
        float radius = Random.Range(mJitterRadiusMin, mJitterRadiusMax);
        float angle = Random.Range(mJitterAngleMin, mJitterAngleMax);
        return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
    }

    Vector2 UpdateJitter(float dt) {
        float period = Mathf.Max(0.05f, Metronome.Instance.timePerBeat) / mBPMFactor;
        mJitterTimer += dt;
        if (mJitterTimer >= period) {
            mJitterTimer = 0f;
            mJitterFrom = mJitterTo;
            mJitterTo = PickJitter();
        }
        return Vector2.Lerp(mJitterFrom, mJitterTo, mJitterTimer / period);
    }

    /// <summary>
    /// Track positions (-1..1) lie in the player laser's beat window, facing along the parent's rotation,
    /// as the collect laser places its heads.
    /// </summary>
    Vector3 GetTrackOffset(Vector2 trackPosition, Quaternion rot) {
        if (!mPlayerLaser) {
            mPlayerLaser = PlayerLaser.FindLaser();
        }
        if (!mPlayerLaser) {
            return rot * (Vector3)trackPosition;
        }
        Vector3 surfacePos = mPlayerLaser.cachedTransform.position + rot * (Vector3)mPlayerLaser.GetPositionInBeatWindowSpace(trackPosition);
        return surfacePos - mParent.position;
    }

    void Update() {
        // The swarm is gone (scene change or destroyed laser): so is its child.
        if (!mParent) {
            Destroy(gameObject);
            return;
        }

        float dt = Time.deltaTime;
        Quaternion rot = mParent.cachedTransform.rotation;

        if (mState == State.Shot) {
            mShotTimer -= dt;
            if (mShotTimer <= 0f) {
                mState = State.Idle;
            }
        }

        Vector3 targetOffset;
        if (mState == State.Idle) {
            targetOffset = rot * (Vector3)UpdateJitter(dt);
        }
        else {
            targetOffset = GetTrackOffset(mTarget, rot);
        }
        mOffset = Vector3.Lerp(mOffset, targetOffset, Mathf.Min(1f, kMoveSpeed * dt));

        Vector3 place = mParent.position + mOffset;
        if (mState == State.Idle && mFollow) {
            mHead = Vector3.Lerp(mHead, place, Mathf.Min(1f, kFollowSpeed * dt));
        }
        else {
            mHead = place;
        }
        cachedTransform.position = mHead;
        cachedTransform.rotation = rot;

        if (mColorTimer < mColorTime) {
            mColorTimer += dt;
            mMaterial.SetColor("_TintColor", Color.Lerp(mColorFrom, mColor, mColorTimer / mColorTime));
        }

        mMesh.AddControlPoint(Matrix4x4.TRS(mHead, rot, Vector3.one));
        mMesh.Update();
    }
}
