/*
 * Positions the player's lasers each frame and judges them against the gates on the beat path.
 * Camera mode steers a single laser from the tracked hand, while controller modes steer each laser
 * from stick input that FixedUpdate smooths into smoothControllerInput. Update then places and
 * draws the lasers and calls UpdateBeats. UpdateBeats first scores the gates fetched on the
 * previous update, then fetches the next look-ahead window and flags the gates the lasers are
 * predicted to reach. setConvergenceLevel decides how many of each laser's swarm sub-lasers are
 * merged onto it.
 */
using UnityEngine;

public class AssemblyLaser : PlayerLaser
{
	private const float DAMPEN_SCALE = 10f;
	private const float COLOR_CHANGE_TIME = 1f;

	// the sphere used as hit-detection
	private SphereCollider sphere;
	/// <summary>
	/// True between removeLasers and restoreLasers; read from outside through Suspended().
	/// </summary>
	private bool suspended;

	/// <summary>
	/// Beats in the look-ahead window fetched by the previous UpdateBeats; the next call scores
	/// those whose frame has been reached.
	/// </summary>
	private Beat[] upcomingBeats;

	public GameObject controllerPositionPathOverride;
	public Vector3 controllerPositionPathOffset;

	/// <summary>
	/// One smoothed stick value per laser, written in FixedUpdate and read by
	/// updateControllerLasers in Update.
	/// </summary>
	private Vector2[] smoothControllerInput;

	public float swarmJitterOuterRadius = 2f;
	public float swarmJitterInnerRadius = 1.5f;
	public float swarmJitterMergedRadius = 0.25f;

	public int numFramesToLookAhead = 32;

	public float controllerIdleOffset = 0.5f;
	/// <summary>
	/// Multiplies raw stick input component-wise, so the default discards horizontal movement:
	/// stick (0.8, 0.5) becomes (0, 0.5).
	/// </summary>
	public Vector2 controllerInputScale = new Vector2(0f , 1f);

	/// <summary>
	/// The same test is used in Awake, Update and GetBeatTransformAtFrame, so the live laser
	/// placement and the predicted beat positions both get the offset.
	/// </summary>
	private bool should_use_position_path_override() {
		return Game.controlMode == Game.ControlMode.Controller4 && controllerPositionPathOverride != null;
	}

	private void Awake() {
		if (should_use_position_path_override()) {
			if (positionPath) {
				positionPath.GetComponent<CameraPathAnimator>().enabled = false;
			}
			// The path is swapped before base.Awake is called, so any use of positionPath there
			// sees the override.
			positionPath = controllerPositionPathOverride;
		}
		base.Awake();
		sphere = GetComponent<SphereCollider>();
		// The collider is disabled; only its radius (hit size) and, in camera mode, its center
		// (head offset) are read.
		sphere.enabled = false;

		setConvergenceLevel(0);
		initControllerInput();
	}
	private void Start() {
		base.Start();
	}
	private void OnDisable() {
	}
	void UpdateBeats(int frame) {
		if (upcomingBeats != null) {
			for (int i=0; i<upcomingBeats.Length; ++i) {
				var gate = upcomingBeats[i] as Gate;
				// A gate is scored only once its frame is at or before the current frame and it is
				// still idle with an enabled collider.
				if (gate == null || !gate.cachedCollider.enabled || !gate.idle || gate.frame > frame) {
					continue;
				}
				var hit = false;
				for (int j=0; j<lasers.Length; ++j) {
					var laser = lasers[j];
					// Tests the segment each laser moved along this update, widened by the sphere
					// radius. The first laser that hits ends the search, and a gate no laser hits
					// is reported missed. Debug perfect mode forces a hit, and soak testing forces
					// one about 75% of the time.
					if (gate.Raycast(laser.lastPosition , laser.position , sphere.radius) || GameOptions.debugPerfectMode || (GameOptions.debugSoakTest && Random.Range(0 , 100) < 75)) {
						gate.Hit(laser.cachedTransform);
						hit = true;
						break;
					}
				}
				if (!hit) {
					gate.Missed();
				}
			}
		}
		// For example, frame 100 with the default look-ahead of 32 fetches beats between frames
		// 100 and 132.
		upcomingBeats = GameManager.Instance.phaseManager.GetBeatsBetweenFrames(frame , frame + numFramesToLookAhead);
		if (upcomingBeats != null) {
			for (int i=0; i<upcomingBeats.Length; ++i) {
				var gate = upcomingBeats[i] as Gate;
				if (!gate || !gate.cachedCollider.enabled) {
					continue;
				}
				var targeted = false;
				for (int j = 0; !targeted && j < lasers.Length; ++j) {
					// Predicts where each laser would be at the gate's frame if its current track
					// position held.
					var laserPos = GetBeatPositionAtFrame(lasers[j].trackPosition , gate.frame);
					targeted = gate.HitTest(laserPos , sphere.radius);
				}
				gate.targeted = targeted;

			}
		}
		GameManager.Instance.phaseManager.CountdownBeats(frame);
	}
	private void FixedUpdate() {
		if (GameManager.Instance.paused || !GetPath().IsTargetActive(GetPathAnimator().percentage) || disableLasers) {
			return;
		}
		if (Game.isController) {
			updateControllerLaserInput();
		}
	}
	private void Update() {
		if (should_use_position_path_override()) {
			transform.rotation = Camera.main.transform.rotation;
			transform.position = Camera.main.transform.position + transform.rotation * controllerPositionPathOffset;
		}
		base.Update();

		if (GameManager.Instance.phaseManager == null || GameManager.Instance.paused) {
			return;
		}
		updateLasers();
		drawLasers();
		// The path frame is truncated to a whole frame before beats are matched.
		var frame = (int)GetPathCurrentFrame();
		UpdateBeats(frame);
	}

	private Vector2 GetHandOffset() {
		Vector3 closestHand;
		// Hand input counts only when the closest tracked point is nearer than 1 on z; otherwise
		// the offset is zero.
		if (InputManager.Instance.GetClosestPosition(out closestHand) && closestHand.z < 1f) {
			return new Vector2(closestHand.x , closestHand.y);
		}
		return Vector2.zero;
	}

	public override void GetBeatTransformAtFrame(Vector2 trackPosition , int frame , out Vector3 pos , out Quaternion rot) {
		base.GetBeatTransformAtFrame(trackPosition , frame , out pos , out rot);
		if (should_use_position_path_override()) {
			// Applies the camera-relative offset in the beat's own rotation, matching how Update
			// places the laser while the override is active.
			pos += rot * controllerPositionPathOffset;
		}
	}

	private void updateLasers() {
		if (!GetPath().IsTargetActive(GetPathAnimator().percentage) || disableLasers) {
			removeLasers();
			return;
		} else {
			restoreLasers();
		}

		if (Game.controlMode == Game.ControlMode.Camera) {
			updateCameraLaser();
		} else {
			updateControllerLasers();
		}
	}

	public bool Suspended() {
		return suspended;
	}

	private void initLaserSwarm() {
		foreach (var laser in lasers) {
			for (int i = 0 ; i < laser.getNumSwarmLasers() ; ++i) {
				setSwarmLaserAngleUnconverged(laser , i);
				laser.setSwarmFollow(i , true);
			}
		}
	}
	private void setSwarmLaserAngleUnconverged(LaserSwarm laser , int i) {
		// Gives each sub-lasers an equal slice of the circle centered on arc*i. With 4 sub-lasers,
		// arc is π/2, so sub-laser 1 jitters between π/4 and 3π/4.
		float arc = Mathf.PI * 2f / laser.getNumSwarmLasers();
		float hs = arc * 0.5f;
		laser.setSwarmJitterAngle(i , arc * i - hs , arc * i + hs);
	}
	public void setConvergenceLevel(int level) {
		for (int i=0; i<lasers.Length; ++i) {
			var laser = lasers[i];
			// Levels above the swarm size are skipped for that laser, leaving its state
			// unchanged.
			if (level > laser.getNumSwarmLasers()) {
				continue;
			}
			for (int j = 0; j < laser.getNumSwarmLasers(); ++j) {
				// The first `level` sub-lasers merge: they take the parent color, jitter in any
				// direction within the merged radius, and stop following. For example, level 2
				// with 4 sub-lasers merges sub-lasers 0 and 1 and spreads out 2 and 3.
				if (j < level) {
					laser.setSwarmColor(j , get_default_parent_laser_color(i) , 1f);
					laser.setSwarmJitterAngle(j , 0f , Mathf.PI * 2f);
					laser.setSwarmJitterRadius(j , 0f , swarmJitterMergedRadius);
					laser.setSwarmFollow(j , false);
				} else {
					laser.setSwarmColor(j , get_default_child_laser_color(i) , 1f);
					setSwarmLaserAngleUnconverged(laser , j);
					laser.setSwarmJitterRadius(j , swarmJitterInnerRadius , swarmJitterOuterRadius);
					laser.setSwarmFollow(j , true);
				}
			}
		}
	}
	private void removeLasers() {
		suspended = true;
		for (int i = 0 ; i < lasers.Length ; ++i) {
			lasers[i].removeLaser();
		}
	}
	private void restoreLasers() {
		suspended = false;
		for (int i = 0 ; i < lasers.Length ; ++i) {
			lasers[i].restoreLaser();
		}
	}
	private void updateCameraLaser() {
		var handOffset = GetHandOffset();
		// Hand y of 1 gives t = 0, which selects beatWindowMin.y; y of -1 selects max.y; y of 0
		// selects the midpoint.
		var t = 0.5f * (1f - handOffset.y);
		var yTarget = Mathf.Lerp(beatWindowMin.y , beatWindowMax.y , t);

		// Eases the current head offset toward the target, then clamps it inside the beat window.
		Vector3 target = PlayerLaser.DampenPos((Vector2)sphere.center , new Vector3(0f , yTarget , 0f) , DAMPEN_SCALE , Time.deltaTime);
		target.x = Mathf.Clamp(target.x , beatWindowMin.x , beatWindowMax.x);
		target.y = Mathf.Clamp(target.y , beatWindowMin.y , beatWindowMax.y);

		sphere.center = target;
		var rotation = Camera.main.transform.rotation;
		var headPos = cachedTransform.position + rotation * sphere.center;
		lasers[0].updateLaserPathPosition(rotation , cachedTransform.position);
		lasers[0].updateLaserHeadPosition(rotation , headPos);
		// The track position stores the same inverted hand height, so the look-ahead prediction
		// matches the live laser.
		lasers[0].trackPosition.Set(0f , -handOffset.y);
	}

	private void initControllerInput() {
		smoothControllerInput = new Vector2[lasers.Length];
		for (int i = 0 ; i < smoothControllerInput.Length ; ++i) {
			smoothControllerInput[i] = Vector2.zero;
		}
	}
	private void updateControllerLasers() {
		var rotation = Camera.main.transform.rotation;
		Vector2 idleOffset = new Vector2(controllerIdleOffset , 0f);
		for (int i = 0 ; i < lasers.Length ; ++i) {
			// Laser 0 rests left of center and the others rest right: with an idle offset of 0.5
			// they sit at (-0.5, 0) and (0.5, 0) before stick input is added.
			var joyOffset = (i == 0 ? -idleOffset : idleOffset) + smoothControllerInput[i];
			var pos = (Vector3)GetPositionInBeatWindowSpace(joyOffset);
			var headPos = cachedTransform.position + rotation * pos;
			lasers[i].updateLaserPathPosition(rotation , cachedTransform.position);
			lasers[i].updateLaserHeadPosition(rotation , headPos);
			lasers[i].trackPosition = joyOffset;
		}
	}
	private void updateControllerLaserInput() {
		for (int i = 0 ; i < lasers.Length ; ++i) {
			Vector2 joyPos = ControllerLaserHelper.GetJoyPos(i, false);
			joyPos.Scale(controllerInputScale);
			// Each fixed step moves 10% of the remaining way toward the stick. Holding 1 from rest
			// gives 0.1, then 0.19, then 0.271.
			smoothControllerInput[i] = Vector2.Lerp(smoothControllerInput[i] , joyPos , .1f);
		}
	}
}
