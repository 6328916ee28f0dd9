/*
 * Turns the currently playing music into per-frame beat levels between 0 and 1. Analyze runs as a
 * coroutine with a play-time offset. It queues the active clips and their gains into a
 * SampleBuffer and has it accumulate numSamples mono samples at that offset. On later frames it
 * passes them with a Hamming envelope to fft.mono4k, rebuilds chromatic band and spectrum values,
 * and high-pass filters them into back buffers that are then swapped in. Update decays the
 * per-entry peak thresholds every frame, and BeatValue divides current values by those thresholds.
 * Awake must run before Analyze, and Start before Update and BeatValue, because they allocate what
 * those read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicAnalyzer : MonoBehaviour
{
	Spectra[] spectra = new Spectra[2];
	Envelope env;
	RawSpectra raw;
	ChromaticSpectra chrom;
	BeatSpectra beat;
	SampleBuffer buffer;
	DSPTime timer;

	// sample array workspace
	int numSamples = 4096;
	
	// input
	float[] samples;
	float[] stereoSamples;

	// workspaces for the above
	Complex[] rawSpectraMem;
	/// <summary>
	/// Two half-size memory blocks that Analyze swaps each pass. The new spectra[0] is built in the
	/// block not held by the spectra[1] it keeps.
	/// </summary>
	Complex[][] spectraMem = new Complex[2][];
	float[] bandThresholds;
	float[] spectraThresholds;
	/// <summary>
	/// Per-Update multiplier for every threshold. For example, 100 falls to about 29.8 after 60
	/// Updates (0.98^60 ≈ 0.298), and no threshold goes below the floor of 1.
	/// </summary>
	public float thresholdDecay = 0.98f;

	/// <summary>
	/// Selects which half of each two-array buffer is public. Readers see bandValues and
	/// spectraValues while ProcessChromaticSpectra writes the other half.
	/// </summary>
	bool doubleBufferToggle;
	public float[][] bandValuesBuffer;
	public float[][] spectraValuesBuffer;
	public float[] bandValues { get { return doubleBufferToggle ? bandValuesBuffer[1] : bandValuesBuffer[0]; } }
	public float[] spectraValues { get { return doubleBufferToggle ? spectraValuesBuffer[1] : spectraValuesBuffer[0]; } }
	float[] nextBandValues { get{ return doubleBufferToggle ? bandValuesBuffer[0] : bandValuesBuffer[1]; } }
	float[] nextSpectraValues { get{ return doubleBufferToggle ? spectraValuesBuffer[0] : spectraValuesBuffer[1]; } }
	/// <summary>
	/// Any assignment flips the toggle and the assigned value is ignored, so advance = false also
	/// swaps.
	/// </summary>
	public bool advance { set { doubleBufferToggle = !doubleBufferToggle; } }

	float[][] bandHistories;
	float[][] spectraHistories;
	double currentTime;
	/// <summary>
	/// Arithmetic mean of a history array. In float arithmetic an empty array gives 0/0, which is
	/// NaN.
	/// </summary>
	float BandAverageEnergy(float[] history)
	{
		float sum = 0;
		for(int i = 0; i < history.Length; ++i)
		{
			float val = history[i];
			sum += val;
		}
		sum /= history.Length;
		return sum;
	}
	/// <summary>
	/// Averages the absolute deviation from avg, since Sqrt(diff * diff) is |diff|. For {2, 4} with
	/// avg 3 it returns 1.
	/// </summary>
	float BandVariance(float[] history, float avg)
	{
		float sum = 0;
		for(int i = 0; i < history.Length; ++i)
		{
			float val = history[i];
			float diff = val - avg;
			sum += Mathf.Sqrt(diff * diff);
		}
		sum /= history.Length;
		return sum;
	}
	
	// -----------------------------------------------------------------------
	// Singleton

	static MusicAnalyzer sInstance = null;
	private MusicAnalyzer()
	{
		sInstance = this;
	}

	public static MusicAnalyzer Instance
	{
		get
		{
			return sInstance;
		}
	}

	// ------------------------------------------------------------------------
	// Construction and Destruction

	void Awake()
	{
		sInstance = this;
		// fft.init is called before any fft-backed object, such as the Hamming envelope or later
		// spectra, is created.
		fft.init();

		samples = new float[numSamples];
		rawSpectraMem = new Complex[numSamples];
		// Each spectrum block holds half as many entries as samples: 2048 for the 4096-sample
		// window.
		spectraMem[0] = new Complex[numSamples / 2];
		spectraMem[1] = new Complex[numSamples / 2];

		timer = new DSPTime();

		env = Envelope.CreateHamming(numSamples);
		
		buffer = new SampleBuffer();
		
		beat = BeatSpectra.Create();

		// Only the outer arrays are made here. ProcessChromaticSpectra allocates the inner ones on
		// its first run, once chrom gives the band and spectrum counts.
		bandValuesBuffer = new float[2][];
		spectraValuesBuffer = new float[2][];
	}

	void Start()
	{
		int bandCount = ChromaticSpectra.BandCount();
		int specCount = ChromaticSpectra.SpectrumCount();
		// Thresholds start at zero and are raised to 1 by the first Update or by the first larger
		// filtered value.
		bandThresholds = new float[bandCount];
		spectraThresholds = new float[specCount];
	}

	void Update()
	{
		for (int i = 0; i < bandThresholds.Length; ++i)
		{
			// Decay lets a threshold set by a loud peak sink back, so quieter later peaks register
			// again. The floor of 1 matches the floor BeatValue applies.
			bandThresholds[i] *= thresholdDecay;
			if (bandThresholds[i] < 1)
				bandThresholds[i] = 1;
		}
		for (int i = 0; i < spectraThresholds.Length; ++i)
		{
			spectraThresholds[i] *= thresholdDecay;
			if (spectraThresholds[i] < 1)
				spectraThresholds[i] = 1;
		}
	}

    /// <summary>
    /// Set while an Analyze pass is between its first and last step, so an overlapping start
    /// returns at once.
    /// </summary>
    bool iterating = false;
    public bool isIterating { get { return iterating; } }
    /// <summary>
    /// Static, so the last offset is shared by every MusicAnalyzer instance.
    /// </summary>
    static double oldtoff = 0;

	/// <summary>
	/// Queues each active clip and its gain into buffer, then has buffer accumulate numSamples mono
	/// samples at timeoffset. hz takes the rate of the last basic, intro, loop, outro or simple
	/// clip queued. Effect clips never change hz, so a MusicObject with only effect clips keeps the
	/// caller's 44100. Returns false and accumulates nothing when no clip was queued.
	/// </summary>
	bool ProcessMusicObject(MusicInterface music, double timeoffset, ref int hz)
	{
		bool didProcess = false;

		// -- get audio samples --
		MusicObject mo = music as MusicObject;
		ThreePartMusic tp = music as ThreePartMusic;
		SimpleMusic simple = music as SimpleMusic;
		if (mo != null)
		{		
			// addmusic stream
			for (int i = 0; i < mo.numBasicChannels; ++i)
			{
				AudioClip clip = mo.getActiveBasicClip(i);
				if (clip != null)
				{
					hz = clip.frequency;
					didProcess = true;
					
					float volume = mo.getActiveBasicClipVolume(i);
					buffer.clips.Add(clip);
					buffer.gains.Add(volume);
				}
			}

			// effects stream
			for (int i = 0; i < mo.numAdditiveChannels; ++i)
			{
				AudioClip clip = mo.getActiveAdditiveClip(i);
				if (clip != null)
				{
					didProcess = true;

					float volume = mo.getActiveAdditiveClipVolume(i);
					buffer.clips.Add(clip);
					buffer.gains.Add(volume);
				}
			}

		}
		else if (tp != null)
		{
			// Only the clip for the current part is queued, at the shared tp.volume. Any other
			// state queues nothing.
			switch (tp.state)
			{
			case ThreePartMusicState.kIntro:
				buffer.clips.Add(tp.intro);
				buffer.gains.Add(tp.volume);
				hz = tp.intro.frequency;
				didProcess = true;
				break;
			case ThreePartMusicState.kLoop:
				buffer.clips.Add(tp.loop);
				buffer.gains.Add(tp.volume);
				hz = tp.loop.frequency;
				didProcess = true;
				break;
			case ThreePartMusicState.kOutro:
				buffer.clips.Add(tp.outro);
				buffer.gains.Add(tp.volume);
				hz = tp.outro.frequency;
				didProcess = true;
				break;
			}
		}
		else if (simple)
		{
			buffer.clips.Add(simple.clip);
			// SimpleMusic is mixed at unit gain.
			buffer.gains.Add(1);
			hz = simple.clip.frequency;
			didProcess = true;
		}

		if (didProcess)
		{
			buffer.AccumulateMono(timeoffset, numSamples);
			return true;
		}

		return false;
	}

    static int counter = 0;

	void ProcessChromaticSpectra()
	{
		// First-run setup, triggered when the output buffers are null or empty. Each history gets
		// 16 slots, with -1 in slot 0 marking it as not yet seeded.
		if (bandValuesBuffer[0] == null || bandValuesBuffer[0].Length == 0)
		{
			bandHistories = new float[chrom.bands.len][];
			for (int i = 0; i < bandHistories.Length; ++i)
			{
				bandHistories[i] = new float[16];
				bandHistories[i][0] = -1;
			}
			bandValuesBuffer[0] = new float[chrom.bands.len];
			bandValuesBuffer[1] = new float[chrom.bands.len];
		}
		if (spectraValuesBuffer[0] == null || spectraValuesBuffer[0].Length == 0)
		{
			spectraHistories = new float[chrom.spectra.len][];
			for (int i = 0; i < spectraHistories.Length; ++i)
			{
				spectraHistories[i] = new float[16];
				spectraHistories[i][0] = -1;
			}
			spectraValuesBuffer[0] = new float[chrom.spectra.len];
			spectraValuesBuffer[1] = new float[chrom.spectra.len];
		}

        ++counter;

		for (int i = 0; i < chrom.bands.len; ++i)
		{
            float raw = chrom.bands[i];
            float val = raw;
			
			// An unseeded history fills every slot with the current value and writes no output.
			// This entry's value therefore keeps its previous contents, zero at first, for this
			// frame. Only the sign of slot 0 is tested, so a negative raw value stored there later
			// also reseeds the history.
			if (bandHistories[i][0] < 0)
			{
				for (int j = 0; j < bandHistories[i].Length; ++j)
				{
					bandHistories[i][j] = raw;
				}
			}
			else
			{
				// High-Pass
				for (int j = 0; j < bandHistories[i].Length; ++j)
				{
					// Subtracts a weighted sum of the previous 16 values, where history[j] counts
					// 1/(j+1). With all slots at 10 the sum is about 33.8 (10 × 3.381), so raw 40
					// gives about 6.2 and a steady raw 10 gives about -23.8.
					val -= (bandHistories[i][j] / (j+1));
				}
				
				// Shifts toward older slots, dropping slot 15, then stores the new raw in slot 0.
				// The filter above therefore used only earlier values.
				for (int j = bandHistories[i].Length-1; j > 0; --j)
				{
					bandHistories[i][j] = bandHistories[i][j-1];
				}
				bandHistories[i][0] = raw;
				// Written into the back half, so readers keep seeing the last complete frame until
				// Analyze sets advance.
				nextBandValues[i] = val;
				// Thresholds follow the running peak of filtered values, and Update then decays
				// them.
				if (bandThresholds[i] < val)
				{
					bandThresholds[i] = val;
				}
			}
		}

		// Uses the same seeding, filter and threshold rules as the band loop, applied to the
		// chromatic spectrum entries.
		for (int i = 0; i < chrom.spectra.len; ++i)
		{
			float raw = chrom.spectra[i];
			
			if (spectraHistories[i][0] < 0)
			{
				for (int j = 0; j < spectraHistories[i].Length; ++j)
				{
					spectraHistories[i][j] = raw;
				}
			}
			else
			{
				// High-Pass
                float val = raw;
				for (int j = 0; j < spectraHistories[i].Length; ++j)
				{
					val -= (spectraHistories[i][j] / (j+1));
				}
				
				for (int j = spectraHistories[i].Length-1; j > 0; --j)
				{
					spectraHistories[i][j] = spectraHistories[i][j-1];
				}
				spectraHistories[i][0] = raw;
				nextSpectraValues[i] = val;
				if (spectraThresholds[i] < val)
				{
					spectraThresholds[i] = val;
				}
			}
		}
	}

	/// <summary>
	/// The yields split the work across frames in steps. First it gathers the samples, then
	/// computes the raw spectrum, then rotates spectra, rebuilds chromatic values, filters and
	/// publishes. Only the first step runs unless it is driven as a coroutine.
	/// </summary>
	public IEnumerator Analyze(MusicInterface music, double timeoffset)
	{
		// The offset is recorded before the busy check, so a call turned away during a running
		// pass still blocks a later call with the same offset.
		if (oldtoff == timeoffset) yield break;

		oldtoff = timeoffset;

		// -- protect --
		if (iterating)
			yield break;
		iterating = true;

		// defaults
		int hz = 44100;
		bool didProcess = ProcessMusicObject(music, timeoffset, ref hz);
		if (!didProcess)
		{
			iterating = false;
			yield break;
		}

		// -- thread --
		yield return null;

		// The previous raw is handed to fft.SafeDispose before the field is overwritten, and
		// rawSpectraMem is reused each pass.
		fft.SafeDispose(raw);
		raw = fft.mono4k(buffer.samples, rawSpectraMem, env);

		// -- thread --
		yield return null;

		// The spectrum from two passes ago is disposed and last pass's moves to slot 1. The memory
		// blocks are swapped so the new slot 0 is built in the block slot 1 no longer uses.
		fft.SafeDispose(spectra[1]);
		spectra[1] = spectra[0];
		Complex[] swap = spectraMem[1];
		spectraMem[1] = spectraMem[0];
		spectraMem[0] = swap;
		spectra[0] = Spectra.Create(spectraMem[0], raw);

		// ChromaticSpectra.time gets the sample count and the clip rate found by
		// ProcessMusicObject.
		float time = ChromaticSpectra.time(numSamples, hz);
		fft.SafeDispose(chrom);
		chrom = ChromaticSpectra.Create_BandProcess(spectra[0], time);

		// Must follow Create_BandProcess, because it reads the new chrom.
		ProcessChromaticSpectra();

		iterating = false;

		// The swap comes only after the back buffers are complete, making the new frame visible to
		// bandValues, spectraValues and BeatValue.
		advance = true;
		yield break;
	}
    
	void OnDestroy()
	{
		fft.SafeDispose(env);
		fft.SafeDispose(raw);

		// dispose spectra
		fft.SafeDispose(spectra[0]);
		fft.SafeDispose(spectra[1]);

		// dispose chromatic
		fft.SafeDispose(chrom);

		// dispose beat
		fft.SafeDispose(beat);

		// dispose "local" arrays which create dangling pointers - since
		// without references, the garbage collector will release whereas
		// we've released fft FVectors at this point
		samples = null;
		stereoSamples = null;
		
		rawSpectraMem = null;
	
		// After this, Instance returns null until another Awake runs.
		sInstance = null;
	}

	/// <summary>
	/// Buckets by tenths. For example, 0.35 gives yellow and 0.05 the custom dark color, while
	/// anything from 0.7 up, including values above 1, gives white.
	/// </summary>
	Color GetSpectralColor(float normalized)
	{
		if (normalized < 0.1f)
			return new Color(0.5f, 0, 0.2f);
		else if (normalized < 0.2f)
			return Color.red;
		else if (normalized < 0.3f)
			return new Color(1, 0.6f, 0);
		else if (normalized < 0.4f)
			return Color.yellow;
		else if (normalized < 0.5f)
			return Color.green;
		else if (normalized < 0.6f)
			return Color.blue;
		else if (normalized < 0.7f)
			return Color.cyan;
		return Color.white;
	}

	/// <summary>
	/// Casts the integer straight to MusicBand, so callers pass enum values as ints.
	/// </summary>
	public float BeatValue(int musicBandTrigger) { return BeatValue((MusicBand)musicBandTrigger); }
	public float BeatValue(MusicBand trigger)
	{
		// kInvalid names no band (MusicHoneyComb reads it before its own kInvalid check).
		if (chrom == null || trigger == MusicBand.kInvalid)
			return 0;

		float value = 0;
		float threshold = 0;
		// Enum order decides the source. Values in [kBase, kMidrangeSpectra) index bandValues by
		// their numeric value, and the next range picks a pitch class across octaves. Everything
		// from kHighSpectra up indexes spectraValues by its offset from kHighSpectra.
		if (trigger >= MusicBand.kBase && trigger < MusicBand.kMidrangeSpectra)
		{
			int j = (int)trigger;
			value = bandValues[j];
			threshold = bandThresholds[j];
            if (threshold < 1)
                threshold = 1;
		}
		else if (trigger >= MusicBand.kMidrangeSpectra && trigger < MusicBand.kHighSpectra)
		{
			int inode = (int)trigger - (int)MusicBand.kMidrangeSpectra;
            float maxval = 0;
            float maxthresh = 1;
			// Checks seven octaves of 12 entries (indices inode, inode+12, …, inode+72) and keeps
			// the highest value-to-threshold ratio. Starting from 0 over 1 means entries at or
			// below zero are never chosen.
			for (int iOctave = 0; iOctave < 7; ++iOctave)
			{
				int j = 12*iOctave + inode;
				float val = spectraValues[j];
                float thresh = spectraThresholds[j];
                if (thresh < 1)
                    thresh = 1;
                if (val/thresh > maxval/maxthresh)
                {
                    maxval = val;
                    maxthresh = thresh;
                }
			}
			value = maxval;
            threshold = maxthresh;
		}
		else
		{
			int inode = (int)trigger - (int)MusicBand.kHighSpectra;
			value = spectraValues[inode];
            threshold = spectraThresholds[inode];
            if (threshold < 1)
                threshold = 1;
		}

        float expressive;

        // Maps to 0..1, where reaching 75% of the threshold already counts as full. With threshold
        // 8 the cut-off is 6, so value 3 gives 0.5 and value 7 gives 1, while negative values give
        // 0.
        float window = 0.75f;
		if (value < 0) value = 0;
        if (value > window*threshold)
            expressive = 1.0f;
        else
            expressive = value / (window*threshold);

        return expressive;
	}

	// -----------------------------------------------------------------
	// Debug GUI Elements
    static bool sDebugDisplay = false;

	void OnBandGUI(float top)
	{
		if (!GameOptions.debugDraw || !sDebugDisplay)
			return;

		if (chrom == null)
			return;

		// Labels are 20 pixels apart, since range/count reduces to 20. Only bands whose current
		// value reaches 500 get a mark 50 pixels above top.
		int count = chrom.bands.len;
		float left = 10;
		float right = left + count * 20;
		float range = right - left;
		float space = range / count;
		
		Color oldColor = GUI.color;
		float x = left;
		Rect rect = new Rect();
		for (int i = 0; i < count; ++i)
		{
            GUI.color = UnityEngine.Color.white;

			float value = bandValues[i];
			float highThreshold = 500;
            if (value >= highThreshold)
            {
				rect.Set(x, top - 50, 15, 20);
                GUI.Label(rect, "***");
            }

			x += space;
		}
		GUI.color = oldColor;
	}

    void OnBeatGUI(float top)
	{
		if (!GameOptions.debugDraw || !sDebugDisplay)
			return;

		if (chrom == null)
			return;

		// Same layout as OnBandGUI, with 3-pixel spacing and a mark for values of at least 100.
		int count = chrom.spectra.len;
		float left = 10;
		float right = left + count * 3;
		float range = right - left;
		float space = range / count;
		
		Color oldColor = GUI.color;
		float x = left;
		Rect rect = new Rect();
		for (int i = 0; i < count; ++i)
		{
			float value = spectraValues[i];
			float highThreshold = 100;
            if (value >= highThreshold)
            {
				rect.Set(x, top - 50, 10, 20);
                GUI.Label(rect, "*");
            }

			x += space;
		}
		GUI.color = oldColor;
	}

	void OnSpectraGUI(float top)
	{
		if (!GameOptions.debugDraw || !sDebugDisplay)
			return;

		Spectra spec = spectra[0];

		if (spec == null)
			return;

		int count = spec.spectra.len;
		float left = 10;
		float right = left + 1000;
		float range = right - left;
		// Spacing is range/150, about 6.67 pixels, while 300 bins are drawn, so marks reach about
		// 2000 pixels past left. spec.spectra must hold at least 300 entries.
		float space = range / 150;
		float factor = Mathf.Sqrt(count);
		
		Color oldColor = GUI.color;
		float x = left;
		Rect rect = new Rect();
		for (int i = 0; i < 300; ++i)
		{
			// Each bin's r is scaled by 32/65536, divided by the square root of the bin count and
			// then square-rooted. The result sets the color and lifts the mark 150 pixels per
			// unit, and values at or below 0.01 sit at top.
			float value = 32.0f * spec.spectra[i].r / 65536.0f;
			value /= factor;
			value = Mathf.Sqrt(value);
			Color color = GetSpectralColor(value);
			GUI.color = color;
			
			if (value > 0.01f) rect.Set(x, top - 150 * value, 10, 20);
			else rect.Set(x, top, 10, 20);
			
			GUI.Label(rect, "*");
			
			x += space;
		}
		GUI.color = oldColor;

		// Shows sixteenthBeatCounter plus one at that fraction of sixteen across the plot width.
		int sixteenth = Metronome.Instance.sixteenthBeatCounter + 1;
		rect.Set(left + (right - left) * (sixteenth / 16f), top + 20, 20, 20);
		GUI.Label(rect, sixteenth.ToString());
	}
};
