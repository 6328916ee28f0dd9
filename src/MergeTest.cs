/*
 * Steers two objects with the two sticks of the first gamepad. Their positions are kept in
 * planarOffsets in normalized units, clamped to [-1,1] on each axis, and are mapped through window
 * into this transform's space only when the transforms are written. Each Update runs input, then
 * the target constraints, then the transform writes, so the objects move by both steps within the
 * same frame. The resistance curve, read at an object's distance to the target, chooses the
 * behaviour. A negative value pulls the object in for up to timeout seconds and then pushes it
 * out; a non-negative value repels it with random angular jitter.
 */
using UnityEngine;

public class MergeTest : MonoBehaviour
{
    const int kNumThings = 2;
    const int kLeft = 0;
    const int kRight = 1;

    public Transform target;
    public Vector2 window = Vector2.one;
    public Transform[] things = new Transform[kNumThings];
    public AnimationCurve resistance = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    public float speed = 1f;
    public float timeout = 5f;
    public AnimationCurve shakeIntensity = AnimationCurve.EaseInOut(0f, 0.2f, 0.2f, 0f);
    public float expulsion = 1.5f;

    Vector2[] planarOffsets;
    float[] timers;
    Vector2[] ignoreInputDirs;

    void Awake() {
        planarOffsets = new Vector2[kNumThings];
        timers = new float[kNumThings];
        ignoreInputDirs = new Vector2[kNumThings];
        for (int i = 0; i < kNumThings; i++) {
            // i = 0 gives (-0.5, 0) for the left object and i = 1 gives (0.5, 0) for the right
            // one.
            planarOffsets[i].Set(i - 0.5f, 0f);
            // -1 means no pull has been seen yet. An object that starts inside the pull zone
            // therefore never matches timers == 0, so no ignore direction is recorded, and it gets
            // one extra second before the timeout.
            timers[i] = -1f;
            ignoreInputDirs[i] = Vector2.zero;
        }
        // Awake uses both things entries and their Renderers without checking them, so both must
        // be assigned.
        things[kLeft].GetComponent<Renderer>().material.color = Color.blue;
        things[kRight].GetComponent<Renderer>().material.color = Color.red;
        if (target) {
            target.GetComponent<Renderer>().material.color = Color.green;
            target.position = transform.TransformPoint(Vector3.zero);
        }
    }

    void processInput() {
        atrophy.Gamepad gp = atrophy.Gamepad.GetGamepadAt(0);
        for (int c = 0; c < kNumThings; c++) {
            var raw_vec = gp.GetJoystickAt(c);
            // Stick input within 60 degrees of the direction recorded when the pull began (dot of
            // 0.5 or more) is dropped. A released stick normalizes to zero, which gives a dot of
            // 0, so releasing the stick also clears the recorded direction.
            float dp = Vector2.Dot(raw_vec.normalized, ignoreInputDirs[c]);
            if (dp < 0.5f) {
                // A fully deflected stick moves an object one normalized unit per second.
                planarOffsets[c] = MathUtil.Clamp(planarOffsets[c] + Time.deltaTime * raw_vec, -Vector2.one, Vector2.one);
                ignoreInputDirs[c] = Vector2.zero;
            }
        }
    }

    void expelFromTarget(int index, Vector2 delta) {
        // delta points from the object to the target, so negating it points away from the target.
        Vector2 expel_dir = -delta.normalized;
        
        // shouldn't really need this, but just in case
        if (expel_dir.sqrMagnitude < 0.01f) {
            // Vector2.normalized returns zero for a near-zero vector, so an object sitting on the
            // target gets a random direction instead.
            float a = Random.Range(0f, Mathf.PI*2f);
            expel_dir.Set(Mathf.Cos(a), Mathf.Sin(a));
        }

        Vector2 expel = Time.deltaTime * expulsion * expel_dir;

        planarOffsets[index] = MathUtil.Clamp(planarOffsets[index] + expel, -Vector2.one, Vector2.one);
    }

    void repelFromTarget(int index, Vector2 delta, float repulsion) {
        // The default shakeIntensity curve gives a jitter of 0.2π (36°) when the object is on the
        // target, falling to 0 at a distance of 0.2.
        float jitter = shakeIntensity.Evaluate(delta.magnitude) * Mathf.PI;
        float jit = Random.Range(-jitter, jitter);
        // Adding π reverses the direction of delta, so the push points away from the target.
        float ang = Mathf.Atan2(delta.y, delta.x) + Mathf.PI + jit;
        // The step is repulsion units on every frame, not scaled by deltaTime.
        Vector2 noise = repulsion*new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
        planarOffsets[index] = MathUtil.Clamp(planarOffsets[index] + noise, -Vector2.one, Vector2.one);
    }

    void drawTowardsTarget(int index, Vector2 targetPos, Vector2 delta, float attraction) {
        // Within about 0.03 of the target (the square root of 0.001), the object is left where it
        // is.
        if (delta.sqrMagnitude > 0.001f) {
            var off = planarOffsets[index] + attraction*delta.normalized;

            // If the step carried the object past the target, rem points against delta and the
            // object snaps onto the target. Example: offset (0, 0), target (0.1, 0) and attraction
            // 0.3 give off = (0.3, 0) and rem = (-1, 0), so the dot is negative and off becomes
            // the target.
            var rem = (targetPos - off).normalized;
            var dp = Vector2.Dot(delta, rem);
            if (dp < 0f) {
                off = targetPos;
            }
            planarOffsets[index] = off;
        }
    }

    void processConstraints() {
        if (!target) return;
        var targ_pos_local = transform.InverseTransformPoint(target.position);
        // window components must be non-zero, because they are used as divisors.
        var planar_targ = new Vector2(targ_pos_local.x/window.x, targ_pos_local.y/window.y);

        for (int i = 0; i < kNumThings; i++) {
            var delta = planar_targ - planarOffsets[i];

            // The default curve runs from 0 to 1, so the pull branch only occurs when the curve is
            // edited to go below zero.
            float repulsion = resistance.Evaluate(delta.magnitude);

            if (repulsion < 0f) {
                // re-engaging
                // ignore input that draws me that way until it gets random
                if (timers[i] == 0f) {
                    // new draw-down, set reference dir
                    ignoreInputDirs[i] = atrophy.Gamepad.GetGamepadAt(0).GetJoystickAt(i).normalized;
                }
                // After timeout seconds in the pull zone, the object is pushed out instead of
                // drawn in.
                timers[i] += Time.deltaTime;
                if (timers[i] < timeout) {
                    drawTowardsTarget(i, planar_targ, delta, -repulsion);
                }
                else {
                    expelFromTarget(i, delta);
                }
            }
            else {
                // Leaving the pull zone sets the timer to zero, so the next entry records a new
                // ignore direction.
                timers[i] = 0f;
                repelFromTarget(i, delta, repulsion);
            }
        }
    }

    void updateTransforms() {
        for (int i = 0; i < kNumThings; i++) {
            var pos = transform.TransformPoint( MathUtil.CompMul(planarOffsets[i], window) );
            things[i].position = pos;
        }
    }

    void Update() {
        processInput();
        processConstraints();
        updateTransforms();
    }

    void OnGUI() {
        // Debug readout of the left object's distance to the right object, or to the target when
        // one is set.
        var delta = planarOffsets[kRight] - planarOffsets[kLeft];
        if (target != null) delta = new Vector2(target.position.x/window.x, target.position.y/window.y) - planarOffsets[kLeft];
        float r = resistance.Evaluate(delta.magnitude);
        float jitter = shakeIntensity.Evaluate(delta.magnitude);
        GUI.Label(new Rect(10, 10, 250, 20), "delta " + delta + " repulsion " + r);
        GUI.Label(new Rect(10, 30, 200, 20), "timers " + timers[kLeft] + " " + timers[kRight] + " shake " + jitter);
    }
}
