/*
 * On Start, sets the sibling SimpleBeatAnim's timing to kWhenever and gives it a randomly chosen
 * music band as its trigger; nothing happens without that component.
 */
using UnityEngine;

public class SimpleBeatColorRandomizer : MonoBehaviour {
	
	public static Color[] palette = new Color[] {
		new Color(0.5f, 0, 0),
		Color.red,
		new Color(1.0f, 0.6f, 0),
		Color.yellow,
		Color.green,
		Color.cyan,
		Color.white,
		Color.white,
		Color.white
	};

	// Use this for initialization
	void Start () {
		SimpleBeatAnim sbl = this.gameObject.GetComponent<SimpleBeatAnim>();
		if ( sbl == null ) {
			return;
		}
		sbl.timing = MetronomeTiming.kWhenever;
		// Random.value runs from 0 to 1 inclusive, so the index is 0 to 8; 8 occurs only at
		// exactly 1 and shares kHighs with 7.
		switch ((int)(Random.value*8)){
		case 0:
			sbl.trigger = MusicBand.kBase;
			break;
		case 1:
			sbl.trigger = MusicBand.kOctave3;
			break;
		case 2:
			sbl.trigger = MusicBand.kOctave4;
			break;
		case 3:
			sbl.trigger = MusicBand.kOctave5;
			break;
		case 4:
			sbl.trigger = MusicBand.kOctave6;
			break;
		case 5:
			sbl.trigger = MusicBand.kOctave7;
			break;
		case 6:
			sbl.trigger = MusicBand.kOctave8;
			break;
		case 7: case 8:
			sbl.trigger = MusicBand.kHighs;
			break;
		}
	}

}
