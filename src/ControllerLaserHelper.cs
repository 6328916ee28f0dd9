/*
 * Drives a short colour pulse on up to two controller lasers, index 0 being the left one and 1 the
 * right one. TriggerLaserPulse sets a laser's timer to zero. Each Update advances every timer and,
 * while that timer is still near one second, blends the laser's parent and swarm colours from
 * pulseColor back to that side's default colours. Init must run before Update or
 * TriggerLaserPulse, because it allocates the timers and records whether controller mode is on;
 * when that mode is off, both of them do nothing.
 */
using UnityEngine;

[System.Serializable]
public class ControllerLaserHelper
{
    bool enabled;

    public Color leftLaserColor = new Color(0f, 0.59607846f, 0.7137255f, 1f);
    public Color leftChildLaserColor = new Color(0f, 0.59607846f, 0.7137255f, 1f);
    public Color rightLaserColor = new Color(0.8901961f, 0.5137255f, 0f, 1f);
    public Color rightChildLaserColor = new Color(0.8901961f, 0.5137255f, 0f, 1f);
    public Color pulseColor = Color.white;

    [Range(0f, 1f)]
    public float parentBloom = 0.3f;
    [Range(0f, 1f)]
    public float childBloom = 0.3f;

    float[] pulseTimer;

    static int MAX_CONTROLLER_LASERS = 2;

    public void Init() {
        enabled = Game.isController;

        pulseTimer = new float[MAX_CONTROLLER_LASERS];
        for (int c = 0; c < pulseTimer.Length; c++) {
            // A timer starting at 1 means no pulse is in progress, so Update leaves the colours
            // alone until a pulse is triggered.
            pulseTimer[c] = 1f;
        }
    }

    public void Update(LaserSwarm[] lasers) {
        if (!enabled) return;
        for (int c = 0; c < MAX_CONTROLLER_LASERS; c++) {
            pulseTimer[c] += Time.deltaTime;
            // The maximumDeltaTime margin gives at least one frame with the timer at or past 1,
            // because Unity caps deltaTime at that value. Color.Lerp clamps t to 1 on that frame,
            // so the colours land exactly on the defaults, and later frames write nothing.
            if (pulseTimer[c] < 1f+Time.maximumDeltaTime) {
                // At a timer of 0.5 the colour is halfway between pulseColor and the default
                // colour.
                lasers[c].setParentColor(Color.Lerp(pulseColor, GetDefaultParentColor(c), pulseTimer[c]));
                // lasers must hold at least MAX_CONTROLLER_LASERS entries.
                lasers[c].setSwarmColor(Color.Lerp(pulseColor, GetDefaultChildColor(c), pulseTimer[c]), 0f);
            }
        }
    }

    public void TriggerLaserPulse(int laser_idx) {
        // Out-of-range indices are ignored without any message.
        if (!enabled || laser_idx < 0 || laser_idx >= MAX_CONTROLLER_LASERS) {
            return;
        }
        pulseTimer[laser_idx] = 0f;
    }

    public Color GetDefaultParentColor(int laser_idx) {
        // Index 0 gets the left colour; every other index, including out-of-range ones, gets the
        // right colour.
        return laser_idx == 0 ? leftLaserColor : rightLaserColor;
    }

    public Color GetDefaultChildColor(int laser_idx) {
        return laser_idx == 0 ? leftChildLaserColor : rightChildLaserColor;
    }

    public float GetParentBloom() {
        return parentBloom;
    }

    public float GetChildBloom() {
        return childBloom;
    }

    /// <summary>
    /// Reads the stick vector from the shared gamepad, or returns zero when there is no gamepad.
    /// lock_x zeroes the horizontal part so only the vertical motion remains.
    /// </summary>
    public static Vector2 GetJoyPos(int joy_idx, bool lock_x) {
        var gp = InputManager.Instance.gamepad;
        // Indices from numJoysticks up return zero.
        if (gp == null || joy_idx >= gp.numJoysticks) {
            return Vector2.zero;
        }

        var joy_pos = gp.GetJoystickAt(joy_idx);
        if (lock_x) {
            joy_pos.x = 0f;
        }
        return joy_pos;
    }
}
