/*
 * Animates pre-placed cubes as a bar graph of beat values, starting at band 20, and runs a glow
 * wave over them. Each Update advances a phase that loops once per emissionPeriod beats and sets
 * every cube's _EmissionGain from the cube's grid coordinates. On beat frames each bar rises to a
 * higher reading, or otherwise decays or resets to a floor. On all other frames every bar decays
 * by fallFriction.
 */
using UnityEngine;

public class MusicTestSpectra3D : MonoBehaviour {
	public GameObject templateInstance;
	public GameObject[] cubes;
	public float height = 10f;
	public float fallFriction = 0.9f;
	private Renderer[] renders;
	private Transform[] xforms;
	private Vector3[] localPositions;
	private float[] heights;
	private Metronome metronome;
	private MusicAnalyzer analyzer;
	public Vector2 extents = new Vector2(1,1);
	public float emissionMax = 0.25f;
	public float specularPower = 1.0f;
	public Vector2 emissionDirection = new Vector2(1,1);
	public float emissionPeriod = 16;	// in beats
	private float tEmission;
	
	void Start () {
		analyzer = MusicAnalyzer.Instance;
		metronome = Metronome.Instance;
		xforms = new Transform[cubes.Length];
		localPositions = new Vector3[cubes.Length];
		heights = new float[cubes.Length];
		renders = new Renderer[cubes.Length];
		for (int i=0; i<cubes.Length; i++) {
			renders[i] = cubes[i].GetComponent<Renderer>();
			xforms[i] = cubes[i].transform;
			localPositions[i] = xforms[i].localPosition;
			// Heights start at 0.1, the same floor that Update restores.
			heights[i] = 0.1f;
		}
	}
	
	private float GetEmission (float t, int x, int y) {
		Vector2 low = new Vector2(	extents.x/2 - emissionDirection.x * extents.x/2, 
									extents.y/2 - emissionDirection.y * extents.y/2);
		Vector2 high = new Vector2(	extents.x/2 + emissionDirection.x * extents.x/2, 
									extents.y/2 + emissionDirection.y * extents.y/2);
		Vector2 len = high - low;
		Vector2 p = new Vector2(x,y) - low;
		Vector2 dir = len.normalized;
		Vector2 p2 = (dir.x * p.x + dir.y * p.y) * dir;
		float d = Mathf.Sqrt(p2.x * p2.x + p2.y * p2.y) / len.magnitude;
		float twoPi = Mathf.PI * 2;
		float input = t * twoPi + d * twoPi / 4;
		float output = Mathf.Sin(input);
		float kosherEmission = (output + 1) / 2;
		return kosherEmission;
	}
	
	void Update () {
		if (analyzer.bandValues == null) return;
		float beat = metronome.timePerBeat;
		tEmission += Time.deltaTime / (emissionPeriod * beat);
		if (tEmission >= 1) tEmission -= 1f;
		for (int i=0; i<cubes.Length; i++) {
			// Cubes are mapped to grid cells in blocks of twelve: u advances by 2 per block and
			// alternates with the parity of i, while v is i mod 12. Cube 13 gets u = 2 + 1 = 3 and
			// v = 1.
			int u = 2 * (i / 12) + (i % 2);
			int v = i % 12;
			float localEmission = GetEmission(tEmission,u,v);
			float pow = Mathf.Pow(localEmission, specularPower);
			float val = pow * emissionMax;
			if (renders[i].material.HasProperty("_EmissionGain")) {
				renders[i].material.SetFloat("_EmissionGain",val);
			}
		}
		if (metronome.beat) {
			for (int i=0; i<heights.Length; i++) {
				float newHeight = analyzer.BeatValue(i+20) * height;
				if (newHeight > heights[i]) {
					heights[i] = newHeight;
				} else {
					// On a beat without a rise, a bar below 0.01 resets to 0.1 instead of decaying
					// further.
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
		} else {
			for (int i=0; i<heights.Length; i++) {
				// Between beats, decay has no floor, so bars can drop below 0.01. They return to
				// 0.1 only on a beat that doesn't raise them.
				heights[i] *= fallFriction;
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
