/*
 * Drives the player's lasers and the placement of beats along a camera path. Awake halves the beat
 * window vertically on controller builds, lets one BeatLayout component spawn the beats, and
 * creates one laser swarm for camera builds or two for controller builds. Those swarms are colored
 * from inspector values or from ControllerLaserHelper. Path queries turn a frame index into a
 * fraction of the path's total frame count, which comes from the animator's duration and bpm. A
 * normalized track position inside the beat window is then offset along the path's rotated right
 * and up axes. Per-frame position and orientation results are cached only when this component is
 * an AssemblyLaser.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerLaser : GameBehavior {
    public GameObject positionPath;
    public LaserSwarm cameraLaserTemplate;
    public LaserSwarm controllerLaserTemplate;
    public BeatLayout debugForceLayout;

    public Color parentColor = new Color(0.972549f, 0.3411765f, 0f);
    public Color childColor = new Color(0.7568628f, 0.7490196f, 1f);
    [Range(0, 1)]
    public float parentBloom = 0.3f;
    [Range(0, 1)]
    public float childBloom = 0.3f;

    private BeatLayout mActiveLayout;
    protected LaserSwarm[] lasers;
    public ControllerLaserHelper controllerLaserData = new ControllerLaserHelper();
    
    /// <summary>
    /// Camera builds use the single inspector color for every laser, while controller builds ask
    /// the helper per laser index, so each hand's laser can differ.
    /// </summary>
    protected Color get_default_parent_laser_color(int laser_idx)
    {
        return Game.isCamera ? parentColor : controllerLaserData.GetDefaultParentColor(laser_idx);
    }
    protected Color get_default_child_laser_color(int laser_idx)
    {
        return Game.isCamera ? childColor : controllerLaserData.GetDefaultChildColor(laser_idx);
    }
    private float get_default_parent_bloom()
    {
        return Game.isCamera ? parentBloom : controllerLaserData.GetParentBloom();
    }
    private float get_default_child_bloom()
    {
        return Game.isCamera ? childBloom : controllerLaserData.GetChildBloom();
    }


    public Vector2 beatWindowMax = Vector2.one;
    public Vector2 beatWindowMin = Vector2.one * -1;
    public float bpm = 110;		// aka tempo

    /// <summary>
    /// A negative value means not yet read; GetPathDuration fills it from the animator on the first
    /// call that finds one and does not refresh it afterwards.
    /// </summary>
    private float pathDuration = -1;

    /// <summary>
    /// Only AssemblyLaser instances cache; any other subclass recomputes positions and orientations
    /// on each call.
    /// </summary>
    private bool cacheTransforms { get { return this is AssemblyLaser;  } }

    private Dictionary<int, Vector3> positionCache = new Dictionary<int, Vector3>();
    private Dictionary<int, Quaternion> orientationCache = new Dictionary<int, Quaternion>();

    private bool firstFrame = true;
    private bool secondFrame = true;

    public BeatLayout activeLayout { get { return mActiveLayout; } }

    /// <summary>
    /// Quadratic ease: the first half accelerates away from start, the second half decelerates into
    /// end. With lerp 0.25, elapsed is 0.5 and the result is start + delta/8. With lerp 1, elapsed
    /// becomes 1 after the decrement, 1*(1-2)-1 is -2, and -delta/2 * -2 gives start + delta, which
    /// is end.
    /// </summary>
    public static Vector2 EaseInAndOutQuadratic(float lerp, Vector2 start, Vector2 end) {
        Vector2 delta = end - start;
        float elapsed = lerp * 2;
        if (elapsed < 1)
            return delta / 2 * elapsed * elapsed + start;
        elapsed--;
        return -delta / 2 * (elapsed * (elapsed - 2) - 1) + start;
    }
    /// <summary>
    /// Vector3 overload of the same curve.
    /// </summary>
    public static Vector3 EaseInAndOutQuadratic(float lerp, Vector3 start, Vector3 end) {
        Vector3 delta = end - start;
        float elapsed = lerp * 2;
        if (elapsed < 1)
            return delta / 2 * elapsed * elapsed + start;
        elapsed--;
        return -delta / 2 * (elapsed * (elapsed - 2) - 1) + start;
    }

    /// <summary>
    /// Path frames per second are rows per beat times beats per second. For example, 120 bpm is 2
    /// beats per second, so fps is twice kRowsPerBeat.
    /// </summary>
    public float fps {
        get {
            float beats_per_second = bpm / 60f;
            return LevelData.kRowsPerBeat * beats_per_second;
        }
    }

    protected void Awake() {
        Debug.Log("PlayerLaser.Awake!");

        if (Game.isController) {
            // HTC currently does not request users to clear out their play space before
            // playing the game, which can cause issues when the play space is more vertically
            // oriented than the HTC spec, eg: floor to shoulders instead of waist to shoulders.
            // as such, we'll just chop the play area vertically in half and use the bottom half.
            float play_area_size = beatWindowMax.y - beatWindowMin.y;
            float half_vertical_size = play_area_size * 0.5f;
            // Keeps the lower half, so a window of -1..1 becomes -1..0.
            beatWindowMax.y = beatWindowMin.y + half_vertical_size;
        }

        // Beats and lasers exist from Awake onward, before any Start call in the scene runs.
        SpawnBeats ();
        initLasers ();
        this.controllerLaserData.Init();
        firstFrame = true;
        secondFrame = true;
    }

	protected void Start() {
        Debug.Log("PlayerLaser.Start!");
	}
    protected void Update() {
        // Hands the lasers array to the helper each frame; initLasers must already have filled it
        // in Awake.
        this.controllerLaserData.Update(this.lasers);
    }

    public CameraPath GetPath() {
        return positionPath ? positionPath.GetComponent<CameraPath>() : null;
    }
    /// <summary>
    /// Finds the CameraPathAnimator on positionPath's CameraPath and memoizes it in myPathAnim. A
    /// null result is not stored, so the lookup repeats on later calls until one is found.
    /// </summary>
    public CameraPathAnimator GetPathAnimator() {
        return myPathAnim ? myPathAnim : (myPathAnim = positionPath && positionPath.GetComponent<CameraPath>() ? positionPath.GetComponent<CameraPath>().GetComponent<CameraPathAnimator>() : null);
    }
    public float GetPathLength() {
        return positionPath && positionPath.GetComponent<CameraPath>() ? positionPath.GetComponent<CameraPath>().pathLength : 0;
    }
    public float GetPathDuration() {
        // Without an animator this stays at -1.
        if (pathDuration < 0 && GetPathAnimator()) {
            pathDuration = GetPathAnimator().GetPathDuration();
        }
        return pathDuration;
    }

    /// <summary>
    /// Total number of frames along the path; frame / this value gives the path fraction used by
    /// the position and orientation lookups.
    /// </summary>
    public int GetPathNumFrames() {
        var anim = GetPathAnimator();
        // The raw beat count is cast to int before multiplying, so 8.5 beats counts as 8 beats of
        // rows.
        if (anim && anim.useDuration && anim.durationUnit == CameraPathAnimator.TimeUnit.Beats) {
            // when the animator uses beats as a unit, bpm is redundant, so ignore it
            return LevelData.kRowsPerBeat * (int)anim.rawPathDuration;
        }

        // Truncates toward zero. With no animator GetPathDuration returns -1, so the result is
        // negative.
        return (int) (GetPathDuration() * this.fps);
    }
    public Vector3 GetPositionAtFrame(int frame) {

        CameraPath cam_path = GetPath();
        if (cam_path) {
            Vector3 pos;
            // Frame 0 maps to fraction 0, the path start, and frame == GetPathNumFrames() maps to
            // fraction 1, its end. Without a path, the object's own position is returned and
            // nothing is cached.
            if (!positionCache.TryGetValue(frame, out pos)) {
                pos = cam_path.GetPathPosition((float) frame / GetPathNumFrames());
                if (this.cacheTransforms) {
                    positionCache.Add(frame, pos);
                }
            }
            return pos;
        } else {
            return cachedTransform.position;
        }
    }
    public Quaternion GetOrientationAtFrame(int frame) {
        // The animator driving the main camera is preferred over positionPath's animator. It is
        // searched for whenever cameraPathAnim is unset and kept once found.
        if (!cameraPathAnim) {
            cameraPathAnim = CameraPathAnimator.FindAnyAnimatorForObject(Camera.main.transform);
        }
        CameraPathAnimator anim = cameraPathAnim ? cameraPathAnim : GetPathAnimator();
        if (anim) {
            Quaternion rot;
            if(!orientationCache.TryGetValue (frame, out rot)) {
        		rot = anim.GetAnimatedOrientation ((float) frame / GetPathNumFrames(), false);
                if (this.cacheTransforms) {
                    orientationCache.Add(frame, rot);
                }
        	}
            return rot;
        } else {
            return cachedTransform.rotation;
        }
    }
    /// <summary>
    /// The rotation is the path orientation at that frame. The position is the path point moved by
    /// the beat-window coordinates of trackPosition along that rotation's right and up axes. The
    /// method is virtual, so subclasses can place beats differently.
    /// </summary>
    public virtual void GetBeatTransformAtFrame(Vector2 trackPosition, int frame, out Vector3 pos, out Quaternion rot) {
        rot = GetOrientationAtFrame(frame);
        Vector2 beat_local_pos = GetPositionInBeatWindowSpace(trackPosition);
        pos = GetPositionAtFrame(frame) + beat_local_pos.x * (rot * Vector3.right) + beat_local_pos.y * (rot * Vector3.up);
    }
    public Vector3 GetBeatPositionAtFrame(Vector2 trackPosition, int frame) {
        Quaternion rot;
        Vector3 pos;
        GetBeatTransformAtFrame(trackPosition, frame, out pos, out rot);
        return pos;
    }

    /// <summary>
    /// Requires a path animator; there is no null check.
    /// </summary>
    public float GetPathCurrentTime() {
            var anim = GetPathAnimator();
            return anim.currentTime;
    }
    /// <summary>
    /// Converts the animator's current time into path frames using fps.
    /// </summary>
    public float GetPathCurrentFrame() {
            var anim = GetPathAnimator();
            return anim.currentTime * this.fps;
    }

    /// <summary>
    /// Moves current toward target by the fraction scale*dt of the remaining gap, and snaps to
    /// target once both axes are within 0.005. For example, current 1, target 0, scale 10 and dt
    /// 0.016 give 1 - 0.16 = 0.84. If scale*dt is above 1, the step passes the target.
    /// </summary>
    public static Vector2 DampenPos(Vector2 current, Vector2 target, float scale, float dt) {
        Vector2 delta = current - target;
        if (Mathf.Abs(delta.x) < 0.005f && Mathf.Abs(delta.y) < 0.005f) {
            return target;
        }
        return current - delta * (scale * dt);
    }

    /// <summary>
    /// Maps a position where -1..1 on each axis spans the beat window: window center plus pos times
    /// half the extent. After the controller halving to -1..0 on y, pos.y 1 gives 0 and pos.y -1
    /// gives -1.
    /// </summary>
    public Vector2 GetPositionInBeatWindowSpace(Vector2 pos)
    {
        return new Vector2(
            (beatWindowMax.x + beatWindowMin.x)*.5f + pos.x * (beatWindowMax.x - beatWindowMin.x)*.5f, 
            (beatWindowMax.y + beatWindowMin.y)*.5f + pos.y * (beatWindowMax.y - beatWindowMin.y)*.5f 
        );
    }

    void OnValidate()
    {
    }

	/// <summary>
	/// Requires initLasers to have run, since lasers is null before Awake.
	/// </summary>
	protected void drawLasers() {
		for(int i = 0; i < lasers.Length; ++i) {
			lasers[i].Draw();
		}
	}
    /// <summary>
    /// Each clone's index selects its default colors, while bloom comes from one shared value for
    /// all of them.
    /// </summary>
    protected void initLasers()
    {
        LaserSwarm laser_template;
        int laser_count = 0;
        if (Game.isCamera)
        {
            laser_template = cameraLaserTemplate;
            laser_count = 1;
        }
        else
        {
            laser_template = controllerLaserTemplate;
            laser_count = 2;
        }

        this.lasers = new LaserSwarm[laser_count];
        for (int i = 0; i < laser_count; ++i)
        {
            this.lasers[i] = GameObject.Instantiate<LaserSwarm>(laser_template);
            this.lasers[i].setParentColor(this.get_default_parent_laser_color(i));
            this.lasers[i].setSwarmColor(this.get_default_child_laser_color(i), 0);
            this.lasers[i].setParentEmissionGain(this.get_default_parent_bloom());
            this.lasers[i].setSwarmEmissionGain(this.get_default_child_bloom());
        }
    }

    private CameraPathAnimator myPathAnim;
    public CameraPathAnimator cameraPathAnim;
    private List<Beat> mBeats;
    public bool disableLasers;
    private int lastFrame;
    private float beatAlpha;
    public List<Beat> beats { get { return mBeats; } }
    public int numBeats { get { return mBeats != null ? mBeats.Count : 0; } }

	/// <summary>
	/// Picks which BeatLayout on this object spawns beats and disables the others, so only the
	/// chosen layout stays enabled.
	/// </summary>
	private void SpawnBeats()
	{
        var layouts = GetComponents<BeatLayout>();
        // In debug builds, a forced layout wins whether or not it reports itself available.
        if (Debug.isDebugBuild && debugForceLayout != null)
        {
            Debug.Log("using debug beat layout");
            for (int i = 0; i < layouts.Length; ++i)
            {
                if (layouts[i] != debugForceLayout)
                {
                    layouts[i].enabled = false;
                }
            }
            mActiveLayout = debugForceLayout;
            mBeats = debugForceLayout.SpawnBeats();
        }
        else
        {
            // Layouts that are not available are disabled right away and never considered.
            List<BeatLayout> available_layouts = new List<BeatLayout>();
            for (int i = 0; i < layouts.Length; ++i)
            {
                var layout = layouts[i];
                if (layout.available)
                {
                    available_layouts.Add(layout);
                }
                else
                {
                    layout.enabled = false;
                }
            }
            // With no available layout, mActiveLayout and mBeats stay null and numBeats reports 0.
            if (available_layouts.Count > 0)
            {
                // The integer form of Random.Range excludes the maximum, so idx always lies in
                // 0..Count-1.
                int idx = UnityEngine.Random.Range(0, available_layouts.Count);
                Debug.Log("choosing beat layout " + idx + " of " + available_layouts.Count + "(" + available_layouts[idx].description + ")");
                for (int i = 0; i < available_layouts.Count; ++i)
                {
                    if (i != idx)
                    {
                        available_layouts[i].enabled = false;
                    }
                    else
                    {
                        mActiveLayout = available_layouts[i];
                        mBeats = mActiveLayout.SpawnBeats();
                    }
                }
            }
        }
	}

	/// <summary>
	/// Builds a new quad mesh and a new material on every call from the beat window corners in
	/// world space. The Vector2 corners convert to Vector3 with z 0.
	/// </summary>
	protected void DrawBeatWindow() {
        var tl = cachedTransform.TransformPoint(beatWindowMin);
        var br = cachedTransform.TransformPoint(beatWindowMax);
        var bl = cachedTransform.TransformPoint(new Vector3(beatWindowMin.x, beatWindowMax.y, 0));
        var tr = cachedTransform.TransformPoint(new Vector3(beatWindowMax.x, beatWindowMin.y, 0));
        Mesh quad = new Mesh();
        Vector3[] verts = new Vector3[4];
        verts[0] = tl;
        verts[1] = bl;
        verts[2] = br;
        verts[3] = tr;
        Vector2[] uvs = new Vector2[4];
        uvs[0] = new Vector2(0f, 0f);
        uvs[1] = new Vector2(1f, 0f);
        uvs[2] = new Vector2(1f, 1f);
        uvs[3] = new Vector2(0f, 1f);
        // Two triangles, 0-1-2 and 3-0-2, share the diagonal from vertex 0 to vertex 2.
        int[] tri = new int[6];
        tri[0] = 0;
        tri[1] = 1;
        tri[2] = 2;
        tri[3] = 3;
        tri[4] = 0;
        tri[5] = 2;
        quad.vertices = verts;
        quad.uv = uvs;
        quad.triangles = tri;
        Material m = new Material(Shader.Find("Unlit/Transparent"));
        m.color = new Color(1f, 1f, 1f, 0.25f);
        
        // An identity matrix is used because the vertices are already transformed into world
        // space.
        Graphics.DrawMesh(quad, Matrix4x4.identity, m, 0);

	}


    /// <summary>
    /// Prefers the PlayerLaser on the object tagged Player and falls back to any PlayerLaser in the
    /// scene only when no tagged object exists. A tagged object without the component yields null.
    /// </summary>
    public static PlayerLaser FindLaser() {
        GameObject player = GameObject.FindWithTag("Player");
        if(player) {
            return player.GetComponent<PlayerLaser>();
        } else {
            return Object.FindObjectOfType<PlayerLaser>();
        }
    }
}
