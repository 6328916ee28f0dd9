/*
 * Steers one or more laser swarms inside the beat window and judges walls against them. Each
 * Update hides the lasers when the path target is inactive or lasers are disabled. Otherwise it
 * places them from camera hand tracking (one damped laser) or from controller sticks, which
 * FixedUpdate smooths. UpdateBeats then settles due walls from the previous look-ahead by
 * raycasting each laser's last movement. It fetches the next numFramesToLookAhead frames of beats
 * and marks walls a laser would touch as targeted. The sphere collider is switched off and is used
 * only for its radius as hit tolerance and its center as the damped camera position.
 */
using UnityEngine;

public class ChargeLaser : PlayerLaser {
	private const float DAMPEN_SCALE = 10f;
	private const float COLOR_CHANGE_TIME = 1f;

	public float swarmJitterOuterRadius = 2f;
	public float swarmJitterInnerRadius = 1.5f;
	public float swarmJitterMergedRadius = 0.25f;
	public int numFramesToLookAhead = 32;
	public float controllerIdleOffset = 0.5f;

	private SphereCollider sphere;
	private bool suspended = false;

	private Beat[] upcomingBeats;

	private Vector2[] smoothControllerInput;

	void Awake() {
		base.Awake();
		
		sphere = GetComponent<SphereCollider>();
		sphere.enabled = false;

		initControllerInput();
	}

	void initControllerInput() {
		// One smoothed stick value per laser, matched to lasers by index.
		smoothControllerInput = new Vector2[lasers.Length];
		for (int i=0; i<smoothControllerInput.Length; ++i) {
			smoothControllerInput[i] = Vector2.zero;
		}
	}

	void OnDisable() {
	}

	void UpdateBeats(int frame) {
		// Walls are judged from the array fetched on the previous call, and only enabled, idle
		// walls whose frame has been reached; later walls wait for a future call.
		if (upcomingBeats != null) {
			for (int i = 0; i < upcomingBeats.Length; ++i) {
				var wall = upcomingBeats[i] as Wall;
				if (wall == null
				    || !wall.cachedCollider.enabled
				    || !wall.idle
				    || wall.frame > frame)
					continue;
				var wasHit = false;
				for (int j = 0; j < lasers.Length; ++j) {
					LaserSwarm laser = lasers[j];
					// In debugPerfectMode no laser can hit, so every due wall goes to Missed; in
					// soak test a real hit counts only for Random.Range values 85 to 99, 15 of the
					// 100 possible results.
					if (!GameOptions.debugPerfectMode && wall.Raycast(laser.lastPosition, laser.position, sphere.radius)) {
						if (!GameOptions.debugSoakTest || Random.Range(0, 100) >= 85) {
							wall.Hit(laser.cachedTransform);
							wasHit = true;
							// Stops at the first laser that hits, so a wall is hit at most once
							// per call.
							break;
						}
					}
				}
				if (!wasHit) {
					wall.Missed();
				}
			}
		}
		
		upcomingBeats = GameManager.Instance.phaseManager.GetBeatsBetweenFrames(frame, frame + numFramesToLookAhead);
		if (upcomingBeats != null) {
			for (int i = 0; i < upcomingBeats.Length; ++i) {
				var wall = upcomingBeats[i] as Wall;
				if (!wall || !wall.cachedCollider.enabled)
					continue;
				bool targeted = false;
				for (int j = 0; !targeted && j < lasers.Length; ++j) {
					var laser = lasers[j];
					// Projects the laser's current track position to the wall's frame; the wall is
					// targeted if any laser would touch it there.
					var beatPos = GetBeatPositionAtFrame(laser.trackPosition, wall.frame);
					targeted = wall.HitTest(beatPos, sphere.radius);
				}
				wall.targeted = targeted;
			}
		}
		GameManager.Instance.phaseManager.CountdownBeats(frame);
	}

	void FixedUpdate() {
		// Stick input is smoothed only at the fixed rate and only while lasers are active.
		if (GameManager.Instance.phaseManager == null || GameManager.Instance.paused || !GetPath().IsTargetActive(GetPathAnimator().percentage) || disableLasers)
			return;

		if (Game.isController)
			updateControllerLaserInput();
	}

	void Update() {
		if (GameManager.Instance.phaseManager == null)
			return;
		
		base.Update();

		if (GameManager.Instance.paused)
			return;

		updateLasers();
		drawLasers();

		int frame = (int)GetPathCurrentFrame();
		UpdateBeats(frame);
	}

	Vector2 GetHandOffset() {
		Vector3 inputPos;
		// The hand counts only when it is closer than 1 on z; otherwise the laser aims at the
		// window center.
		if (InputManager.Instance.GetClosestPosition(out inputPos) && inputPos.z < 1f) {
			return new Vector2(inputPos.x, inputPos.y);
		} else {
			return Vector2.zero;
		}
	}

	void updateLasers() {
		if (!GetPath().IsTargetActive(GetPathAnimator().percentage) || disableLasers) {
			removeLasers();
			return;
		}

		restoreLasers();

		if (Game.controlMode == Game.ControlMode.Camera) {
			updateCameraLaser();
		} else {
			updateControllerLasers();
		}
	}

	public bool Suspended() {
		return suspended;
	}

	void initLaserSwarm() {
		foreach (LaserSwarm laser in lasers) {
			for (int i=0; i<laser.getNumSwarmLasers(); ++i) {
				setSwarmLaserAngleUnconverged(laser, i);
				laser.setSwarmFollow(i, true);
			}
		}
	}

	void setSwarmLaserAngleUnconverged(LaserSwarm laser, int i) {
		// Gives each swarm laser an equal slice of the circle: with 4 lasers the arc is pi/2, and
		// laser 1 spans pi/4 to 3pi/4.
		float arc = 2f * Mathf.PI / laser.getNumSwarmLasers();
		float halfArc = arc * 0.5f;
		laser.setSwarmJitterAngle(i, arc * i - halfArc, arc * i + halfArc);
	}

	void removeLasers() {
		suspended = true;
		for (int i=0; i<lasers.Length; ++i) {
			lasers[i].removeLaser();
		}
	}

	void restoreLasers() {
		suspended = false;
		for (int i=0; i<lasers.Length; ++i) {
			lasers[i].restoreLaser();
		}
	}

	void updateCameraLaser() {
		Vector2 handOffset = GetHandOffset();

		// Maps hand offsets from -1..1 to 0..1 with y flipped: x = -1 gives 0 and so
		// beatWindowMin.x, and y = 1 gives 0 and so beatWindowMin.y.
		float x = 0.5f * (1f + handOffset.x);
		float y = 0.5f * (1f - handOffset.y);

		var tx = Mathf.Lerp(beatWindowMin.x, beatWindowMax.x, x);
		var ty = Mathf.Lerp(beatWindowMin.y, beatWindowMax.y, y);
		var targetLocalPos = new Vector3(tx, ty, 0f);

		// Eases from the stored center toward the target, then clamps so the laser never leaves
		// the beat window.
		Vector3 pos = DampenPos(sphere.center, targetLocalPos, DAMPEN_SCALE, Time.deltaTime);
		pos.x = Mathf.Clamp(pos.x, beatWindowMin.x, beatWindowMax.x);
		pos.y = Mathf.Clamp(pos.y, beatWindowMin.y, beatWindowMax.y);
		sphere.center	= pos;

		var camRot = UnityEngine.Camera.main.transform.rotation;
		var sphereWorldPos = this.cachedTransform.position + camRot * sphere.center;
		
		lasers[0].updateLaserPathPosition(camRot, cachedTransform.position);
		lasers[0].updateLaserHeadPosition(camRot, sphereWorldPos);
		
		// Only the negated hand height feeds the track position used for targeting.
		lasers[0].trackPosition.Set(0,-handOffset.y);
	}

	void updateControllerLasers() {
		var camRot = UnityEngine.Camera.main.transform.rotation;
		var idleOffset = new Vector2(controllerIdleOffset, 0f);
		for (int i=0; i<lasers.Length; ++i) {
			// Laser 0 rests controllerIdleOffset to the left and the others rest to the right,
			// with the smoothed stick added on top.
			Vector2 offset = (i==0? -idleOffset : idleOffset) + smoothControllerInput[i];
			var localPos = GetPositionInBeatWindowSpace(offset);
			var sphereWorldPos = this.cachedTransform.position + camRot * localPos;
			lasers[i].updateLaserHeadPosition(camRot, sphereWorldPos);
			lasers[i].trackPosition = offset;
		}
	}

	void updateControllerLaserInput() {
		for (int i=0; i<lasers.Length; ++i) {
			Vector2 joyData = ControllerLaserHelper.GetJoyPos (i, false);
			// Moves 10% of the way per fixed step: a stick held at 1 from rest gives 0.1, then
			// 0.19, then 0.271.
			smoothControllerInput [i] = Vector2.Lerp (smoothControllerInput [i], joyData, 0.1f);
		}
	}
}
