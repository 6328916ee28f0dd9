/*
 * Animates pre-placed cubes as a bar graph of beat values starting at band 20, updating only on
 * frames the metronome flags as sixteenth beats. On each such frame a bar rises to a higher
 * reading, decays by fallFriction, or resets to 0.1 once below 0.01. Between those frames nothing
 * moves.
 */
using UnityEngine;

public class MusicTestSpectra3Dv2 : MonoBehaviour {
	public GameObject templateInstance;
	public GameObject[] cubes;
	public float height = 10f;
	public float fallFriction = 0.9f;
	private Transform[] xforms;
	private Vector3[] localPositions;
	private float[] heights;
	private Metronome metronome;
	private MusicAnalyzer analyzer;
	
	void Start () {
		analyzer = MusicAnalyzer.Instance;
		metronome = Metronome.Instance;
		xforms = new Transform[cubes.Length];
		localPositions = new Vector3[cubes.Length];
		heights = new float[cubes.Length];
		for (int i=0; i<cubes.Length; i++) {
			xforms[i] = cubes[i].transform;
			localPositions[i] = xforms[i].localPosition;
			heights[i] = 0.1f;
		}
	}
	
	void Update () {
		if (analyzer.bandValues == null) return;
		if (metronome.sixteenthBeat) {
			for (int i=0; i<heights.Length; i++) {
				float newHeight = analyzer.BeatValue(i + 20) * height;
				if (newHeight > heights[i]) {
					heights[i] = newHeight;
				} else {
					// Decay happens once per sixteenth rather than once per frame. With 0.9, a bar
					// at 10 needs 22 sixteenths without a rise to fall below 1.
					if (heights[i] < 0.01f) {
						heights[i] = 0.1f;
					} else {
						heights[i] *= fallFriction;
					}
				}
				Vector3 localPos = localPositions[i];
				localPos.y = heights[i]/2 + 0.5f;
				Vector3 localScale = xforms[i].localScale;
				localScale.y = heights[i];
				xforms[i].localPosition = localPos;
				xforms[i].localScale = localScale;
			}
		}
	}
}
