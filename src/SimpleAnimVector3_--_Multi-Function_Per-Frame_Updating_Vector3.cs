/*
 * Two Vector3 values animated once per frame. Reset sets value to baseValue and Update moves it
 * on. One moves in a straight line at speed units per second. The other swings around baseValue
 * with a period counted in metronome beats.
 */
using UnityEngine;

[System.Serializable]
public class SpeedAnimVector3 : ISimpleAnimVector3 {
	public Vector3 baseValue = Vector3.zero;
	public Vector3 speed = Vector3.zero;
	
	private Vector3 _value = Vector3.zero;
	public Vector3 value {
		get { return _value; }
		set { _value = value; }
	}
	
	public void Reset() {
		value = baseValue;
	}
	
	public void Update() {
		value += Time.deltaTime * speed;
	}
}

[System.Serializable]
public class SineWaveAnimVector3 : ISimpleAnimVector3 {
	private float t;
	public Vector3 baseValue = Vector3.zero;
	public Vector3 amplitude = Vector3.one;
	public float period = 1.0f;
	
	private Vector3 _value = Vector3.zero;
	public Vector3 value {
		get { return _value; }
		set { _value = value; }
	}
	
	public void Reset() {
		value = baseValue;
		t = 0;
	}
	
	public void Update() {
		// Period is in beats: period 2 with timePerBeat 0.5 gives one full cycle each second.
		t += Time.deltaTime/(period*Metronome.Instance.timePerBeat);
		value = baseValue + amplitude * Mathf.Sin(t*2*Mathf.PI);
	}
}
