using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Adaptive music built from two grids of looping clips: each basic channel plays at most one row
/// at a time chosen by currentRow, and each additive channel joins only once unlocked. Row changes
/// are deferred to the next metronome beat and crossfaded.
/// </summary>
public class MusicObject : MonoBehaviour, MusicInterface {
	public string trackname;
	// Number of basic channels (columns in matrix)
	public int numBasic = 2;
	// Number of additive channels (rows in matrix)
	public int numAdditive = 4;
	// Depth of basic channels (maximum rows in matrix)
	public int channelDepth = 5;
	[SerializeField]
	public MusicMatrix basicMatrix = new MusicMatrix();
	[SerializeField]
	public MusicMatrix additiveMatrix = new MusicMatrix();
	public GameObject audioSourceTemplate;
	public int mBeatsPerMinute = 110;
	public int mBeatsPerMeasure = 4;
	// Object that tracks the metronomic beats
	private Metronome metronome;
	// Object that tracks track-relative time and manages active clips
	private SystemTimer timer;
	private MusicManager musicman;
	/// <summary>
	/// Indexed by additive channel; sized to numAdditive in Awake, so numAdditive must not be less
	/// than additiveMatrix.Length or the row update indexes past the end.
	/// </summary>
	private bool[] additivesPlaying;  // Set to true as more elements in the music object are unlocked
	private int currentRow;           // The current row (basic objects)
	private bool _active;              // True while the level's music is being played
	private bool done;				  // True after the Music Manager class has released this music object
	/// <summary>
	/// Constructed with a negative duration so it is not ringing before StartMusic or FinishMusic
	/// starts it.
	/// </summary>
	private FadeTimer macroFade = new FadeTimer(-1f);  // Fader used for level start and fini fades.
	/// <summary>
	/// 1 while fading in, -1 while fading out, 0 once a fade-in has finished and been handled in
	/// UpdateInternal; a finished fade-out stays -1, so the sources stay silent.
	/// </summary>
	private int macroDir;			  // The direction of the macrofade - we can be both, starting to fade, and starting to end.
	private bool awakened;
	private bool started;             // True after StartMusic() has been called
	private float time;				  // track-relative timer

	// The Quantizer ensures that, while we are changing rows and are actively playing
	// music from a column that processes from time 0 (i.e. calling advanceMusic() while changing
	// rows to live around the row boundaries), the synchronization of the center rows is
	// preserved, if they share the same track length, yet not distorting the left
	// and right sides which depend on the advancement mechanic.
	private FadeTimer quantizer = new FadeTimer(-1f);  // Changes to active clips should be delayed until the next beat if necessary

	// Keeping track of which sources are currently playing so we can keep track of time across clip seams
	private List<PlayingSource> playingSources;
	public bool paused;
	private bool autoUpdate;

	public int beatsPerMinute() { return mBeatsPerMinute; }
	public int beatsPerMeasure() { return mBeatsPerMeasure; }

	public bool isDone() { return done; }
	public bool isActive() { return _active; }
	
	/// <summary>
	/// Returns null when the channel has no active row, which is the state after Awake until
	/// StartMusic or a row update picks one.
	/// </summary>
	public AudioClip getActiveBasicClip(int channel)
	{
		int index = basicMatrix[channel].activeIndex;
		if (index == -1)
		{
			return null;
		}
		
		return basicMatrix[channel][index].clip;
	}
	
	public AudioClip getActiveAdditiveClip(int channel)
	{
		int index = additiveMatrix[channel].activeIndex;
		if (index == -1)
		{
			return null;
		}
		
		return additiveMatrix[channel][index].clip;
	}
	
	/// <summary>
	/// Returns 0 rather than a volume when no row is active; otherwise this is the live source
	/// volume, including fades and the music volume setting.
	/// </summary>
	public float getActiveBasicClipVolume(int channel)
	{
		int index = basicMatrix[channel].activeIndex;
		if (index == -1) {
			return 0;
		}
		AudioSource src = basicMatrix[channel][index].src;
		return src.volume;
	}
	
	public float getActiveAdditiveClipVolume(int channel)
	{
		int index = additiveMatrix[channel].activeIndex;
		if (index == -1) {
			return 0;
		}
		AudioSource src = additiveMatrix[channel][index].src;
		return src.volume;
	}

	public void Awake() {
		// I don't like how this is set up, really should be per clip
		float barLength = 120.0f / mBeatsPerMinute;
		for (int k = 0; k < basicMatrix.Length; k++) {
			basicMatrix[k].activeIndex = -1;
			for (int d = 0; d < basicMatrix[k].Length; d++) {
				AudioClip clip = basicMatrix[k][d].clip;
				if (clip != null) {
					// Every cell that has a clip gets its own AudioSource object that survives
					// scene loads; OnDestroy is the only place these objects are destroyed.
					GameObject go = (GameObject)Instantiate(audioSourceTemplate);
					DontDestroyOnLoad(go);
					AudioSource sor = go.GetComponent<AudioSource>();
					basicMatrix[k][d].src = sor;
					basicMatrix[k][d].obj = go;
					// The template's volume becomes the cell's base level, which is later scaled
					// by the manager's music volume.
					basicMatrix[k][d].baseVolume = sor.volume;
					basicMatrix[k][d].fade = new FadeTimer(barLength);
					AudioExtensions.Cue(sor, clip);
				}
				else {
					// Cells without a clip get no source or fader; later loops skip them by
					// checking src for null before touching fade.
					basicMatrix[k][d].baseVolume = 0f;
				}
			}
		}
		
		for (int k = 0; k < additiveMatrix.Length; k++) {
			additiveMatrix[k].activeIndex = -1;
			for (int d = 0; d < additiveMatrix[k].Length; d++) {
				AudioClip clip = additiveMatrix[k][d].clip;
				if (clip != null) {
					GameObject go = (GameObject)Instantiate(audioSourceTemplate);
					DontDestroyOnLoad(go);
					AudioSource sor = go.GetComponent<AudioSource>();
					additiveMatrix[k][d].src = sor;
					additiveMatrix[k][d].obj = go;
					additiveMatrix[k][d].baseVolume = sor.volume;
					additiveMatrix[k][d].fade = new FadeTimer(barLength);
					AudioExtensions.Cue(sor, clip);
				}
				else {
					additiveMatrix[k][d].baseVolume = 0f;
				}
			}
		}

		quantizer.duration = -1f; // stop quantizer
		timer = new SystemTimer();
		additivesPlaying = new bool[numAdditive];
		started = false;
		// The manager singleton is read here, so MusicManager.Instance must exist before this
		// component wakes.
		musicman = MusicManager.Instance;
	}

	/// <summary>
	/// Resets track time and the list of sources used to measure it; called again on every
	/// StartMusic.
	/// </summary>
	private void SetupTimer()
	{
		metronome = Metronome.Instance;
		metronome.Initialize(beatsPerMinute(), beatsPerMeasure());

		timer = new SystemTimer ();
		playingSources = new List<PlayingSource> ();
		time = 0;
	}

	private void AddPlayingSource(AudioSource src)
	{
		PlayingSource playing = new PlayingSource ();
		playing.src = src;
		playing.lastTime = src.time;
		playingSources.Add (playing);
	}

	/// <summary>
	/// Advances the track-relative time using the first still-playing source's playhead, so the
	/// count continues across loop seams. Returns the frame delta from the SystemTimer, not the
	/// playhead delta.
	/// </summary>
	private float UpdateTimer()
	{
		// Remove old or expired sources
		while (playingSources.Count > 0 && 
		       (playingSources [0] == null || !playingSources [0].src.isPlaying)) {
			playingSources.RemoveAt (0);
		}
		if (playingSources.Count == 0) {
			return 0;
		}

		float currentTime = playingSources [0].src.time;
		float lastTime = playingSources [0].lastTime;
		// A playhead that moved backwards has wrapped. Example: clip 8 s long, last 7.9 s, now 0.2
		// s gives 8 - 7.9 + 0.2 = 0.3 s elapsed.
		if (currentTime < lastTime) {
			// Looped clip
			time += playingSources [0].src.clip.length - lastTime + currentTime;
		} else {
			time += currentTime - lastTime;
		}

		// Sources removed in reverse index order so earlier removals do not shift later indices.
		List<int> sourcesToRemove = new List<int> ();
		for (int i = 0; i < playingSources.Count; i++) {
			if (playingSources [i].src.isPlaying) {
				playingSources [i].lastTime = playingSources [i].src.time;
			} else {
				sourcesToRemove.Add (i);
			}
		}
		for (int i = sourcesToRemove.Count - 1; i >= 0; i--) {
			playingSources.RemoveAt (sourcesToRemove [i]);
		}
		return timer.Update();
	}

	/// <summary>
	/// Starts row 0 of every basic channel at full scaled volume; the macro fade, not the source
	/// volume, produces the fade-in.
	/// </summary>
	public void StartMusic()
	{
		_active = true;  // Mark as ON for the entire track
		done = false;
		started = true;
		SetupTimer();
		for (int i = 0; i < basicMatrix.Length; i++) {
			AudioSource src = basicMatrix[i][0].src;
			if (src != null && src.clip != null) {
				basicMatrix[i][0].maxVolume = basicMatrix[i][0].baseVolume * musicman.musicVolume;
				src.volume = basicMatrix[i][0].maxVolume;
				src.Play ();
				basicMatrix[i].activeIndex = 0;
				AddPlayingSource(src);
			}
		}
		// Fade-in over 120 / BPM seconds; UpdateMatrices scales all sources by macroFade.gain
		// until it rings.
		macroDir = 1;
		float barLength = 120.0f / mBeatsPerMinute;       // one beatmapper "BAR" in seconds
		macroFade.start(barLength);
	}
	
	/// <summary>
	/// Only the active row of each channel is paused; sources still fading out on other rows keep
	/// playing.
	/// </summary>
	public void Pause()
	{
		// Pause playing matrices
		for (int i = 0; i < basicMatrix.Length; i++)
		{
			int activeIndex = basicMatrix[i].activeIndex;
			if (activeIndex < 0) {
				continue;
			}
			AudioSource src = basicMatrix[i][activeIndex].src;
			if (src != null && src.clip != null)
			{
				src.Pause ();
			}
		}
		
		for (int i = 0; i < additiveMatrix.Length; i++)
		{
			int activeIndex = additiveMatrix[i].activeIndex;
			if (activeIndex < 0) {
				continue;
			}
			AudioSource src = additiveMatrix[i][activeIndex].src;
			if (src != null && src.clip != null)
			{
				src.Pause ();
			}
		}

		timer.Pause();
		paused = true;
	}

	/// <summary>
	/// Does nothing once FinishMusic or KillMusic has cleared _active, so finished music cannot be
	/// resumed.
	/// </summary>
	public void Unpause() 
	{
		// Play paused matrices
		if (!_active)
		{
			return;
		}

		for (int i =0; i < basicMatrix.Length; i++)
		{
			int activeIndex = basicMatrix[i].activeIndex;
			if (activeIndex < 0) {
				continue;
			}
			AudioSource src = basicMatrix[i][activeIndex].src;
			if (src != null && src.clip != null)
			{
				src.Play ();
			}
		}
		
		for (int i = 0; i < additiveMatrix.Length; i++)
		{
			int activeIndex = additiveMatrix[i].activeIndex;
			if (activeIndex < 0) {
				continue;
			}
			AudioSource src = additiveMatrix[i][activeIndex].src;
			if (src != null && src.clip != null)
			{
				src.Play ();
			}
		}

		timer.Unpause();
		paused = false;
	}

	/// <summary>
	/// Each active source is placed at the same offset modulo its own clip length, so clips of
	/// different lengths stay aligned to one shared time.
	/// </summary>
	public void Seek(float time)
	{
		// Seek to clip-relative time in playing matrices

		for (int i = 0; i < basicMatrix.Length; i++)
		{
			int activeIndex = basicMatrix[i].activeIndex;
			if (activeIndex < 0) {
				continue;
			}
			AudioSource src = basicMatrix[i][activeIndex].src;
			if (src != null && src.clip != null)
			{
				AudioClip clip = src.clip;
				float wrappedTime = time % clip.length;
				src.time = wrappedTime;
			}
		}
		
		for (int i = 0; i < additiveMatrix.Length; i++)
		{
			int activeIndex = additiveMatrix[i].activeIndex;
			if (activeIndex < 0) {
				continue;
			}
			AudioSource src = additiveMatrix[i][activeIndex].src;
			if (src != null && src.clip != null)
			{
				AudioClip clip = src.clip;
				float wrappedTime = time % clip.length;
				src.time = wrappedTime;
			}
		}
	}

	/// <summary>
	/// Starts the fade-out; UpdateInternal sets done once it completes. Calling this again after
	/// the first call has no effect.
	/// </summary>
	public void FinishMusic()
	{
		// Trigger Macro Fade Out
		if (_active == false) {return;}
		_active = false;
		macroDir = -1;
		float barLength = 120.0f / mBeatsPerMinute;       // one beatmapper "BAR" in seconds
		macroFade.start(barLength);
	}
	
	/// <summary>
	/// Stops every source at once without a fade and without setting done.
	/// </summary>
	public void KillMusic()
	{
		// Stop All Sources and Deactivate
		for (int k = 0; k < basicMatrix.Length; k++) {
			for (int b = 0; b < basicMatrix[k].Length; b++) {
				AudioSource a = basicMatrix[k][b].src;
				if(a != null) {
					a.Stop();
				}
			}
		}
		
		for (int k = 0; k < additiveMatrix.Length; k++) {
			for (int b = 0; b < additiveMatrix[k].Length; b++) {
				AudioSource a = additiveMatrix[k][b].src;
				if(a != null) {
					a.Stop();
				}
			}
		}
		_active = false;
	}

	/// <summary>
	/// Rescales the current volume by newMax / oldMax so a fade in progress keeps its relative
	/// level when the music volume changes. Example: volume 0.3 at max 0.6 becomes 0.25 at max 0.5.
	/// </summary>
	private void HandleVolumeUpdate(AudioSource src, float oldMax, float newMax) {
		if (oldMax != newMax) {
			float curDist = oldMax > 0f ? (src.volume / oldMax) : 1f;
			src.volume = curDist * newMax;
		}
	}

	/// <summary>
	/// Advances every fader by dt, then recomputes each playing source as fader curve times the
	/// macro fade times the cell's maxVolume.
	/// </summary>
	private void UpdateMatrices(float dt) {
		macroFade.update (dt);
		for (int k = 0; k < basicMatrix.Length; k++) {
			for (int d = 0; d < basicMatrix[k].Length; d++) {
				AudioSource src = basicMatrix[k][d].src;
				if(src != null) {
					basicMatrix[k][d].fade.update(dt);
				}
			}
		}
		for (int k = 0; k < additiveMatrix.Length; k++) {
			for (int d = 0; d < additiveMatrix[k].Length; d++) {
				AudioSource src = additiveMatrix[k][d].src;
				if(src != null) {
					additiveMatrix[k][d].fade.update(dt);
				}
			}
		}

		// update levels
		float macro = 1f;
		// While the macro fade runs, all channels share its curve; after a finished fade-out they
		// stay silent.
		if (!macroFade.ding) {
			if(macroDir < 0) macro *= macroFade.fade;
			else if(macroDir > 0) macro *= macroFade.gain;
			else Debug.LogError("MusicObject.UpdateChannels() : Macro Fader & accounting variables out of sync");
		}
		else if(macroDir < 0) {
			macro = 0;
		}
		for (int b = 0; b < basicMatrix.Length; b++) {
			for (int r = 0; r < basicMatrix[b].Length; r++) {
				float prevMaxVolume = basicMatrix[b][r].maxVolume;
				float maxVolume = basicMatrix [b][r].baseVolume * musicman.musicVolume;
				AudioSource src = basicMatrix[b][r].src;
				if (src == null) {
					continue;
				}

				HandleVolumeUpdate(src, prevMaxVolume, maxVolume);
				basicMatrix[b][r].maxVolume = maxVolume;

				if (src.isPlaying) {
					float fade = 0f;
					// The active row follows the fade-in curve; every other row that is still
					// playing follows the fade-out curve.
					if (basicMatrix [b].activeIndex == r) {
						fade = basicMatrix [b] [r].fade.gain;
					} else {
						fade = basicMatrix [b] [r].fade.fade;
					}
					src.volume = fade * macro * basicMatrix [b] [r].maxVolume;
				}
			}
		}
		for (int a = 0; a < additiveMatrix.Length; a++) {
			for (int r = 0; r < additiveMatrix[a].Length; r++) {
				float prevMaxVolume = additiveMatrix[a][r].maxVolume;
				float maxVolume = additiveMatrix [a][r].baseVolume * musicman.musicVolume;
				AudioSource src = additiveMatrix[a][r].src;
				if (src == null) {
					continue;
				}

				HandleVolumeUpdate(src, prevMaxVolume, maxVolume);
				additiveMatrix[a][r].maxVolume = maxVolume;

				if (src.isPlaying) {
					float fade = 0f;
					if (additiveMatrix [a].activeIndex == r) {
						fade = additiveMatrix [a] [r].fade.gain;
					} else {
						fade = additiveMatrix [a] [r].fade.fade;
					}
					src.volume = fade * macro * additiveMatrix [a] [r].maxVolume;
				}
			}
		}
	}

	private void OnDestroy() {
		Debug.Log ("Music Object: destruction!");
		// make sure to stop and destroy all AudioSource objects
		for (int b = 0; b < basicMatrix.Length; b++)
		{
			for (int r = 0; r < basicMatrix[b].Length; r++)
			{
				if (basicMatrix [b][r].obj != null)
				{
					Destroy (basicMatrix [b][r].obj);
				}
				basicMatrix [b][r].obj = null;
				basicMatrix [b][r].src = null;
			}
		}
		for (int a = 0; a < additiveMatrix.Length; a++)
		{
			for (int r = 0; r < additiveMatrix[a].Length; r++)
			{
				if (additiveMatrix [a][r].obj != null)
				{
					Destroy (additiveMatrix [a][r].obj);
				}
				additiveMatrix [a][r].obj = null;
				additiveMatrix [a][r].src = null;
			}
		}
	}

	/// <summary>
	/// Once Unity calls Update, autoUpdate stays true and UpdateMusic calls are ignored, so music
	/// is never advanced twice in one frame.
	/// </summary>
	void Update()
	{
		// Catch case where the singleton manager isn't used to update music
		autoUpdate = true;
		UpdateInternal();
	}

	public void UpdateMusic() {
		if (autoUpdate) {
			return;
		}

		UpdateInternal();
	}

	/// <summary>
	/// The finished macro fade is handled before the pause check so done can still be set while
	/// paused.
	/// </summary>
	private void UpdateInternal()
	{
		if (!started) {
			return;
		}

		// Music stop ding
		if (macroDir != 0 && macroFade.ding) {
			if(!_active && macroDir < 0) {
				done = true;
			}
			else {
				macroDir = 0;
			}
		}
		
		if (paused)
		{
			return;
		}

		// Update active AudioSources
		float dt = UpdateTimer ();

		// Update clip and mix fade timers
		UpdateMatrices(dt);

		// Are we waiting on a beat to update playing music?
		if (quantizer.duration >= 0f) {
			// Is it time yet, though?
			if (quantizer.ding) {
				updateToDesiredRow();
				// stop quantizing
				quantizer.duration = -1f;
			}
			else {
				quantizer.update(dt);
			}
		}
	}

	/// <summary>
	/// Waits the metronome's time until the next beat; further requests during the wait are merged
	/// into the pending change.
	/// </summary>
	private void cueQuantizer()
	{
		// Only cue a new delay if one isn't pending
		if (quantizer.duration < 0) {
			float duration = metronome.timeTilBeat;
			quantizer.start(duration);
		}
	}
	
	/// <summary>
	/// For each channel, the highest row at or below currentRow that has a source becomes active
	/// and fades in; rows above it and below it fade out. Rows at or above channelDepth are
	/// ignored.
	/// </summary>
	private void updateToDesiredRow()
	{
		// One sixtieth of a beat: at 110 BPM about 9 ms, much shorter than the two-beat fader
		// length set in Awake.
		float fadeTime = 1f / mBeatsPerMinute;
		for(int wide = 0; wide < basicMatrix.Length; wide++)
		{
			int high = basicMatrix[wide].Length - 1;
			for(; high > currentRow; high--)
			{
				// Check if we are beyond channelDepth
				if(high >= channelDepth) {
					continue;
				}
				// Fade all playing above current target to null
				AudioSource src = basicMatrix[wide][high].src;
				FadeTimer fader = basicMatrix[wide][high].fade;
				// Only faders that have finished are restarted, so a fade already in progress is
				// not reset.
				if(src != null && src.isPlaying && fader.ding)
				{
					fader.start(fadeTime);
				}
			}
			high = currentRow;
			for(; high >= 0; high--)
			{
				if(high >= channelDepth) {
					continue;
				}
				AudioSource src = basicMatrix[wide][high].src;
				AudioClip clip = basicMatrix[wide][high].clip;
				FadeTimer fader = basicMatrix[wide][high].fade;
				if(src != null)
				{
					// Clip found, see if it's playing.
					if(!src.isPlaying)
					{
						// Not playing, so let's start it and fade it in
						fader.start(fadeTime);
						basicMatrix[wide].activeIndex = high;
						src.volume = basicMatrix[wide][high].maxVolume;
						Debug.Log ("Playing " + src.clip.name);
						// A newly started clip joins at the shared elapsed time modulo its length,
						// to stay in step with clips already playing.
						float wrappedTime = timer.elapsedTime % clip.length;
						src.time = wrappedTime;
						src.Play();
						AddPlayingSource(src);
						// with a source that is playing, we stop iterating currently
					}
					else if(basicMatrix[wide].activeIndex != high)
					{
						// Still playing from an earlier row, faded out: it fades back in as the active row.
						fader.start(fadeTime);
						basicMatrix[wide].activeIndex = high;
					}
					// The first cell with a source ends the search whether or not it was already
					// playing.
					break;
				}
				else if(clip != null) break;
			}
			for(high--; high >= 0; high--)
			{
				AudioSource src = basicMatrix[wide][high].src;
				AudioClip clip = basicMatrix[wide][high].clip;
				FadeTimer fader = basicMatrix[wide][high].fade;
				if(src != null && src.isPlaying && fader.ding)
				{
					// Playing and not top priority
					// so fade out
					fader.start(fadeTime);
				}
			}
		}

		for(int high = 0; high < additiveMatrix.Length; high++)
		{
			// If the additive channel is supposed to be playing, post-check the rows
			if(!additivesPlaying[high]) {
				additiveMatrix[high].activeIndex = -1;
				continue;
			}
				int wide = additiveMatrix[high].Length - 1;
				for(; wide > currentRow; wide--)
				{
					// Check if we are beyond channelDepth
					if(wide >= channelDepth) {
						continue;
					}
					// Fade all playing above current target to null
					AudioSource src = additiveMatrix[high][wide].src;
					FadeTimer fader = additiveMatrix[high][wide].fade;
					if(src != null && src.isPlaying && fader.ding)
					{
						fader.start(fadeTime);
					}
				}
				wide = currentRow;
				for(; wide >= 0; wide--)
				{
					if(wide >= channelDepth) {
						continue;
					}
					AudioSource src = additiveMatrix[high][wide].src;
					AudioClip clip = additiveMatrix[high][wide].clip;
					FadeTimer fader = additiveMatrix[high][wide].fade;
					if(src != null)
					{
						// Clip found, see if it's playing.
						if(!src.isPlaying)
						{
							// Not playing, so let's start it and fade it in
							fader.start(fadeTime);
							additiveMatrix[high].activeIndex = wide;
							src.volume = additiveMatrix[high][wide].maxVolume;
							Debug.Log ("Playing " + src.clip.name);
							float wrappedTime = timer.elapsedTime % clip.length;
							src.time = wrappedTime;
							src.Play();
							AddPlayingSource(src);
							// with a source that is playing, we stop iterating currently
						}
						else if(additiveMatrix[high].activeIndex != wide)
						{
							fader.start(fadeTime);
							additiveMatrix[high].activeIndex = wide;
						}
						break;
					}
					else if(clip != null) break;
				}
				for(wide--; wide >= 0; wide--)
				{
					AudioSource src = additiveMatrix[high][wide].src;
					AudioClip clip = additiveMatrix[high][wide].clip;
					FadeTimer fader = additiveMatrix[high][wide].fade;
					if(src != null && src.isPlaying && fader.ding)
					{
						// Playing and not top priority
						// so fade out
						fader.start(fadeTime);
					}
				}

		}
	}

	public void unlockChannel(int ch)
	{
		// Only cue if we were disabled - first call has this effect
		if (additivesPlaying [ch] == false) {
			additivesPlaying [ch] = true;
			cueQuantizer ();
		}
	}

	/// <summary>
	/// Unlocking with advance raises the row by one on top of enabling the layer; a repeat call for
	/// the same channel does nothing.
	/// </summary>
	public void unlockChannelAndAdvance(int ch)
	{
		// Only cue if we were disabled - first call has this effect
		if (additivesPlaying [ch] == false) {
			additivesPlaying [ch] = true;
			currentRow++;
			cueQuantizer ();
		}
	}

	public void advanceMusic()
	{
		// The row may reach channelDepth itself. At that value every row below channelDepth is
		// searched downwards from the top.
		if(currentRow < channelDepth) {
			currentRow++;
			cueQuantizer();
		}
	}

	public void declineMusic()
	{
		if(currentRow > 0) {
			currentRow--;
			cueQuantizer();
		}
	}

	public void setRow(int row)
	{
		// Only rows 0 to 4 are accepted, regardless of channelDepth.
		if (row >= 0 && row < 5) {
			currentRow = row;
			cueQuantizer();
		}
	}

	public float timePlayed() {
		return time;
	}

	public int currentLevel {
		get {
			return currentRow;
		}
	}

	// inspector edit handling

	public void OnValidate()
	{

	}

	/// <summary>
	/// Shifts later channels down by one and shrinks the array; the removed channel's audio objects
	/// are not destroyed here.
	/// </summary>
	private void DeleteChannelFromMatrix(ref MusicMatrix mat, int index)
	{
		MusicChannel chn = mat[index];
		int end = mat.Length;
		for(int k = index; k < end-1; k++) {
			mat[k] = mat[k+1];
		}
		System.Array.Resize<MusicChannel>(ref mat.matrix, end-1);
	}

	public void DeleteBasicChannel(int index)
	{
		DeleteChannelFromMatrix(ref basicMatrix, index);
		numBasic = basicMatrix.Length;
	}

	public void DeleteAdditiveChannel(int index)
	{
		DeleteChannelFromMatrix(ref additiveMatrix, index);
		numAdditive = additiveMatrix.Length;
	}

	/// <summary>
	/// Growing fills new slots with empty channels of the given depth; shrinking drops the channels
	/// at the end.
	/// </summary>
	private void ResizeMatrix(ref MusicMatrix matrix, int resize, int depth)
	{
		int end = matrix.Length;
		if(end < resize) {
			System.Array.Resize<MusicChannel>(ref matrix.matrix, resize);
			for(int k = end; k < resize; k++) {
				matrix[k] = new MusicChannel(depth);
			}
		}
		else {
			System.Array.Resize<MusicChannel>(ref matrix.matrix, resize);
		}
	}

	public int numBasicChannels {
		get { return numBasic; }
		set { 
			numBasic = value;
			if(basicMatrix.Length != numBasic) {
				ResizeMatrix(ref basicMatrix, value, channelDepth);
			}
		}
	}

	public int numAdditiveChannels {
		get { return numAdditive; }
		set { 
			numAdditive = value;
			if(additiveMatrix.Length != numAdditive) {
				ResizeMatrix(ref additiveMatrix, value, channelDepth);
			}
		}
	}
}
