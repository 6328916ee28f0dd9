using UnityEngine;

// A molecule is the phase 1 beat: the collect laser marks it collectable while it is inside the collect
// window around the playhead, and the player collects it there. A plain molecule is collected by a tap;
// drags and holds are grabbed first and collected once they are finished.

public class Molecule : Beat {
    bool mCollectable = false;
    bool mCollected = false;
    bool mCollectedThisLoop = false;
    bool mMissed = false;
    bool mGrabbed = false;

    LaserSwarm mGrabLaser; // the laser that grabbed this molecule, whose FX transform the hit effect flies to
    int mGrabFrameDelta; // timing of the grab, which is the timing the finished drag or hold is scored with

    /// <summary>
    /// Set by the collect laser while the molecule is in the collect window. A collected or missed molecule
    /// never reads as collectable, whatever was set, so a finished grab lets go of its laser.
    /// </summary>
    public bool collectable {
        get { return mCollectable && !mCollected && !mMissed; }
        set { mCollectable = value; }
    }

    public bool collected { get { return mCollected; } }

    public bool grabbed { get { return mGrabbed; } }

    /// <summary>
    /// Taken on this loop of the path: collected, or grabbed as a drag or hold (which then cannot be missed
    /// by leaving the window, only by being let go).
    /// </summary>
    public bool collectedThisLoop { get { return mCollectedThisLoop; } }

    public void Collect(int frameDelta, Transform attractor = null) {
        // A molecule is collected once per loop; the laser may still find it in the window afterwards.
        if (mCollected) {
            return;
        }

        mCollected = true;
        mCollectedThisLoop = true;
        mGrabbed = false;

        CollectPhase collectPhase = GameManager.Instance.phaseManager as CollectPhase;
        if (collectPhase) {
            collectPhase.OnMoleculeCollected(this, frameDelta);
        }

        Color attractorColor = new Color(0.5f, 1f, 1f, 1f);
        SpawnParticles(hitParticlePrefab, attractor, attractorColor);

        if (fsm) {
            fsm.SendEvent("Molecule.OnCollect");
        }

        // Pooled: hidden until the path loops and the beat countdown activates it again.
        Deactivate();
    }

    public void Missed() {
        // Reported once per loop, and never for a molecule that was collected.
        if (mCollected || mMissed) {
            return;
        }

        mMissed = true;
        mGrabbed = false;

        CollectPhase collectPhase = GameManager.Instance.phaseManager as CollectPhase;
        if (collectPhase) {
            collectPhase.OnMoleculeMissed(this);
        }

        if (fsm) {
            fsm.SendEvent("Molecule.OnMiss");
        }
    }

    /// <summary>
    /// Lets go of an unfinished drag or hold: it counts as a miss and the molecule drops out of sight.
    /// </summary>
    public void abort() {
        if (!mGrabbed) {
            return;
        }

        Missed();
        Deactivate();
    }

    /// <summary>
    /// Starts a drag or hold. Returns false when the molecule cannot be grabbed (already grabbed, collected
    /// or missed), and then nothing changes.
    /// </summary>
    protected bool BeginGrab(LaserSwarm laser, int frameDelta) {
        if (mGrabbed || !collectable) {
            return false;
        }

        mGrabbed = true;
        mCollectedThisLoop = true;
        mGrabLaser = laser;
        mGrabFrameDelta = frameDelta;

        if (fsm) {
            fsm.SendEvent("Molecule.OnGrab");
        }
        return true;
    }

    protected void FinishGrab() {
        Collect(mGrabFrameDelta, mGrabLaser ? mGrabLaser.GetFXTransform() : null);
    }

    /// <summary>
    /// Each frame while grabbed: the molecule rides along with the laser at its track position instead of
    /// staying behind at its own frame on the path.
    /// </summary>
    protected virtual void UpdateGrabbed(int curFrame) {
        Vector3 worldPos;
        Quaternion rot;
        mLaser.GetBeatTransformAtFrame(mTrackPosition, curFrame, out worldPos, out rot);
        this.cachedTransform.position = worldPos;
        this.cachedTransform.rotation = rot;
    }

    protected void Update() {
        if (mGrabbed && mLaser) {
            UpdateGrabbed((int)mLaser.GetPathCurrentFrame());
        }
    }

    public override void Reset() {
        base.Reset();

        mCollectable = false;
        mCollected = false;
        mCollectedThisLoop = false;
        mMissed = false;
        mGrabbed = false;
        mGrabLaser = null;

        // A grabbed molecule rode along with the laser; put it back at its frame on the path.
        SyncTransform();
    }
}
