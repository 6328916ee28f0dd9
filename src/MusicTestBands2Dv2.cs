/*
 * Drives a six-by-six grid of squares as six level meters, adding to the glow wave a second wave
 * that swings each square's y scale. Start collects the six rows (the base squares, then oct3
 * through oct7) into matching transform, renderer and start-position tables. Each Update advances
 * two phases, one per displacePeriod beats and one per emissionPeriod beats, then sets every
 * square's height and _EmissionGain. It then reads one beat value per row, holds its peak with a
 * per-frame decay, and fills the row's squares from slot 0 upward. Each lit square is raised by
 * half its current height, so the height wave also moves its position.
 */
using UnityEngine;

public class MusicTestBands2Dv2 : MonoBehaviour {
	public GameObject[] baseSquares;
	public GameObject[] oct3Squares;
	public GameObject[] oct4Squares;
	public GameObject[] oct5Squares;
	public GameObject[] oct6Squares;
	public GameObject[] oct7Squares;
	public float height = 0.4f;
	public float fallFriction = 0.99f;
	public Vector2 extents = new Vector2(1,1);
	public float emissionMax = 0.25f;
	public float emissionPeriod = 16;	// in beats
	public float specularPower = 1.0f;
	public Vector2 emissionDirection = new Vector2(-1,1);
	public float displaceMax = 0.2f;
	public float displacePeriod = 4;	// in beats
	public Vector2 displaceDirection = new Vector2(1,1);
	/// <summary>
	/// Indexed [row][slot]: row 0 holds the base squares and rows 1 to 5 hold the oct3 to oct7
	/// squares; renders and startingPositions share this layout.
	/// </summary>
	private Transform[][] xforms;
	private Renderer[][] renders;
	private Vector3[][] startingPositions;
	/// <summary>
	/// Held peak level per row. It rises instantly to a higher reading and otherwise decays by
	/// fallFriction each frame.
	/// </summary>
	private float[] values;
	private Metronome metronome;
	private MusicAnalyzer analyzer;
	private float emissionLen;
	private float displaceLen;
	private float tEmission;
	private float tDisplace;
	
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
		values = new float[6];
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
		for (int i=0; i<6; i++) {
			values[i] = 0;
		}
		
		analyzer = MusicAnalyzer.Instance;
		metronome = Metronome.Instance;
	}
	
	/// <summary>
	/// Uses the same projection as GetEmission, but along displaceDirection, with half a turn of
	/// phase per unit of d, and returns the raw sine in [-1, 1]. With extents (1,1) and direction
	/// (1,1): low = (0,0) and len = (1,1). Cell (2,3) projects to 3.536, so d = 3.536 / 1.414 =
	/// 2.5, a phase offset of 2.5 pi.
	/// </summary>
	private float GetDisplacement (float t, int x, int y) {
		Vector2 low = new Vector2(	extents.x/2 - displaceDirection.x * extents.x/2, 
									extents.y/2 - displaceDirection.y * extents.y/2);
		Vector2 high = new Vector2(	extents.x/2 + displaceDirection.x * extents.x/2, 
									extents.y/2 + displaceDirection.y * extents.y/2);
		Vector2 len = high - low;
		Vector2 p = new Vector2(x,y) - low;
		Vector2 dir = len.normalized;
		Vector2 p2 = (dir.x * p.x + dir.y * p.y) * dir;
		float d = Mathf.Sqrt(p2.x * p2.x + p2.y * p2.y) / len.magnitude;
		float twoPi = Mathf.PI * 2;
		float input = t * twoPi + d * twoPi / 2;
		float output = Mathf.Sin(input);
		return output;
	}
	
	/// <summary>
	/// Returns a brightness in [0, 1]: (sin + 1) / 2 of t full turns plus a quarter turn per unit
	/// of d. A zero emissionDirection makes len zero, so d becomes 0/0.
	/// </summary>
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
		// Both phases and all squares stay frozen until the analyzer has band values.
		if (analyzer.bandValues == null) return;
		float beat = metronome.timePerBeat;
		tDisplace += Time.deltaTime / (displacePeriod * beat);
		// This wrap tests > 1, while tEmission tests >= 1, so tDisplace can rest at exactly 1 for
		// a frame. The sine gives the same result there as at 0.
		if (tDisplace > 1) tDisplace -= 1;
		tEmission += Time.deltaTime / (emissionPeriod * beat);
		if (tEmission >= 1) tEmission -= 1f;
		for (int x=0; x<6; x++) {
			for (int y=0; y<6; y++) {
				float localDisplacement = GetDisplacement(tDisplace,x,y);
				// Displacement writes xforms[y][x], while emission writes renders[x][y], so the
				// two waves index the grid with x and y swapped.
				Vector3 scale = xforms[y][x].localScale;
				// The y scale swings between height - displaceMax/2 and height + displaceMax/2,
				// which is 0.3 to 0.5 with the defaults. This replaces the y scale that Start set,
				// every frame.
				scale.y = displaceMax / 2 * localDisplacement + height;
				xforms[y][x].localScale = scale;
				float localEmission = GetEmission(tEmission,x,y);
				localEmission = Mathf.Pow(localEmission,specularPower);
				localEmission *= emissionMax;
				// Shaders without _EmissionGain are skipped. Reading .material gives each renderer
				// its own material instance.
				if (renders[x][y].material.HasProperty("_EmissionGain")) {
					renders[x][y].material.SetFloat("_EmissionGain",localEmission);
				}
			}
		}
		// This loop runs after the displacement loop, so the scale.y read below is this frame's
		// displaced height.
		for (int i=0; i<6; i++) {
			float fullValue = analyzer.BeatValue(i);
			// Decay is per frame, so its speed depends on frame rate. With 0.99 at 60 fps, a value
			// keeps about 0.55 of itself after one second.
			if (fullValue > values[i]) {
				values[i] = fullValue;
			} else {
				values[i] *= fallFriction;
			}
			renders[i][0].enabled = true;
			// Steps are 0.2 wide up to 0.8, then 0.1 wide. The tests are strict, so exactly 0.4
			// takes the else branch and gives slot 1 full depth. Example: 0.85 fills slots 0 to 3,
			// gives slot 4 a z scale of (0.85 - 0.8) / 0.1 = 0.5, and hides slot 5.
			if (values[i] > 0.2f) {
				Vector3 basePos = startingPositions[i][0];
				Vector3 scale = xforms[i][0].localScale;
				scale.z = 1;
				// Setting y to half the current height keeps the square's base at local y 0 for a
				// one-unit-tall mesh centred on its origin. Lit squares start again from
				// startingPositions each frame, so their positions follow the displacement.
				basePos.y = scale.y/2;
				xforms[i][0].localPosition = basePos;
				xforms[i][0].localScale = scale;
				renders[i][1].enabled = true;
				if (values[i] > 0.4f) {
					basePos = startingPositions[i][1];
					scale = xforms[i][1].localScale;
					scale.z = 1;
					basePos.y = scale.y/2;
					xforms[i][1].localPosition = basePos;
					xforms[i][1].localScale = scale;
					renders[i][2].enabled = true;
					if (values[i] > 0.6f) {
						basePos = startingPositions[i][2];
						scale = xforms[i][2].localScale;
						scale.z = 1;
						basePos.y = scale.y/2;
						xforms[i][2].localPosition = basePos;
						xforms[i][2].localScale = scale;
						renders[i][3].enabled = true;
						if (values[i] > 0.8f) {
							basePos = startingPositions[i][3];
							scale = xforms[i][3].localScale;
							scale.z = 1;
							basePos.y = scale.y/2;
							xforms[i][3].localPosition = basePos;
							xforms[i][3].localScale = scale;
							renders[i][4].enabled = true;
							if (values[i] > 0.9f) {
								basePos = startingPositions[i][4];
								scale = xforms[i][4].localScale;
								scale.z = 1;
								basePos.y = scale.y/2;
								xforms[i][4].localPosition = basePos;
								xforms[i][4].localScale = scale;
								renders[i][5].enabled = true;
								basePos = startingPositions[i][5];
								scale = xforms[i][5].localScale;
								float localValue = (values[i] - 0.9f)/0.1f;
								scale.z = localValue;
								basePos.y = scale.y/2;
								// The shift is half the missing depth, so for a mesh one unit deep
								// and centred on its origin, the -z face stays where a full slot's
								// -z face would be. At 0.5 the shift is -0.25.
								basePos.z -= (0.5f - 0.5f * localValue);
								xforms[i][5].localPosition = basePos;
								xforms[i][5].localScale = scale;
							} else {
								basePos = startingPositions[i][4];
								scale = xforms[i][4].localScale;
								float localValue = (values[i] - 0.8f)/0.1f;
								scale.z = localValue;
								basePos.y = scale.y/2;
								basePos.z -= (0.5f - 0.5f * localValue);
								xforms[i][4].localPosition = basePos;
								xforms[i][4].localScale = scale;
								renders[i][5].enabled = false;
							}
						} else {
							basePos = startingPositions[i][3];
							scale = xforms[i][3].localScale;
							float localValue = (values[i] - 0.6f)/0.2f;
							scale.z = localValue;
							basePos.y = scale.y/2;
							basePos.z -= (0.5f - 0.5f * localValue);
							xforms[i][3].localPosition = basePos;
							xforms[i][3].localScale = scale;
							renders[i][4].enabled = false;
							renders[i][5].enabled = false;
						}
					} else {
						basePos = startingPositions[i][2];
						scale = xforms[i][2].localScale;
						float localValue = (values[i] - 0.4f)/0.2f;
						scale.z = localValue;
						basePos.y = scale.y/2;
						basePos.z -= (0.5f - 0.5f * localValue);
						xforms[i][2].localPosition = basePos;
						xforms[i][2].localScale = scale;
						renders[i][3].enabled = false;
						renders[i][4].enabled = false;
						renders[i][5].enabled = false;
					}
				} else {
					basePos = startingPositions[i][1];
					scale = xforms[i][1].localScale;
					float localValue = (values[i] - 0.2f)/0.2f;
					scale.z = localValue;
					basePos.y = scale.y/2;
					basePos.z -= (0.5f - 0.5f * localValue);
					xforms[i][1].localPosition = basePos;
					xforms[i][1].localScale = scale;
					renders[i][2].enabled = false;
					renders[i][3].enabled = false;
					renders[i][4].enabled = false;
					renders[i][5].enabled = false;
				}
			} else {
				// Below 0.2 only slot 0 shows, with depth values[i] / 0.2. At 0 it has zero depth
				// but stays enabled.
				float localValue = values[i]/0.2f;
				Vector3 basePos = startingPositions[i][0];
				Vector3 scale = xforms[i][0].localScale;
				scale.z = localValue;
				basePos.y = scale.y/2;
				basePos.z -= (0.5f - 0.5f * localValue);
				xforms[i][0].localPosition = basePos;
				xforms[i][0].localScale = scale;
				renders[i][1].enabled = false;
				renders[i][2].enabled = false;
				renders[i][3].enabled = false;
				renders[i][4].enabled = false;
				renders[i][5].enabled = false;
			}
		}
	}
}
