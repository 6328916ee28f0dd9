/*
 * Bobs four transforms up and down in time with the metronome. Start caches each transform's
 * resting local position. Every Update places each transform at rest plus its current vertical
 * offset, shrinks every offset by fadeOff, and may then set fresh offsets for the current
 * subdivision. For the low, mid and high transforms the new offset is the configured height scaled
 * by the analyzer's beat value for their band, unless the band is kInvalid or quantize lifts it to
 * full; the static transform gets the plain height.
 */
using System;
using UnityEngine;

/// <summary>
/// Kick heights per metronome subdivision; only values above zero trigger a kick, so the defaults
/// (0, 0, 1, 1) bounce on beats and measures but not on eighths or sixteenths.
/// </summary>
[Serializable]
public class HoneyCombBeatHeights 
{
	public float sixteenthHeight;
	public float eighthHeight;
	public float beatHeight = 1;
	public float measureHeight = 1;
};

public class MusicHoneyComb : MonoBehaviour
{
	public Transform low;
	public MusicBand lowBand;

	[SerializeField]
	public HoneyCombBeatHeights lowBeat = new HoneyCombBeatHeights();
	
	public Transform mid;
	public MusicBand midBand = MusicBand.kOctave3;
	
	[SerializeField]
	public HoneyCombBeatHeights midBeat = new HoneyCombBeatHeights();
	
	public Transform high;
	public MusicBand highBand = MusicBand.kOctave4;
	
	[SerializeField]
	public HoneyCombBeatHeights highBeat = new HoneyCombBeatHeights();
	
	public Transform stat;
	
	[SerializeField]
	public HoneyCombBeatHeights staticBeat = new HoneyCombBeatHeights();
	
	/// <summary>
	/// Per-frame multiplier, not per-second, so decay speed follows the frame rate; e.g. 0.9 leaves
	/// an offset of 1 at about 0.35 after ten frames.
	/// </summary>
	public float fadeOff = .9f;
	/// <summary>
	/// When set, any band beat value above 0.2 snaps the kick to full height instead of scaling it.
	/// </summary>
	public bool quantize = false;
	
	private Metronome metronome;
	private MusicAnalyzer musicAnal;
	
	Vector3 lowLocalBasePos;
	/// <summary>
	/// Current vertical offset added to the cached resting position; it is reassigned on a kick and
	/// decayed every frame.
	/// </summary>
	private float lowLocalBaseOff = 0;
		
	Vector3 midLocalBasePos;
	private float midLocalBaseOff = 0;
	
	Vector3 highLocalBasePos;
	private float highLocalBaseOff = 0;
    
	Vector3 staticLocalBasePos;
	private float staticLocalBaseOff = 0;
	
	// Use this for initialization
	void Start ()
	{
		metronome = Metronome.Instance; 
		musicAnal = MusicAnalyzer.Instance;
		
		lowLocalBasePos = low.localPosition;
		midLocalBasePos = mid.localPosition;
		highLocalBasePos = high.localPosition;
        staticLocalBasePos = stat.localPosition;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Offsets are applied before decay and before new kicks, so a kick set in this frame only
		// shows from the next frame.
		low.localPosition = lowLocalBasePos + new Vector3(0,lowLocalBaseOff,0);
		mid.localPosition = midLocalBasePos + new Vector3(0,midLocalBaseOff,0);
		high.localPosition = highLocalBasePos + new Vector3(0,highLocalBaseOff,0);
        stat.localPosition = staticLocalBasePos + new Vector3(0,staticLocalBaseOff,0);
		
		lowLocalBaseOff *= fadeOff;
		midLocalBaseOff *= fadeOff;
		highLocalBaseOff *= fadeOff;
        staticLocalBaseOff *= fadeOff;
		
		// At most one branch runs per frame: sixteenth only without eighth, eighth only without
		// beat, beat only without measure, and measure whenever it is set. When the flags nest,
		// the coarsest level wins.
		if (metronome.sixteenthBeat && !metronome.eighthBeat) {
			
			if (lowBeat.sixteenthHeight > 0)
			{
				var value = musicAnal.BeatValue(lowBand);
				// A kInvalid band ignores the analyzer value and always kicks to full height.
				if (lowBand == MusicBand.kInvalid)
				{
					lowLocalBaseOff = (lowBeat.sixteenthHeight);
				}
				else if (quantize && value > .2)
				{
					lowLocalBaseOff = (lowBeat.sixteenthHeight);
				}
				else
				{
					// The kick replaces the decayed remnant rather than adding to it; e.g.
					// sixteenthHeight 0.5 with value 0.4 gives 0.2, while quantize would have
					// given 0.5.
					lowLocalBaseOff = (lowBeat.sixteenthHeight*value);
				}
			}
		
			// Mid and high repeat the low logic with their own band and heights.
			if (midBeat.sixteenthHeight > 0)
			{
				var value = musicAnal.BeatValue(midBand);
				if (midBand == MusicBand.kInvalid)
				{
					midLocalBaseOff = (midBeat.sixteenthHeight);
				}
				else if (quantize && value > .2)
				{
					midLocalBaseOff = (midBeat.sixteenthHeight);
				}
				else
				{
					midLocalBaseOff = (midBeat.sixteenthHeight*value);
				}
			}
		
			if (highBeat.sixteenthHeight > 0)
			{
				var value = musicAnal.BeatValue(highBand);
				if (highBand == MusicBand.kInvalid)
				{
					highLocalBaseOff = (highBeat.sixteenthHeight);
				}
				else if (quantize && value > .2)
				{
					highLocalBaseOff = (highBeat.sixteenthHeight);
				}
				else
				{
					highLocalBaseOff = (highBeat.sixteenthHeight*value);
				}
			}
		
			// The static transform has no band, so it always kicks to the full configured height.
			if (staticBeat.sixteenthHeight > 0)
			{
				staticLocalBaseOff = (staticBeat.sixteenthHeight);
			}
		} else if (metronome.eighthBeat && !metronome.beat) {
	        if (lowBeat.eighthHeight > 0)
	        {
				var value = musicAnal.BeatValue(lowBand);
				if (lowBand == MusicBand.kInvalid)
				{
					lowLocalBaseOff = (lowBeat.eighthHeight);
				}
				else if (quantize && value > .2)
				{
					lowLocalBaseOff = (lowBeat.eighthHeight);
				}
				else
				{
					lowLocalBaseOff = (lowBeat.eighthHeight*value);
				}
			}
		
			if (midBeat.eighthHeight > 0)
			{
				var value = musicAnal.BeatValue(midBand);
				if (midBand == MusicBand.kInvalid)
				{
					midLocalBaseOff = (midBeat.eighthHeight);
				}
				else if (quantize && value > .2)
				{
					midLocalBaseOff = (midBeat.eighthHeight);
				}
				else
				{
					midLocalBaseOff = (midBeat.eighthHeight*value);
				}
			}
		
			if (highBeat.eighthHeight > 0)
			{
				var value = musicAnal.BeatValue(highBand);
				if (highBand == MusicBand.kInvalid)
				{
					highLocalBaseOff = (highBeat.eighthHeight);
				}
				else if (quantize && value > .2)
				{
					highLocalBaseOff = (highBeat.eighthHeight);
				}
				else
				{
					highLocalBaseOff = (highBeat.eighthHeight*value);
				}
			}
		
			if (staticBeat.eighthHeight > 0)
			{
				staticLocalBaseOff = (staticBeat.eighthHeight);
			}
		} else if (metronome.beat && !metronome.measure) {
	        if (lowBeat.beatHeight > 0)
	        {
				var value = musicAnal.BeatValue(lowBand);
				if (lowBand == MusicBand.kInvalid)
				{
					lowLocalBaseOff = (lowBeat.beatHeight);
				}
				else if (quantize && value > .2)
				{
					lowLocalBaseOff = (lowBeat.beatHeight);
				}
				else
				{
					lowLocalBaseOff = (lowBeat.beatHeight*value);
				}
			}
		
			if (midBeat.beatHeight > 0)
			{
				var value = musicAnal.BeatValue(midBand);
				if (midBand == MusicBand.kInvalid)
				{
					midLocalBaseOff = (midBeat.beatHeight);
				}
				else if (quantize && value > .2)
				{
					midLocalBaseOff = (midBeat.beatHeight);
				}
				else
				{
					midLocalBaseOff = (midBeat.beatHeight*value);
				}
			}
		
			if (highBeat.beatHeight > 0)
			{
				var value = musicAnal.BeatValue(highBand);
				if (highBand == MusicBand.kInvalid)
				{
					highLocalBaseOff = (highBeat.beatHeight);
				}
				else if (quantize && value > .2)
				{
					highLocalBaseOff = (highBeat.beatHeight);
				}
				else
				{
					highLocalBaseOff = (highBeat.beatHeight*value);
				}
			}
		
			if (staticBeat.beatHeight > 0)
			{
				staticLocalBaseOff = (staticBeat.beatHeight);
			}
		} else if (metronome.measure) {
	        if (lowBeat.measureHeight > 0)
	        {
				var value = musicAnal.BeatValue(lowBand);
				if (lowBand == MusicBand.kInvalid)
				{
					lowLocalBaseOff = (lowBeat.measureHeight);
				}
				else if (quantize && value > .2)
				{
					lowLocalBaseOff = (lowBeat.measureHeight);
				}
				else
				{
					lowLocalBaseOff = (lowBeat.measureHeight*value);
				}
			}
		
			if (midBeat.measureHeight > 0)
			{
				var value = musicAnal.BeatValue(midBand);
				if (midBand == MusicBand.kInvalid)
				{
					midLocalBaseOff = (midBeat.measureHeight);
				}
				else if (quantize && value > .2)
				{
					midLocalBaseOff = (midBeat.measureHeight);
				}
				else
				{
					midLocalBaseOff = (midBeat.measureHeight*value);
				}
			}
		
			if (highBeat.measureHeight > 0)
			{
				var value = musicAnal.BeatValue(highBand);
				if (highBand == MusicBand.kInvalid)
				{
					highLocalBaseOff = (highBeat.measureHeight);
				}
				else if (quantize && value > .2)
				{
					highLocalBaseOff = (highBeat.measureHeight);
				}
				else
				{
					highLocalBaseOff = (highBeat.measureHeight*value);
				}
			}
		
			if (staticBeat.measureHeight > 0)
			{
				staticLocalBaseOff = (staticBeat.measureHeight);
			}
		}
	}
}
