using UnityEngine;

// Beats can be smples, collectables, puzzles, teaching props, cinema cameras, etc

// NOTE: only on beat can be active at once on a given laser (single beat for now, until we encounter a need
// to support a beat network).
// So this class is a seperated model from unity's concept of transform, and then sets its TRS to match the last
// sequenced value

public class Beat : GameBehavior {
	/// <summary>
	/// A beat belongs to one laser and frame; its transform is recomputed from the laser path, not
	/// kept as its own state.
	/// </summary>
	protected int mFrame; // Frame on which this beat should be played back
	protected Vector2 mTrackPosition; // Point in the frame, in Track space
	protected PlayerLaser mLaser; // The laser on which this beat is getting played

    protected PlayMakerFSM fsm;
    /// <summary>
    /// -1 means no countdown has been sent, so any positive count fires an event.
    /// </summary>
    private int countdown;

    public Texture editorIcon;
    public GameObject hitParticlePrefab;

	public int frame { get { return mFrame; } }
	public Vector2 trackPosition { get { return mTrackPosition; } }
	public PlayerLaser laser { get { return mLaser; } }

    static int maybe_adjust_frame_for_teddy(int original_frame) 
    {
        // On the controller in this level only, beats are moved ten frames earlier.
        if (Game.isController && Application.loadedLevelName.ToLower() == "memtrack_teddy") {
            return (original_frame - 10);
        }
        return original_frame;
    }
	
    /// <summary>
    /// SetActive runs on each child as well, so the whole hierarchy's own active flags change, not
    /// only the root's.
    /// </summary>
    protected void set_active_all_objects_recursively(GameObject parent, bool active) {
        parent.SetActive(active);
        foreach (Transform child in parent.transform) {
            set_active_all_objects_recursively(child.gameObject, active);
        }
    }
    
    void spawn_controller_particles(GameObject prefab, Transform attractor, Color particle_color) {
        // During the collect phase the phase's particle system replaces the given prefab.
        if (GameManager.Instance.phaseManager is CollectPhase) {
            // HACK for test editing ... gross
            CollectPhase collectPhase = (GameManager.Instance.phaseManager as CollectPhase);
            prefab = collectPhase.controllerHitMoleculePartSys;
        }
    
        if (prefab) {
            GameObject psysObj = (GameObject) Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            ParticlePlayground.PlaygroundParticlesC psys = psysObj.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
            // Particles are emitted from the beat's world position; the attractors are pointed at
            // the target.
            psys.sourceTransform.position = this.cachedTransform.position;

            Renderer rend = psysObj.GetComponent<Renderer>();
            Material mat = rend.material;
            mat.SetColor("_TintColor", particle_color);

            FixParticleAttractors(psys, attractor);
        }
    }

    void spawn_camera_particles(GameObject prefab, Transform attractor) {
        PlayerLaser activeLaser = GameManager.Instance.activeLaser;
        if (prefab && activeLaser)
        {
        // The system is created at an offset relative to the laser and then sourced from the laser
        // transform, so it follows the laser.
        Vector3 offset = (this.cachedTransform.position - activeLaser.cachedTransform.position);

            GameObject psysObj = (GameObject) Object.Instantiate(prefab, offset, Quaternion.identity);
            ParticlePlayground.PlaygroundParticlesC psys = psysObj.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
            psys.sourceTransform = activeLaser.cachedTransform;

            if (attractor) {
                FixParticleAttractors(psys, attractor);
            }
        }
    }

	public void SyncTransform()
	{
		if (mLaser)
		{
			Vector3 worldPos = Vector3.zero;
			Quaternion rot = Quaternion.identity;

            // World position and rotation come from the laser path at this beat's frame and track
            // position.
            mLaser.GetBeatTransformAtFrame(mTrackPosition, frame, out worldPos, out rot);
            this.cachedTransform.position = worldPos;
            this.cachedTransform.rotation = rot;
		}
	}

    protected void Awake() {
        fsm = GetComponent<PlayMakerFSM>();
        countdown = -1;
    }

    public void Countdown(int numBeats) {
        // A repeated count sends no event, so calling every frame fires each countdown event once.
        if (numBeats == countdown) {
            return ;
        }
        if (fsm && numBeats > 0) {
            // Event names are built from the count, e.g. "Beat.Countdown3"; zero and negative
            // counts send nothing but are still recorded.
            fsm.SendEvent("Beat.Countdown" + numBeats);
        }
        countdown = numBeats;
    }

    public void Init(PlayerLaser laserObj, BeatSpawnInfo info) 
    {
        // The name carries the unadjusted frame from the spawn info.
        this.name = this.GetType().Name + info.frame.ToString();
		mLaser = laserObj;

        mFrame = maybe_adjust_frame_for_teddy(info.frame);

        mTrackPosition = info.position;
        // Sync must happen before parenting, so the world pose is set first and then kept relative
        // to the path.
        SyncTransform();

		// Parent this transform to the laser so that we move along with it, after setting the initial local TRS to the world space values we calculated in SyncTransform
        if (laserObj && laserObj.GetPath()) {
            this.cachedTransform.parent = laser.GetPath().transform;
        }
    }

    public void Deactivate() {
        set_active_all_objects_recursively(this.gameObject, false);
    }

    public void Activate() {
        set_active_all_objects_recursively(this.gameObject, true);

        if (fsm) {
            fsm.SendEvent("Beat.OnActivate");
        }
    }

    public bool IsActive() {
        return this.gameObject.activeSelf;
    }

    public virtual void Reset() {
        // Lets the same countdown values fire again after a reset.
        countdown = -1;
    }
    
    protected static void FixParticleAttractors(ParticlePlayground.PlaygroundParticlesC sys, Transform target) {
        if (sys.manipulators == null) {
            return;
        }
        for (int i = 0; i < sys.manipulators.Count; i++) {
            ParticlePlayground.ManipulatorObjectC manip = sys.manipulators[i];
			// Every manipulator is retargeted, so each attractor pulls toward the same target.
			manip.transform.SetFromTransform(target);
        }
    }

    protected void SpawnParticles(GameObject prefab, Transform attractor, Color particle_color) {
        // Controller and camera builds spawn particles differently; only the controller applies
        // particle_color.
        if (Game.isController) {
            spawn_controller_particles(prefab, attractor, particle_color);
        } else {
            spawn_camera_particles(prefab, attractor);
        }
    }
}
