using UnityEngine;

// A hold molecule is grabbed in a region and has to be held there (the hand or stick kept in that
// region, as the collect laser checks) until its hold time has passed; it is collected then.

public class MoleculeHold : Molecule {
    public int holdFrames = 32; // frames after its own frame that the hold lasts

    int mTargetRegion = -1;

    /// <summary>
    /// The region the hold was grabbed in, which the player has to stay in; -1 until grabbed.
    /// </summary>
    public int targetRegion { get { return mTargetRegion; } }

    public void grab(LaserSwarm laser, int region, int frameDelta) {
        if (BeginGrab(laser, frameDelta)) {
            mTargetRegion = region;
        }
    }

    protected override void UpdateGrabbed(int curFrame) {
        base.UpdateGrabbed(curFrame);

        if (curFrame >= frame + holdFrames) {
            FinishGrab();
        }
    }

    public override void Reset() {
        base.Reset();
        mTargetRegion = -1;
    }
}
