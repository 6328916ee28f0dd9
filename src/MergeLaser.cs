using UnityEngine;
using atrophy;

/// <summary>
/// Two gamepad-steered lasers in a plane in front of the camera; a resistance curve pulls them
/// toward the centre or pushes them away, and holding both on target for too long expels them.
/// </summary>
public class MergeLaser : GameBehavior {
	public LaserSwarm leftLaserTemplate;
	public LaserSwarm rightLaserTemplate;
	protected LaserSwarm[] lasers;
	
	public Color leftLaserColor = Color.red;
	public Color rightLaserColor = Color.blue;
	[Range(0.0f, 1.0f)]
	public float laserBloom = 0.3f;
	
	public Vector2 beatWindowMax = new Vector2(1.0f, 1.0f);
	public Vector2 beatWindowMin = new Vector2(-1.0f, -1.0f);
	
	/// <summary>
	/// Evaluated at distance from the centre: negative values mean on target and attract with
	/// strength -k, while values of zero or more repel.
	/// </summary>
	public AnimationCurve resistance = AnimationCurve.EaseInOut(0, 0, 1, 1);
	public float speed = 1;
	public Vector3 cameraOffset = new Vector3(0, -1, 5);
	
	public float timeout = 5;
	
	// magnitude of rumble in laser bouncing effect
	public AnimationCurve shakeIntensity = AnimationCurve.EaseInOut(0, 0.2f, 0.2f, 0);
	
	// magnitude of laser modification when they are off target and laser movement is timed out
	public float expulsion = 1.5f;
	
	Vector2[] planarOffsets;
	float[] timers;
	Vector2[] ignoreInputDirs;
	
	/// <summary>
	/// A laser counts as on target when the resistance curve is negative at its distance from the
	/// origin.
	/// </summary>
	public int numOnTargetLasers {
		get {
			Vector2 target = Vector2.zero;
			int numOnTarget = 0;
			
			for (int i = 0; i < 2; ++i) {
				Vector2 delta = target - planarOffsets[i];
				
				float k = resistance.Evaluate(delta.magnitude);
				
				if (k < 0)
					numOnTarget++;
			}
			
			return numOnTarget;
		}
	}
	
	public bool merged {
		get {
			return numOnTargetLasers == 2;
		}
	}
	
	void Awake() {
		// Only the controller control mode uses this; otherwise the component disables itself
		// before allocating anything, so the other methods must not run.
		if (Game.controlMode != Game.ControlMode.Controller) {
			enabled = false;
			return;
		}
		
		cachedTransform.position = Camera.main.transform.TransformPoint(cameraOffset);
		cachedTransform.rotation = Camera.main.transform.rotation;
		
		lasers = new LaserSwarm[2];
		lasers[0] = Instantiate(leftLaserTemplate);
		lasers[0].setParentColor(leftLaserColor);
		lasers[1] = Instantiate(rightLaserTemplate);
		lasers[1].setParentColor(rightLaserColor);
		
		planarOffsets = new Vector2[2];
		timers = new float[2];
		ignoreInputDirs = new Vector2[2];
		
		for(int i = 0; i < lasers.Length; i++) {
			lasers[i].trackPosition.Set(i - 0.5f, 0);
			lasers[i].setParentEmissionGain(laserBloom);
			// Lasers start at x = -0.5 and +0.5 in the [-1, 1] plane.
			planarOffsets[i].Set(i - 0.5f, 0);
			timers[i] = -1;
			ignoreInputDirs[i] = Vector2.zero;
		}
	}
	
	void processInput() {
		Gamepad gamepad = InputManager.Instance.gamepad;
		
		for (int i = 0; i < 2; ++i) {
			Vector2 joystick = gamepad != null ? gamepad.GetJoystickAt(i) : Vector2.zero;
			// ignoreInputDirs holds the stick direction captured when a laser timed out; input
			// within about 60 degrees of it (dot >= 0.5) is dropped until the stick turns away.
			float dot = Vector2.Dot(joystick.normalized, ignoreInputDirs[i]);
			
			// if we are attempting to move towards the side we came from, ignore it
			if (dot < 0.5f) {
				planarOffsets[i] = MathUtil.Clamp(planarOffsets[i] + Time.deltaTime * joystick, -Vector2.one, Vector2.one);
				ignoreInputDirs[i] = Vector2.zero;
			}
		}
	}
	
	void processConstraints() {
		Gamepad gamepad = InputManager.Instance.gamepad;
		
		Vector2 target = Vector2.zero;
		for (int i = 0; i < 2; ++i) {
			Vector2 delta = target - planarOffsets[i];
			
			// figure out how close we are to the target?  then expand or something to allow locking
			float k = resistance.Evaluate(delta.magnitude);
			
			// on/near target, point towards
			if (k < 0) {
				// time out?
				if (timers[i] == 0) {
					ignoreInputDirs[i] = gamepad != null ? gamepad.GetJoystickAt(i).normalized : Vector2.zero;
				}
				
				if (merged) {
					// While merged, neither laser's timer runs.
					timers[i] = 0.0f;
				}
				else {
					timers[i] += Time.deltaTime;
				}
				
				// Attraction continues until timeout seconds on target; after that the laser is
				// pushed out.
				if (timers[i] < timeout) {
					drawTowardsTarget(i, target, delta, -k);
				}
				else {
					// force lasers off target
					expelFromTarget(i, delta);
				}
			}
			// off target, point away
			else {
				
				timers[i] = 0.0f;
				
				// move away from target with progressively more unruliness
				repelFromTarget(i, delta, k);
			}
			
		}
	}
	
	void expelFromTarget(int index, Vector2 delta) {
		Vector2 dir = -delta.normalized;
		
		// in the unlikely event we have no deltas, make up some
		if (dir.sqrMagnitude < 0.01f) {
			float angle = Random.Range(0, Mathf.PI * 2);
			dir.Set(Mathf.Cos(angle), Mathf.Sin(angle));
		}
		
		Vector2 push = Time.deltaTime * expulsion * dir;
		planarOffsets[index] = MathUtil.Clamp(planarOffsets[index] + push, -Vector2.one, Vector2.one);
	}
	
	void repelFromTarget(int index, Vector2 delta, float repulsion) {
		// note - we are rippling outwards from target, so time is applied first, and then the strength
		//    -- we need better curves so that we can adjust this more finely
		float angleRadiusMultiplier = shakeIntensity.Evaluate(delta.magnitude) * Mathf.PI; 
		float angleOffset = Random.Range(-angleRadiusMultiplier, angleRadiusMultiplier);
		
		// Atan2 of delta plus pi points away from the target.
		float angle = Mathf.Atan2(delta.y, delta.x) + Mathf.PI + angleOffset;
		
		// line outwards from target
		Vector2 push = Time.deltaTime * repulsion * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		
		planarOffsets[index] = MathUtil.Clamp(planarOffsets[index] + push, -Vector2.one, Vector2.one);
	}
	
	void drawTowardsTarget(int index, Vector2 targetPos, Vector2 delta, float attraction) {
		if (delta.sqrMagnitude > 0.001f) {
			Vector2 attempt = planarOffsets[index] + attraction * delta.normalized;;
			
			// over-approach doesn't happen, so raytrace using delta instead
			Vector2 trace = targetPos - attempt;
			// If the step would pass the target, the dot product turns negative, and the laser
			// snaps exactly onto the target.
			if (Vector2.Dot(delta, trace) < 0.0f) {
				attempt = targetPos;
			}
			
			planarOffsets[index] = attempt;
		}
	}
	
	void updateTransforms() {
		for (int i = 0; i < lasers.Length; ++i) {
			Vector2 planarOffset = new Vector2(
			                                   Mathf.Lerp(beatWindowMin.x, beatWindowMax.x, 0.5f * (1.0f + planarOffsets[i].x)),
			                                   Mathf.Lerp(beatWindowMin.y, beatWindowMax.y, 0.5f * (1.0f + planarOffsets[i].y)));
			
			Vector3 position = cachedTransform.TransformPoint(planarOffset);
			lasers[i].updateLaserHeadPosition(cachedTransform.rotation, position);
		}
	}
	
	void Update() {
		cachedTransform.position = Camera.main.transform.TransformPoint(cameraOffset);
		cachedTransform.rotation = Camera.main.transform.rotation;
		
		// The order matters: input first, then constraints that may override it, then positions,
		// then drawing.
		processInput();
		processConstraints();
		updateTransforms();
		drawLasers();
    }
	
	protected void drawLasers() {
		for (int i = 0; i < lasers.Length; ++i) {
			lasers[i].Draw();
		}
	}
}
