/*
 * Sways and stretches one object on the beat. Each beat flips the sway direction and samples one
 * band's beat value. Every frame, the eased fraction timeTilBeat / timePerBeat sets a z rotation,
 * a y stretch and a small lift on top of the pose captured in Start.
 */
using UnityEngine;

public class MusicTestGrass : MonoBehaviour {
	
	private Metronome metronome;
	private MusicAnalyzer analyzer;
	private Transform xform;
	public MusicBand band;
	public float maxRotation = 45;
	private bool goingLeft;
	private float size;
	
	private Vector3 basePos;
	private Vector3 baseScale;
	private Quaternion baseRotation;
	
	private float EaseIn (float t) {
		// y = (sin((pi x )/2 - pi/2) + 1)/1.
		float halfPi = Mathf.PI/2;
		// Maps 0 to 0 and 1 to 1, with 0.5 giving about 0.29.
		return Mathf.Sin(halfPi * t - halfPi) + 1;
	}
	
	void Start () {
		metronome = Metronome.Instance;
		analyzer = MusicAnalyzer.Instance;
		goingLeft = UnityEngine.Random.Range(0,2) == 1;
		xform = transform;
		basePos = xform.localPosition;
		baseScale = xform.localScale;
		baseRotation = xform.localRotation;
	}
	
	
	void Update () {
		if (metronome.beat) {
			goingLeft = !goingLeft;
			size = analyzer.BeatValue(band);
		} 
		{
			float t = metronome.timeTilBeat / metronome.timePerBeat;
			t = EaseIn(t);
			// A larger sampled size gives less stretch. At t = 1 with size 0.2, scale y grows by
			// 0.4 of the base height and position y by 0.04 of it.
			float localSize = (1-size) * t;
			float angle = t* maxRotation;
			if (goingLeft) angle *= -1;
			transform.localRotation = baseRotation * Quaternion.AngleAxis(angle,new Vector3(0,0,1));
			transform.localScale = baseScale + new Vector3(0,baseScale.y * localSize/2f,0);
			transform.localPosition = basePos + new Vector3(0,baseScale.y * localSize/20f,0);
		}
	}
}
