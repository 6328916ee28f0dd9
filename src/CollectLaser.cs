/*
 * Collects molecules during the collect phase, driven either by depth-camera points and buttons or
 * by gamepad sticks and buttons. The normalized [-1,1] screen is split into a grid of scan
 * regions, and each input is mapped to a region. The molecule in that region closest in time is
 * then tapped, dragged or held by an idle child laser. Each Update advances a frame window, marks
 * molecules that fell out of it as missed, refreshes the collectable beats, decays region lock
 * timers, and updates lasers and grabbed molecules. The input callbacks and Update share
 * grabbedMolecules, regionTimers, regionSamples and collectableBeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using atrophy;

public class CollectLaser : PlayerLaser {
    /// <summary>
    /// Offset shifts the collection window in frames and slop widens it on both sides. Both feed
    /// the collectable range and the timing delta passed to Collect.
    /// </summary>
    public int perfectWindowOffsetFrames = 0;
    public int perfectWindowSlopFrames = 0;

    /// <summary>
    /// Records a drag or hold molecule while it is held, with the child laser locked to it.
    /// joystickIndex is 0 when the laser belongs to the first swarm, otherwise 1.
    /// </summary>
    public class MoleculeGrab {
        public Molecule attachment;
        public ChildLaser laser;
        public int joystickIndex;
    }

    #region debug/kiosk mode
    /// <summary>
    /// While false, gamepad collections do not lock their region (see the end of
    /// AttemptCollection).
    /// </summary>
    private static bool GAMEPAD_REGION_TIMERS_ENABLED = false;
    #endregion

    /// <summary>
    /// Lower bound of the collectable window. With mLastFrame=100, mCurFrame=104, offset 0,
    /// goodScoreWindow 6 and slop 2, this gives min(100, 98) - 2 = 96. The explicit cast requires
    /// the phase manager to be a CollectPhase.
    /// </summary>
    int get_current_min_collectable_frame()
    {
        CollectPhase phase = (CollectPhase)GameManager.Instance.phaseManager;
        return Mathf.Min(mLastFrame, mCurFrame + perfectWindowOffsetFrames - phase.goodScoreWindow) - perfectWindowSlopFrames;
    }

    /// <summary>
    /// Upper bound of the window; with the numbers above, 104 + 0 + 2 + 6 = 112.
    /// </summary>
    int get_current_max_collectable_frame()
    {
        CollectPhase phase = (CollectPhase)GameManager.Instance.phaseManager;
        return mCurFrame + perfectWindowOffsetFrames + perfectWindowSlopFrames + phase.goodScoreWindow;
    }

    #region delegate drag/hold to different attachment classes
    /// <summary>
    /// Drag and hold molecules currently held by a laser. Entries are removed only through
    /// releaseAttachedMoleculeAt.
    /// </summary>
    private List<MoleculeGrab> grabbedMolecules;
    #endregion

    #region region management system
    // scanning regions
    public int numRegionsHorz = 2;
    public int numRegionsVert = 2;

    /// <summary>
    /// Path frame from the previous and the current unpaused Update; the span between them is what
    /// counts as "now".
    /// </summary>
    int mLastFrame, mCurFrame;


    /// <summary>
    /// Returns the live array, so callers can modify the regions.
    /// </summary>
    public Rect[] regions
    {
        get { return scanRegions; }
    }

    /// <summary>
    /// Beats inside the window from the last UpdateBeats; null until the first update, which
    /// GetMoleculeInRegion checks for.
    /// </summary>
    private Beat[] collectableBeats;
    private Rect[] scanRegions;
    /// <summary>
    /// Pixel count of the current binary depth image; it is the basis for coverage.
    /// </summary>
    private int totalRegionSamples;
    /// <summary>
    /// Depth points counted per region since the last resetOccupiedRegions.
    /// </summary>
    private int[] regionSamples;

    // use this for holds, or for tracking whether a region has been drawn on recently
    private float[] regionTimers;
    #endregion

    #region laser swarm
    public float jitterRadius = 0.025f;
    public float controllerIdleOffset = 0.5f;
    public Vector2 controllerSpeed = new Vector2(0.05f,0.05f);
    /// <summary>
    /// Joystick input per laser after low-pass smoothing in FixedUpdate.
    /// </summary>
    private Vector2[] smoothControllerInput;
    #endregion

    #region init and set up

    void Awake() {
        Debug.Log("CollectLaser.Awake!");

        // create scanning regions
        int numRegions = numRegionsHorz * numRegionsVert;
        // The three arrays are indexed alike, with index = row * numRegionsHorz + column.
        scanRegions = new Rect[numRegions];
        regionTimers = new float[numRegions];
        regionSamples = new int[numRegions];


        // Regions span 2 units because the space runs from -1 to 1. For a 2x2 grid each region is
        // 1 wide and 1 high.
        float regionWidth = 2f/numRegionsHorz;
        float regionHeight = 2f/numRegionsVert;

        for (int j = 0; j < numRegionsVert; j++) {
            // Rows are filled top first. For 2x2, row 0 gets y = 0, giving index 0 at (-1,0)
            // top-left, 1 at (0,0), 2 at (-1,-1) and 3 at (0,-1).
            float y = 1f - (j + 1) * regionHeight;

            for (var i = 0; i < numRegionsHorz; i++) {
                float x = -1f + i * regionWidth;

                scanRegions[j * numRegionsHorz + i] = new Rect(x, y, regionWidth, regionHeight);
                regionTimers[j * numRegionsHorz + i] = 0f;
            }
        }


        // delegate depth button and point notifications
        if (Game.controlMode == Game.ControlMode.Camera) {
            // Only one input source is subscribed, chosen by control mode. OnDisable removes all
            // four handlers, and removing a handler that was never added does nothing for C#
            // events.
            InputManager.OnDepthButton += OnDepthButton;
            InputManager.OnDepthPoint += OnDepthPoint;
        }
        
        // delegate gamepad button stuff
        else {
            atrophy.Gamepad.OnButtonDown += OnGamepadButtonDown;
            atrophy.Gamepad.OnButtonUp += OnGamepadButtonUp;
        }

        float zDepth = EffectsUIManager.Instance.zDepth;

        base.Awake();

        initLaserSwarm();
        initControllerInput();
    }

    void Start() {
        Debug.Log("CollectLaser.Start!");
        base.Start();

        grabbedMolecules = new List<MoleculeGrab>();

        // Sets totalRegionSamples from the current image size and clears the counts before any
        // depth points arrive.
        resetOccupiedRegions();
    }

    void OnDisable() {
        InputManager.OnDepthButton -= OnDepthButton;
        InputManager.OnDepthPoint -= OnDepthPoint;

        atrophy.Gamepad.OnButtonDown -= OnGamepadButtonDown;
        atrophy.Gamepad.OnButtonUp -= OnGamepadButtonUp;
    }
    #endregion

    #region interactive functions
    /// <summary>
    /// Returns the first region containing pos, or -1. Unity's Rect.Contains excludes the max
    /// edges, so a point at x = 1 or y = 1 matches no region.
    /// </summary>
    public int GetScanRegion(Vector3 pos) {
        for (var i = 0; i < scanRegions.Length; i++) {
            if (scanRegions[i].Contains(pos)) {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Linear scan for the molecule in this region whose frame is nearest the path's current frame.
    /// On a tie the earlier entry wins because the comparison is strict.
    /// </summary>
    Molecule GetMoleculeInRegion(Rect region) {
        // skip everything below if we don't have any beats
        if (collectableBeats == null) {
            return null;
        }

        Molecule m = null;
        int minDiff = 0;
        int currentFrame = (int)GetPathCurrentFrame();

        for (int i = 0; i < collectableBeats.Length; i++) {
            Beat beat = collectableBeats[i];

            // check if it's a molecule
            if (beat is Molecule) {
                Molecule mol = (Molecule)beat;
                int diff = Mathf.Abs(mol.frame - currentFrame);

                // check whether its position is within the region
                if (region.Contains(mol.trackPosition)) {
                    
                    // find the molecule that is closest in time
                    if (!m || diff < minDiff) {
                        m = mol;
                        minDiff = diff;
                    }
                }
            }
        }

        return m;
    }

    bool allowCollection {
        get  {        
            CollectPhase phase = GameManager.Instance.phaseManager as CollectPhase;
            // True only when the active phase is a CollectPhase and reports itself playable.
            return phase && phase.isPlayable;
        }
    }

    void resetOccupiedRegions() {
        Vector2 curImageSize = InputManager.Instance.GetCurBinaryImageSize();
        // The product is a pixel count; getRegionCoverage divides it by the region count.
        totalRegionSamples = (int)curImageSize.x * (int)curImageSize.y;
        
        for (int i = 0; i < scanRegions.Length; ++i) {
            regionSamples[i] = 0;
        }
    }

    /// <summary>
    /// Called per depth point. Each point counts toward at most one region, the first that contains
    /// it.
    /// </summary>
    void OnDepthPoint(Vector3 pos) {
        for (int i = 0; i < scanRegions.Length; ++i) {
            if (scanRegions[i].Contains(pos)) {
                ++regionSamples[i];
                return;
            }
        }
    }

    /// <summary>
    /// Coverage is a region's samples relative to an even share. With a 320x240 image and 4 regions
    /// the share is 19200, so 9600 samples gives 0.5. The share uses integer division before
    /// becoming a float.
    /// </summary>
    float getRegionCoverage(int index) {
        int numRegions = numRegionsHorz * numRegionsVert;
        if (numRegions < 1 || totalRegionSamples < 1) {
            return 0;
        }

        float avgRegionSamples = totalRegionSamples / numRegions;
        return regionSamples[index] / avgRegionSamples;
    }

    void AttemptCollection(int regionIndex, ChildLaser laser, Vector2 pos) {
        // Find the molecule we're trying to collect. We have to do this first, because Collect will deactivate (pool) the
        // molecule, setting GetMoleculeInRegion to the next closest match.
        Molecule m = GetMoleculeInRegion(scanRegions[regionIndex]);
        
        // With no molecule in range, the laser still shows the attempt at the input position.
        if (!m) {
            laser.MoveToAttempt(pos);
            return;
        }

        // MoleculeDrag is tested before MoleculeHold; any other molecule type is collected as a
        // tap.
        if (m is MoleculeDrag) {
            moleculeDrag(m, laser, regionIndex);
        }

        else if (m is MoleculeHold) {
            moleculeHold(m, laser, regionIndex);
        }

        else {
            moleculeTap(m, laser);
        }

        // lock input in this region
        // - restrict for points
        // - restrict end of holds/drags
        if (Game.controlMode != Game.ControlMode.Controller || GAMEPAD_REGION_TIMERS_ENABLED) {
            // Locks the region for one beat so repeated input there cannot collect again at once.
            regionTimers[regionIndex] = Metronome.Instance.timePerBeat;
        }
    }
    #endregion

    #region callback functions
    /// <summary>
    /// Depth button entry point. pos is in [-1,1] space, and the region must be open, the phase
    /// playable, the game unpaused and perfect mode off.
    /// </summary>
    void OnDepthButton(Vector3 pos) {
        int regionIndex = GetScanRegion(pos);

        // make sure the region's open
        if (regionIndex == -1 || regionTimers[regionIndex] > 0 || !allowCollection || GameManager.Instance.paused || GameOptions.debugPerfectMode) {
            return;
        }

        // check if we've grabbed any attachments that can respond to region button mediation
        // - MoleculeDrag
        bool bDragging = false;
        for (int i = 0; i < grabbedMolecules.Count; i++) {
            if (grabbedMolecules[i].attachment.collectable && grabbedMolecules[i].attachment is MoleculeDrag) {
                MoleculeDrag drag = grabbedMolecules[i].attachment as MoleculeDrag;
                if (drag != null && drag.grabbed) {
                    // Maps [-1,1] to [0,1]; (-0.5, 0.5) becomes (0.25, 0.75).
                    Vector2 pos2 = 0.5f * (Vector2.one + (Vector2)pos);
                    if (drag.updateDrag(pos2)) {
                        bDragging = true;
                    }
                }
            }
        }
        // When any held drag accepts the point, the press steers the drag instead of starting a
        // new collection.
        if (bDragging) {
            return;
        }

        // Depth input only uses the first laser swarm.
        ChildLaser idleLaser = lasers[0].GetIdleChildLaser();
        if (idleLaser) {
            AttemptCollection(regionIndex, idleLaser, pos);
        }
    }

    /// <summary>
    /// Frames outside the narrow window [mLastFrame+offset-slop, mCurFrame+offset+slop], which
    /// excludes goodScoreWindow. With last=100, cur=104, offset 0 and slop 2 the window is 98..106:
    /// frame 95 gives -3, frame 110 gives +4, and anything inside gives 0.
    /// </summary>
    public int getFrameDelta(Molecule m) {
        int minFrame = mLastFrame + perfectWindowOffsetFrames - perfectWindowSlopFrames;
        int maxFrame = mCurFrame + perfectWindowOffsetFrames + perfectWindowSlopFrames;
        int diff = 0;

        if (m.frame < minFrame) {
            diff = m.frame - minFrame;
        }

        else if (m.frame > maxFrame) {
            diff = m.frame - maxFrame;
        }

        return diff;
    }

    void moleculeTap(Molecule m, ChildLaser laser){
        int diff = getFrameDelta(m);
        // The timing delta is graded by Collect; effects spawn at the laser parent's FX transform.
        m.Collect(diff, laser.parent.GetFXTransform());
        laser.MoveTo(m.trackPosition);
    }

    void moleculeDrag(Molecule m, ChildLaser laser, int region) {
        MoleculeGrab grabbed = new MoleculeGrab();
        grabbed.attachment = m;
        grabbed.laser = laser;
        // The molecule is added to the grab list before grab runs, so update passes can track and
        // release it.
        grabbed.joystickIndex = (laser.parent == lasers[0]) ? 0 : 1;
        grabbedMolecules.Add(grabbed);

        MoleculeDrag drag = m as MoleculeDrag;
        
        // send the molecule and laser both towards the center, for the user
        // to redirect back out again, who cares about perfect grading
        Vector3 pos = Camera.main.WorldToViewportPoint(m.cachedTransform.position);
        // Target is the center of the drag's goal region converted from [-1,1] to viewport [0,1].
        // In a 2x2 grid region 1's center (0.5, 0.5) becomes (0.75, 0.75). z keeps the molecule's
        // viewport depth.
        Vector3 posInside = 0.5f * (Vector2.one + scanRegions[(int)drag.regionTarget].center);
        posInside.z = pos.z;
        
        drag.grab(laser.parent, pos, posInside, getFrameDelta(m));
        if (laser != null) {
            laser.LockTo(m.trackPosition);
        }
    }

    void moleculeHold(Molecule m, ChildLaser laser, int region) {
        MoleculeGrab grabbed = new MoleculeGrab();
        grabbed.attachment = m;
        grabbed.laser = laser;
        grabbed.joystickIndex = (laser.parent == lasers[0]) ? 0 : 1;
        grabbedMolecules.Add(grabbed);

        MoleculeHold hold = m as MoleculeHold;
        // The hold is tied to the region it was collected in; losing input there ends it.
        hold.grab(laser.parent, region, getFrameDelta(m));
        if (laser != null) {
            laser.LockTo(m.trackPosition);
        }
    }

    public void ResetBeats() {
        Debug.Log("resetting beats");
        // Resets every beat of the phase, not only the collectable ones.
        Beat[] allBeats = GameManager.Instance.phaseManager.GetAllBeats();
        for (int i = 0; i < allBeats.Length; i++) {
            allBeats[i].Reset();
        }
    }

    /// <summary>
    /// Order matters here. Molecules from the old list that fell below the new lower bound are
    /// marked missed before the list is replaced; otherwise they would drop out of the list
    /// unvisited.
    /// </summary>
    void UpdateBeats() {
        CollectPhase collectPhase = GameManager.Instance.phaseManager as CollectPhase;
        if (collectPhase == null) {
            return;
        }


        int minCollectableFrame = get_current_min_collectable_frame();
        int maxCollectableFrame = get_current_max_collectable_frame();

        // update collectable state
        if (collectableBeats != null) {
            foreach (Beat b in collectableBeats) {
                if (b is Molecule) {
                    Molecule m = (Molecule)b;

                    // Held drags and holds are never marked missed while grabbed.
                    if ((m is MoleculeHold || m is MoleculeDrag) && m.grabbed) {
                        continue;
                    }


                    if (b.frame < minCollectableFrame && !m.collectedThisLoop) {
                        m.Missed();
                    }
                }
            }
        }


        // New window list; every molecule in it becomes collectable.
        collectableBeats = GameManager.Instance.phaseManager.GetBeatsBetweenFrames(
                minCollectableFrame, maxCollectableFrame);

        foreach (Beat b in collectableBeats) {
            if (b is Molecule) {
                Molecule m = (Molecule)b;
                m.collectable = true;

                // Debug auto-collect with a zero delta. Perfect mode takes molecules within
                // last..cur frames plus or minus slop, and the soak test takes each collectable
                // molecule with about a 10% chance per update.
                if (
                    (GameOptions.debugPerfectMode && allowCollection &&
                     m.frame >= mLastFrame - perfectWindowSlopFrames &&
                     m.frame <= mCurFrame + perfectWindowSlopFrames) ||
                    (GameOptions.debugSoakTest &&
                     allowCollection &&
                     UnityEngine.Random.Range(0f, 100f) < 10)
                )
                {
                    m.Collect(0, lasers[0].cachedTransform); // get the first laser bar to spawn particles
                }
            }
        }

        //check if any tracking holds are finished, count down holds
        GameManager.Instance.phaseManager.CountdownBeats(mCurFrame);
    }

    /// <summary>
    /// Smoothing runs at the fixed timestep, so the Lerp rate does not depend on frame rate.
    /// </summary>
    void FixedUpdate() {
        if (GameManager.Instance.paused) return;

        if (Game.isController) {
            updateControllerLaserInput();
        }
    }
    
    // Update is called once per frame
    void Update() {
        base.Update();
        // Returning before the frames shift freezes the window, the timers and grab handling while
        // paused.
        if (GameManager.Instance.paused) return;
        mLastFrame = mCurFrame;
        mCurFrame = (int)GetPathCurrentFrame();

        UpdateBeats();
        
        // update timers
        for (int i = 0; i < regionTimers.Length; i++) {
            if (regionTimers[i] > 0f) {
                // Clamped so a large deltaTime cannot leave a negative timer.
                regionTimers[i] = Mathf.Max(0f, regionTimers[i] - Time.deltaTime);
            }
        }
        
        // update lasers
        if (Game.controlMode == Game.ControlMode.Camera) {
            updateCameraLaser();
            updateCameraAttachedMolecules();
        }
        else {
            updateControllerLasers();
            updateControllerAttachedMolecules();
        }

        // draw lasers
        drawLasers();
    }
    
    /// <summary>
    /// Releases the laser, aborts the molecule unless it was already collected, and removes the
    /// entry. Callers that loop forward decrement their index afterwards so the next entry is not
    /// skipped.
    /// </summary>
    void releaseAttachedMoleculeAt(int index) {
        if (grabbedMolecules[index].laser != null) {
            grabbedMolecules[index].laser.Release();
        }
        
        if (!grabbedMolecules[index].attachment.collected) {
            MoleculeDrag drag = grabbedMolecules[index].attachment as MoleculeDrag;
            MoleculeHold hold = grabbedMolecules[index].attachment as MoleculeHold;
            
            if (drag) {
                drag.abort();
            }
            else if (hold) {
                hold.abort();
            }
        }
        
        grabbedMolecules.RemoveAt(index);
    }
    
    /// <summary>
    /// A hold ends when fewer than 4 depth points landed in its target region since the last reset.
    /// It must be checked before resetOccupiedRegions clears the counts for the next frame.
    /// </summary>
    void updateCameraAttachedMolecules() {
        Camera main = Camera.main;
        for (int i = 0; i < grabbedMolecules.Count; i++) {
            // a hold is lost when its region has too few depth samples
            if (grabbedMolecules[i].attachment.collectable) {                    
                MoleculeHold hold = grabbedMolecules[i].attachment as MoleculeHold;
                if (hold && regionSamples[hold.targetRegion] < 4) {
                    hold.collectable = false;
                }
            }
            
            // check if it's no longer collectable
            if (!grabbedMolecules[i].attachment.collectable) {
                releaseAttachedMoleculeAt(i);
                i--;
            }
        }
        
        // refresh for next frame
        resetOccupiedRegions();
    }

    /// <summary>
    /// A grabbed drag follows its stick mapped to [0,1]. A hold ends as soon as its stick points at
    /// another region or sits in the dead zone, since -1 never equals a region.
    /// </summary>
    void updateControllerAttachedMolecules() {
        atrophy.Gamepad pad = InputManager.Instance.gamepad;

        for (int i = 0; i < grabbedMolecules.Count; i++) {
            if (grabbedMolecules[i].attachment.collectable) {                    
                MoleculeDrag drag = grabbedMolecules[i].attachment as MoleculeDrag;
                MoleculeHold hold = grabbedMolecules[i].attachment as MoleculeHold;

                if (drag != null && drag.grabbed) {
                    int region = GetScanRegion(drag.trackPosition);
                    Vector2 pos = 0.5f * (Vector2.one + pad.GetJoystickAt(grabbedMolecules[i].joystickIndex));
                    drag.updateDrag(pos);
                }
                
                else if (hold != null && hold.grabbed) {
                    int region = GetJoystickRegion(pad.GetJoystickAt(grabbedMolecules[i].joystickIndex));
                    if (region != hold.targetRegion) {
                        hold.collectable = false;
                    }
                }
            }

            // check if it's no longer collectable
            if (!grabbedMolecules[i].attachment.collectable) {
                releaseAttachedMoleculeAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Converts a region from [-1,1] with y up to GUI pixels with y down. On 800x600, region
    /// (-1,0,1,1) becomes x=0, y=0, 400x300. border trims half its size from each side.
    /// </summary>
    void DrawRegion(int index, float border = 0) {
        GUI.DrawTexture(new Rect() {
            x = Screen.width * 0.5f * (scanRegions[index].x + 1) + 0.5f * border,
            y = Screen.height * 0.5f * (1f - scanRegions[index].y - scanRegions[index].height) + 0.5f * border,
            width = Screen.width * 0.5f * scanRegions[index].width - border,
            height = Screen.height * 0.5f * scanRegions[index].height - border
        }, Texture2D.whiteTexture);
    }

    int GetJoystickRegion(Vector2 pos) {
        // Dead zone: a stick under about 0.316 magnitude selects no region.
        if (pos.sqrMagnitude < 0.1f) {
            return -1;
        }

        return GetScanRegion(pos);
    }

    /// <summary>
    /// Collect-left maps to laser 0, collect-right to laser 1, and anything else to -1.
    /// </summary>
    int GetLaserIndex(atrophy.Gamepad pad, uint alias) {
        if (GameInput.IsCollectLeft(alias)) {
            return 0;
        }
        if (GameInput.IsCollectRight(alias)) {
            return 1;
        }
        return -1;
    }

    /// <summary>
    /// The region the button's own stick points at, or -1 if the button is not a collect button or
    /// the stick is centered.
    /// </summary>
    int GetButtonRegion(atrophy.Gamepad pad, uint alias) {
        int laserIndex = GetLaserIndex(pad, alias);
        if (laserIndex < 0) {
            return -1;
        }
        return GetJoystickRegion(pad.GetJoystickAt(laserIndex));
    }

    void OnGamepadButtonDown(atrophy.Gamepad pad, int buttonIndex, uint alias) {
        if (!InputManager.CanReceiveInput(this) || !InputManager.CanReceiveInput(pad)) {
            return;
        }

        int laserIndex = GetLaserIndex(pad, alias);
        if (laserIndex < 0) {
            return;
        }

        // The pulse fires for any collect button press, even when the region checks below block
        // collection.
        controllerLaserData.TriggerLaserPulse(laserIndex);

        int regionIndex = GetButtonRegion(pad, alias);
        if (regionIndex == -1 || regionTimers[regionIndex] > 0 || Game.controlMode != Game.ControlMode.Controller || 
            !allowCollection || GameManager.Instance.paused || GameOptions.debugPerfectMode) {
            return;
        }
        LaserSwarm laserSwarm = lasers[laserIndex];
        ChildLaser idleLaser = laserSwarm.GetIdleChildLaser();
        if (idleLaser) {
            // Gamepad attempts aim at the region center, not at the exact stick position.
            AttemptCollection(regionIndex, idleLaser, scanRegions[regionIndex].center);
        }
    }

    /// <summary>
    /// Release frees every grabbed drag or hold whose track position lies in the region the
    /// button's stick points at, whichever laser grabbed it.
    /// </summary>
    void OnGamepadButtonUp(atrophy.Gamepad pad, int buttonIndex, uint alias) {
        if (!InputManager.CanReceiveInput(this) || !InputManager.CanReceiveInput(pad)) {
            return;
        }

        int regionIndex = GetButtonRegion(pad, alias);
        if (regionIndex == -1 || Game.controlMode != Game.ControlMode.Controller || GameManager.Instance.paused || GameOptions.debugPerfectMode) {
            return;
        }

        for (int i = 0; i < grabbedMolecules.Count; i++) {
            // check if it's no longer collectable
            Molecule m = grabbedMolecules[i].attachment;
            if (!m || !m.collectable) {
                continue;
            }
            if (!m.grabbed) {
                continue;
            }

            if (!(m is MoleculeDrag || m is MoleculeHold)) {
                continue;
            }

            if (GetScanRegion(m.trackPosition) != regionIndex) {
                continue;
            }

            releaseAttachedMoleculeAt(i);
            i--;
        }
    }
    #endregion

    #region laser swarm


    void initLaserSwarm() {
        // setup the swarm settings
        foreach (LaserSwarm swarm in lasers) {
            // Jitter is set between 0 and jitterRadius, and each swarm laser is set not to follow.
            swarm.setSwarmJitterRadius(0f, jitterRadius);
            for (int i = 0; i < swarm.getNumSwarmLasers(); i++) {
                swarm.setSwarmFollow(i, false);
            }
        }
    }

    void initControllerInput() {
        smoothControllerInput = new Vector2[lasers.Length];
        for (int i = 0; i < smoothControllerInput.Length; i++) {
            smoothControllerInput[i] = Vector2.zero;
        }
    }

    void updateCameraLaser() {
        lasers[0].updateLaserHeadPosition(cachedTransform.rotation, cachedTransform.position);
    }

    /// <summary>
    /// Laser 0 rests at -controllerIdleOffset and the others at +offset, plus smoothed input. With
    /// offset 0.5 and input (0.2, 0), laser 0 targets (-0.3, 0). The target is converted to
    /// beat-window space and rotated by the camera.
    /// </summary>
    void updateControllerLasers() {
        Quaternion camRot = Camera.main.transform.rotation;
        Vector2 offset = new Vector2(controllerIdleOffset, 0f);

        for (int i = 0; i < lasers.Length; i++) {
            Vector2 targetPos = ((i == 0) ? -offset : offset) + smoothControllerInput[i];
            Vector3 headOffset = GetPositionInBeatWindowSpace(targetPos);
            Vector3 targetSurfacePos = cachedTransform.position + camRot * headOffset;
            lasers[i].updateLaserHeadPosition(camRot, targetSurfacePos);
            lasers[i].trackPosition = targetPos;
        }
    }

    void updateControllerLaserInput() {
        for (int i = 0; i < lasers.Length; i++) {
            Vector2 joyPos = ControllerLaserHelper.GetJoyPos(i, false);
            // Each fixed step closes 10% of the remaining gap; from 0 toward 1 the value goes 0.1,
            // 0.19, 0.271.
            smoothControllerInput[i] = Vector2.Lerp(smoothControllerInput[i], joyPos, 0.1f);
        }
    }
    #endregion

}
