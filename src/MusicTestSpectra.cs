/*
 * Spawns one copy of the template per spectrum under this object, spaced one unit apart along -x,
 * and animates them as a bar graph. On frames the metronome flags as sixteenth beats, each bar
 * jumps to its band's beat value times height if that is higher. On every other frame, all bars
 * shrink by fallFriction.
 */
using UnityEngine;

public class MusicTestSpectra : MonoBehaviour {
	public GameObject templateInstance;
	public float height = 10f;
	public float fallFriction = 0.9f;
	
	private GameObject[] spectraInstances;
	private Transform[] xforms;
	private float[] heights;
	private Metronome metronome;
	private MusicAnalyzer analyzer;
	
	void Start () {
		int numSpectra = ChromaticSpectra.SpectrumCount();
		spectraInstances = new GameObject[numSpectra];
		xforms = new Transform[numSpectra];
		heights = new float[numSpectra];
		for (int i=0; i<spectraInstances.Length; i++) {
			spectraInstances[i] = Instantiate(templateInstance) as GameObject;
			xforms[i] = spectraInstances[i].transform;
			xforms[i].parent = transform;
			xforms[i].localPosition = new Vector3(-1f*i,0.5f,0);
			heights[i] = 0;
		}
		analyzer = MusicAnalyzer.Instance;
		metronome = Metronome.Instance;
	}
	
	void Update () {
		if (metronome.sixteenthBeat) {
			// This null check guards only the sixteenth-beat branch; the decay branch runs either
			// way.
			if (analyzer.bandValues == null) return;
			for (int i=0; i<heights.Length; i++) {
				// Bar i reads band i + 20. A reading that isn't higher leaves the bar unchanged,
				// since no decay is applied on this frame.
				float newHeight = analyzer.BeatValue(i+20) * height;
				if (newHeight > heights[i]) {
					heights[i] = newHeight;
					Vector3 localPos = xforms[i].localPosition;
					localPos.y = heights[i]/2 + 0.5f;
					Vector3 localScale = xforms[i].localScale;
					localScale.y = heights[i];
					xforms[i].localPosition = localPos;
					xforms[i].localScale = localScale;
				}
			}
		} else {
			for (int i=0; i<heights.Length; i++) {
				heights[i] *= fallFriction;
				Vector3 localPos = xforms[i].localPosition;
				// y = height/2 + 0.5 keeps the bar's bottom at 0.5 for a unit-tall mesh centred on
				// its origin.
				localPos.y = heights[i]/2 + 0.5f;
				Vector3 localScale = xforms[i].localScale;
				localScale.y = heights[i];
				xforms[i].localPosition = localPos;
				xforms[i].localScale = localScale;
			}
		}
	}
}
