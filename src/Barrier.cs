/*
 * Makes a gate glow on each metronome beat and tests hits against its box collider. On wake it
 * collects every child renderer material that has an _EmissionGain property, together with that
 * material's starting gain. While the gate is idle, each frame sets those gains to fade from 1.2
 * times the starting value back to it over 0.15 seconds after the metronome's beat count changes.
 * Reset runs the base reset and then restarts the pulse timing.
 */
using UnityEngine;
using System.Collections.Generic;

// A barrier is just a gate that can have mics bypassing it
public class Barrier : Gate {

	private static float MAX_SCALE_ON_BEAT = 1.1f;
    private static float EMISSION_GAIN_PULSE_TIME = 0.25f;

    struct FXData {
        public int lastVisibleBeat;
        public float beatT;
        public List<MaterialData> material_data;
        public struct MaterialData {
            public Material mat;
            public float default_emission_gain;
        }
    }
    private FXData fx_data;

    private void find_all_emission_gain_materials() {
        fx_data.material_data = new List<FXData.MaterialData>();
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers) {
            Material[] mats = rend.materials;
            for (int i = 0; i < mats.Length; i++) {
                if (mats[i].HasProperty("_EmissionGain")) {
                    FXData.MaterialData data = new FXData.MaterialData();
                    data.mat = mats[i];
                    data.default_emission_gain = mats[i].GetFloat("_EmissionGain");
                    fx_data.material_data.Add(data);
                }
            }
        }
    }

    private void reset_fx_data() {
        fx_data.beatT = 0.0f;
        // Setting -1 makes the first update after a reset see a changed beat count and start a
        // fresh pulse, unless totalBeats is itself -1.
        fx_data.lastVisibleBeat = -1;
    }
    
    private void update_beat_pulse() {
        fx_data.beatT += Time.deltaTime;
        if (fx_data.lastVisibleBeat != Metronome.Instance.totalBeats) {
            fx_data.lastVisibleBeat = Metronome.Instance.totalBeats;
            fx_data.beatT = 0.0f;
        }

        // Mathf.Lerp clamps t to 0..1, so after 0.15 s the gain holds at its default. For example,
        // beatT 0.075 gives t 0.5 and a gain of 1.1 times the default.
        float t = fx_data.beatT / 0.15f;
        foreach (FXData.MaterialData datum in fx_data.material_data) {
            float gain = Mathf.Lerp(datum.default_emission_gain * 1.2f, datum.default_emission_gain, t);
            datum.mat.SetFloat("_EmissionGain", gain);
        }
    }

	protected void Awake() {
		base.Awake();
        find_all_emission_gain_materials();
        reset_fx_data();
	}

	protected void Update() {
		if (idle) {
            update_beat_pulse();
		}
	}

    public override void Reset() {
        base.Reset();
        reset_fx_data();
    }

	public override bool HitTest(Vector3 worldCenter, float radius)
	{
		// The `as` cast gives null when the cached collider is not a BoxCollider.
		BoxCollider box = cachedCollider as BoxCollider;
		return BoxHitTest(box, worldCenter, radius);
	}

	public override bool Raycast(Vector3 lastPos, Vector3 curPos, float radius) {
		BoxCollider box = cachedCollider as BoxCollider;
		return BoxRaycast(box, lastPos, curPos, radius);
	}

}
