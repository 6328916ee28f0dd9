/*
 * Builds a row of bars from a template, one per chromatic band. On sixteenth beats each bar jumps
 * to its band's beat value times height if that is taller. On every other frame each bar shrinks
 * by fallFriction.
 */
using UnityEngine;

public class MusicTestBands : MonoBehaviour
{
	public GameObject templateInstance;
	
	public float height = 10;
	public float fallFriction = .99f;
	
	private GameObject[] bandInstances;
	private Transform[] xforms;
	private float[] heights;
	
	private Metronome metronome;
	private MusicAnalyzer analyzer;
	
	// Use this for initialization
	void Start ()
	{
		var bandCount = ChromaticSpectra.BandCount();
		bandInstances = new GameObject[bandCount];
		xforms = new Transform[bandCount];
		heights = new float[bandCount];
		for (int i = 0; i < bandInstances.Length; i++)
		{
			bandInstances[i] = Instantiate(templateInstance) as GameObject;
			xforms[i] = bandInstances[i].transform;
			xforms[i].parent = this.transform;
			// Bars are spaced one unit apart along negative x.
			xforms[i].localPosition = new Vector3(-1*i,.5f,0);
			heights[i] = 0;
		}
		
		analyzer = MusicAnalyzer.Instance;
		metronome = Metronome.Instance;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (metronome.sixteenthBeat) {
			// Until the analyzer has band values, a sixteenth frame returns early, so bars neither
			// grow nor decay.
			if (analyzer.bandValues == null)
				return;
			
			for (int i = 0; i < heights.Length; i++)
			{
				var nextHeight = analyzer.BeatValue(i)*height;
				if (nextHeight > heights[i])
				{
					heights[i] = nextHeight;
					var pos = xforms[i].localPosition;
					// The centre is raised by half the height plus 0.5; e.g. height 4 gives y 2.5
					// and a y-scale of 4.
					pos.y = heights[i]/2+.5f;
					var scale = xforms[i].localScale;
					scale.y = heights[i];
					xforms[i].localPosition = pos;
					xforms[i].localScale = scale;
				}
			}	
		}else {
			for (int i = 0; i < heights.Length; i++)
			{
				heights[i] *= fallFriction;
				var pos = xforms[i].localPosition;
				pos.y = heights[i]/2+.5f;
				var scale = xforms[i].localScale;
				scale.y = heights[i];
				xforms[i].localPosition = pos;
				xforms[i].localScale = scale;
			}	
		}
	}
}
