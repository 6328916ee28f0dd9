using UnityEngine;

// A drag molecule is grabbed by a child laser and has to be dragged into its target region before the
// drag runs out; letting go of it, or running out, is a miss.

public class MoleculeDrag : Molecule {
    public int regionTarget = 0; // index in CollectLaser.regions of the region to drag the molecule into
    public int dragFrames = 32; // frames after its own frame that a grabbed drag has to reach its region in
    public float dragSpeed = 8f; // how fast the molecule closes on the dragging position

    Vector2 mHomeTrackPosition;
    Vector2 mDragTarget;
    bool mMoved = false;

    /// <summary>
    /// from and to are viewport positions (0..1): where the molecule is now and where it is sent first.
    /// </summary>
    public void grab(LaserSwarm laser, Vector3 from, Vector3 to, int frameDelta) {
        if (!BeginGrab(laser, frameDelta)) {
            return;
        }

        if (!mMoved) {
            mHomeTrackPosition = mTrackPosition;
            mMoved = true;
        }
        // Viewport 0..1 to track -1..1, the space of the scan regions.
        mTrackPosition = 2f * (Vector2)from - Vector2.one;
        mDragTarget = 2f * (Vector2)to - Vector2.one;
    }

    /// <summary>
    /// Drags toward pos (viewport, 0..1). Returns whether the drag took the position; reaching the target
    /// region collects the molecule.
    /// </summary>
    public bool updateDrag(Vector2 pos) {
        if (!grabbed || !collectable) {
            return false;
        }

        mDragTarget = 2f * pos - Vector2.one;

        CollectLaser collectLaser = laser as CollectLaser;
        if (collectLaser && collectLaser.regions[regionTarget].Contains(mDragTarget)) {
            FinishGrab();
        }
        return true;
    }

    protected override void UpdateGrabbed(int curFrame) {
        mTrackPosition = PlayerLaser.DampenPos(mTrackPosition, mDragTarget, dragSpeed, Time.deltaTime);
        base.UpdateGrabbed(curFrame);

        // Out of time: no longer collectable, so the laser lets go and aborts the drag.
        if (curFrame > frame + dragFrames) {
            collectable = false;
        }
    }

    public override void Reset() {
        if (mMoved) {
            mTrackPosition = mHomeTrackPosition;
            mMoved = false;
        }
        base.Reset();
    }
}
