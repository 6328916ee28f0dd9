/*
 * Spins the object about its own Z axis at a fixed step each frame. On a metronome beat it shrinks
 * x and y scale by the analyzer's beat value for trigger, then eases the scale back toward 1.
 */
using UnityEngine;

public class CubeRingBeatAnim : MonoBehaviour {

	public float rotSpeed = 0.25f;
	public float maxDisp = 0.25f;
	public bool counterclockwise = false;

	public MusicBand trigger;
	
	private Quaternion rotPos;
	private Vector3 dispPos;
	private Transform xform;

	private Metronome metro;
	private MusicAnalyzer anal;
	
	// Use this for initialization
	void Start () {
		metro = Metronome.Instance;
		anal = MusicAnalyzer.Instance;
		xform = transform;
		rotPos = xform.rotation;
		dispPos = xform.localScale;

		if (counterclockwise)
			rotSpeed *= -1;
	}
	
	// Update is called once per frame
	void Update () {
		// The step is fixed at 1/60 second, so speed follows frame rate: with rotSpeed 0.25 it
		// turns 1.5 degrees each frame.
		float deltaTime = 1/60.0f;

		// Animate whenever appropriate
		if (metro.beat) {
			float zoomOffset = anal.BeatValue(trigger);
			dispPos.x = 1 - maxDisp * zoomOffset;
			dispPos.y = 1 - maxDisp * zoomOffset;
		}
		Quaternion delta = Quaternion.AngleAxis(rotSpeed*360*deltaTime, new Vector3(0,0,1));
		rotPos *= delta;
		xform.rotation = rotPos;

		// Slowly ramp down the scale back into equilibrium
		float dispDelta = dispPos.x - 1;
		// The gap from 1 drops to a tenth each frame, the beat frame included. With maxDisp 0.25
		// and beat value 1 the scale shows 0.975, then 0.9975.
		dispDelta *= 0.1f;
		dispPos.y = 1 + dispDelta;
		dispPos.x = 1 + dispDelta;
		xform.localScale = dispPos;
	}
}
