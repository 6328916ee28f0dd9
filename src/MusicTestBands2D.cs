/*
 * Drives a six-by-six grid of squares as six level meters with a glow wave sweeping across them.
 * Start collects the six rows (the base squares, then oct3 through oct7) into matching transform,
 * renderer and start-position tables, and sets every square's y scale to height. Each Update first
 * advances a phase that loops once per emissionPeriod beats and sets every square's _EmissionGain
 * from a sine wave that runs across the grid. It then reads one beat value per row, holds its peak
 * with a per-frame decay, and fills that row's squares from slot 0 upward, stretching the topmost
 * lit square in z by its share of the step.
 */
using UnityEngine;

public class MusicTestBands2D : MonoBehaviour {
	public GameObject templateInstance;
	public GameObject[] baseSquares;
	public GameObject[] oct3Squares;
	public GameObject[] oct4Squares;
	public GameObject[] oct5Squares;
	public GameObject[] oct6Squares;
	public GameObject[] oct7Squares;
	public float height = 0.2f;
	public Vector2 extents = new Vector2(1,1);
	public float emissionMax = 0.25f;
	public float fallFriction = 0.98f;
	public Vector2 emissionDirection = new Vector2(-1,1);
	/// <summary>
	/// Indexed [row][slot]: row 0 holds the base squares and rows 1 to 5 hold the oct3 to oct7
	/// squares; renders and startingPositions use the same layout.
	/// </summary>
	private Transform[][] xforms;
	private Renderer[][] renders;
	/// <summary>
	/// Local positions captured in Start. Update returns fully lit squares to these positions and
	/// offsets partly lit ones from them, so positions never drift from frame to frame.
	/// </summary>
	private Vector3[][] startingPositions;
	private float[] values;
	private float emissionLen;
	public float emissionPeriod = 16;	// in beats
	public float specularPower = 1.0f;
	private Metronome metronome;
	private MusicAnalyzer analyzer;
	private float tEmission;
	
	void Start () {
		int numBands = ChromaticSpectra.BandCount();
		xforms = new Transform[][] {	new Transform[6],new Transform[6],
										new Transform[6],new Transform[6],
										new Transform[6],new Transform[6] };
		renders = new Renderer[][] {	new Renderer[6],new Renderer[6],
										new Renderer[6],new Renderer[6],
										new Renderer[6],new Renderer[6] };
		startingPositions = new Vector3[][] {	new Vector3[6],new Vector3[6],
												new Vector3[6],new Vector3[6],
												new Vector3[6],new Vector3[6] };
		values = new float[8];
		// Each of the six input arrays needs at least six entries; a GameObject without a Renderer
		// leaves a null entry that Update later reads.
		for (int i=0; i<6; i++) {
			xforms[0][i] = baseSquares[i].transform;
			xforms[1][i] = oct3Squares[i].transform;
			xforms[2][i] = oct4Squares[i].transform;
			xforms[3][i] = oct5Squares[i].transform;
			xforms[4][i] = oct6Squares[i].transform;
			xforms[5][i] = oct7Squares[i].transform;
			
			Vector3 localScale = xforms[0][i].localScale;
			localScale.y = height;
			xforms[0][i].localScale = localScale;
			
			localScale = xforms[1][i].localScale;
			localScale.y = height;
			xforms[1][i].localScale = localScale;
			
			localScale = xforms[2][i].localScale;
			localScale.y = height;
			xforms[2][i].localScale = localScale;
			
			localScale = xforms[3][i].localScale;
			localScale.y = height;
			xforms[3][i].localScale = localScale;
			
			localScale = xforms[4][i].localScale;
			localScale.y = height;
			xforms[4][i].localScale = localScale;
			
			localScale = xforms[5][i].localScale;
			localScale.y = height;
			xforms[5][i].localScale = localScale;
			
			renders[0][i] = baseSquares[i].GetComponent<Renderer>();
			renders[1][i] = oct3Squares[i].GetComponent<Renderer>();
			renders[2][i] = oct4Squares[i].GetComponent<Renderer>();
			renders[3][i] = oct5Squares[i].GetComponent<Renderer>();
			renders[4][i] = oct6Squares[i].GetComponent<Renderer>();
			renders[5][i] = oct7Squares[i].GetComponent<Renderer>();
			
			startingPositions[0][i] = xforms[0][i].localPosition;
			startingPositions[1][i] = xforms[1][i].localPosition;
			startingPositions[2][i] = xforms[2][i].localPosition;
			startingPositions[3][i] = xforms[3][i].localPosition;
			startingPositions[4][i] = xforms[4][i].localPosition;
			startingPositions[5][i] = xforms[5][i].localPosition;
		}
		for (int i=0; i<8; i++) {
			values[i] = 0;
		}
		
		analyzer = MusicAnalyzer.Instance;
		metronome = Metronome.Instance;
	}
	
	/// <summary>
	/// Returns a brightness in [0, 1]: (sin + 1) / 2 of a phase made of t full turns plus a quarter
	/// turn for each unit of d.
	/// </summary>
	private float GetEmission (float t, int x, int y) {
		// low and high are the box centre minus and plus half the extents, scaled by
		// emissionDirection. A zero direction makes len zero, so d becomes 0/0.
		Vector2 low = new Vector2(	extents.x/2 - emissionDirection.x * extents.x/2, 
									extents.y/2 - emissionDirection.y * extents.y/2);
		Vector2 high = new Vector2(	extents.x/2 + emissionDirection.x * extents.x/2, 
									extents.y/2 + emissionDirection.y * extents.y/2);
		Vector2 len = high - low;
		Vector2 p = new Vector2(x,y) - low;
		Vector2 dir = len.normalized;
		Vector2 p2 = (dir.x * p.x + dir.y * p.y) * dir;
		// d is the length of the projection of (x, y) - low onto the low-to-high axis, divided by
		// that axis's length, so its sign is dropped. With extents (1,1) and direction (-1,1): low
		// = (1,0) and len = (-1,1). Cell (0,5) projects to 4.243, so d = 4.243 / 1.414 = 3, a
		// phase offset of three quarter turns.
		float d = Mathf.Sqrt(p2.x * p2.x + p2.y * p2.y) / len.magnitude;
		float twoPi = Mathf.PI * 2;
		float input = t * twoPi + d * twoPi / 4;
		float output = Mathf.Sin(input);
		float kosherEmission = (output + 1) / 2;
		return kosherEmission;
	}
	
	void Update () {
		// Nothing is drawn or advanced until the analyzer has band values, and tEmission stays
		// frozen until then.
		if (analyzer.bandValues == null) return;
		float beat = metronome.timePerBeat;
		// One full cycle takes emissionPeriod beats. With 0.5 s per beat and period 16, a 60 fps
		// frame adds 0.0167/8, about 0.0021.
		tEmission += Time.deltaTime / (emissionPeriod * beat);
		if (tEmission >= 1) tEmission -= 1f;
		for (int x=0; x<6; x++) {
			for (int y=0; y<6; y++) {
				float localEmission = GetEmission(tEmission,x,y);
				// A specularPower above 1 narrows the bright part of the wave and one below 1
				// widens it; the result is then scaled into [0, emissionMax].
				localEmission = Mathf.Pow(localEmission,specularPower);
				localEmission *= emissionMax;
				// Shaders without _EmissionGain are skipped. Reading .material gives each renderer
				// its own material instance, so each square can glow differently.
				if (renders[x][y].material.HasProperty("_EmissionGain")) {
					renders[x][y].material.SetFloat("_EmissionGain",localEmission);
				}
			}
		}
		for (int i=0; i<6; i++) {
			float fullValue = analyzer.BeatValue(i);
			// Peak hold: a higher reading replaces the value at once; otherwise the value decays
			// by fallFriction each frame, so the fall speed depends on frame rate. With 0.98 at 60
			// fps, a value falls to about 0.30 of itself in one second.
			if (fullValue > values[i]) {
				values[i] = fullValue;
			} else {
				values[i] *= fallFriction;
			}
			renders[i][0].enabled = true;
			// Steps are 0.2 wide up to 0.8, then 0.1 wide for the last two slots. The tests are
			// strict, so exactly 0.2 takes the else branch and gives slot 0 full depth. Example:
			// 0.7 fills slots 0 to 2, gives slot 3 a z scale of (0.7 - 0.6) / 0.2 = 0.5, and hides
			// slots 4 and 5.
			if (values[i] > 0.2f) {
				xforms[i][0].localPosition = startingPositions[i][0];
				Vector3 localScale = xforms[i][0].localScale;
				localScale.z = 1;
				xforms[i][0].localScale = localScale;
				renders[i][1].enabled = true;
				if (values[i] > 0.4f) {
					xforms[i][1].localPosition = startingPositions[i][1];
					localScale = xforms[i][1].localScale;
					localScale.z = 1;
					xforms[i][1].localScale = localScale;
					renders[i][2].enabled = true;
					if (values[i] > 0.6f) {
						xforms[i][2].localPosition = startingPositions[i][2];
						localScale = xforms[i][2].localScale;
						localScale.z = 1;
						xforms[i][2].localScale = localScale;
						renders[i][3].enabled = true;
						if (values[i] > 0.8f) {
							xforms[i][3].localPosition = startingPositions[i][3];
							localScale = xforms[i][3].localScale;
							localScale.z = 1;
							xforms[i][3].localScale = localScale;
							renders[i][4].enabled = true;
							if (values[i] > 0.9f) {
								xforms[i][4].localPosition = startingPositions[i][4];
								localScale = xforms[i][4].localScale;
								localScale.z = 1;
								xforms[i][4].localScale = localScale;
								renders[i][5].enabled = true;
								float localValue = (values[i] - 0.9f)/0.1f;
								localScale = xforms[i][5].localScale;
								localScale.z = localValue;
								xforms[i][5].localScale = localScale;
								Vector3 basePos = startingPositions[i][5];
								// The shift is half the missing depth, so for a mesh one unit deep
								// and centred on its origin, the -z face stays where a full slot's
								// -z face would be. At 0.5 the shift is -0.25. Values above 1 push
								// this slot's scale past 1.
								basePos.z -= (0.5f - 0.5f * localValue);
								xforms[i][5].localPosition = basePos;
							} else {
								float localValue = (values[i] - 0.8f)/0.1f;
								localScale = xforms[i][4].localScale;
								localScale.z = localValue;
								xforms[i][4].localScale = localScale;
								Vector3 basePos = startingPositions[i][4];
								basePos.z -= (0.5f - 0.5f * localValue);
								xforms[i][4].localPosition = basePos;
								renders[i][5].enabled = false;
							}
						} else {
							float localValue = (values[i] - 0.6f)/0.2f;
							localScale = xforms[i][3].localScale;
							localScale.z = localValue;
							xforms[i][3].localScale = localScale;
							Vector3 basePos = startingPositions[i][3];
							basePos.z -= (0.5f - 0.5f * localValue);
							xforms[i][3].localPosition = basePos;
							renders[i][4].enabled = false;
							renders[i][5].enabled = false;
						}
					} else {
						float localValue = (values[i] - 0.4f)/0.2f;
						localScale = xforms[i][2].localScale;
						localScale.z = localValue;
						xforms[i][2].localScale = localScale;
						Vector3 basePos = startingPositions[i][2];
						basePos.z -= (0.5f - 0.5f * localValue);
						xforms[i][2].localPosition = basePos;
						renders[i][3].enabled = false;
						renders[i][4].enabled = false;
						renders[i][5].enabled = false;
					}
				} else {
					float localValue = (values[i] - 0.2f)/0.2f;
					localScale = xforms[i][1].localScale;
					localScale.z = localValue;
					xforms[i][1].localScale = localScale;
					Vector3 basePos = startingPositions[i][1];
					basePos.z -= (0.5f - 0.5f * localValue);
					xforms[i][1].localPosition = basePos;
					renders[i][2].enabled = false;
					renders[i][3].enabled = false;
					renders[i][4].enabled = false;
					renders[i][5].enabled = false;
				}
			} else {
				// Below 0.2 only slot 0 shows, with depth values[i] / 0.2. At 0 it has zero depth
				// but stays enabled.
				float localValue = values[i]/0.2f;
				Vector3 localScale = xforms[i][0].localScale;
				localScale.z = localValue;
				xforms[i][0].localScale = localScale;
				Vector3 basePos = startingPositions[i][0];
				basePos.z -= (0.5f - 0.5f * localValue);
				xforms[i][0].localPosition = basePos;
				renders[i][1].enabled = false;
				renders[i][2].enabled = false;
				renders[i][3].enabled = false;
				renders[i][4].enabled = false;
				renders[i][5].enabled = false;
			}
		}
	}
}
