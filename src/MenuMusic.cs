/*
 * Plays one of three looping menu tracks and crossfades between them when the menu level changes.
 * Awake clones the template source three times, keeps the clones across scene loads and picks the
 * starting track from MusicManager. StartMusic then begins that track, and SetMenuMusicState
 * switches tracks, turning the old current track into the previous one. UpdateInternal, run from
 * Update or UpdateMusic, follows the music volume setting, adds up playback time and steps the
 * FadeTimer that raises the current track and lowers the previous one. Switching to kNone fades
 * the last track out and then reports done.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuMusic : MonoBehaviour, MusicInterface {
	
	public AudioClip level1;
	public AudioClip level2;
	public AudioClip level3;
	public int level1BeatsPerMinute = 110;
	public int level1BeatsPerMeasure = 4;
	public int level2BeatsPerMinute = 110;
	public int level2BeatsPerMeasure = 4;
	public int level3BeatsPerMinute = 110;
	public int level3BeatsPerMeasure = 4;
	
	public AudioSource templateSrc;
	
	MusicManager musicman;
	
	AudioSource level1Src;
	AudioSource level2Src;
	AudioSource level3Src;
	
	GameObject level1SrcObj;
	GameObject level2SrcObj;
	GameObject level3SrcObj;
	
	public MenuMusicState currState;
	MenuMusicState priorState;
	
	float baseVolume;
	float maxVolume;
	
	bool paused;
	
	bool fading;
	bool done;
	bool started;
	
	FadeTimer timer;
	
	float time;
	List<PlayingSource> playingSources;
	bool autoUpdate;
	
	void Awake () {
		
		baseVolume = templateSrc.volume;
		
		level1SrcObj = (GameObject)Instantiate (templateSrc.gameObject);
		level1Src = level1SrcObj.GetComponent<AudioSource> ();
		level1Src.Cue(level1);
		level1Src.loop = true;
		DontDestroyOnLoad (
			level1SrcObj);
		
		level2SrcObj = (GameObject)Instantiate (templateSrc.gameObject);
		level2Src = level2SrcObj.GetComponent<AudioSource> ();
		level2Src.Cue(level2);
		level2Src.loop = true;
		DontDestroyOnLoad (
			level2SrcObj);
		
		level3SrcObj = (GameObject)Instantiate (templateSrc.gameObject);
		level3Src = level3SrcObj.GetComponent<AudioSource> ();
		level3Src.Cue(level3);
		level3Src.loop = true;
		DontDestroyOnLoad (
			level3SrcObj);
		
		// The menu level index is cast straight to the enum, so its numbering has to line up with
		// MenuMusicState.
		currState = (MenuMusicState) MusicManager.Instance.currentMenuLevelIndex;
		
		priorState = MenuMusicState.kNone; // initially newState == curState and thus no fade is done for 
		// the first menu track
		
		int beatsPerMinute = this.beatsPerMinute ();
		
		// warn if data doesn't exist
		if ( beatsPerMinute == 0 ) {
			Debug.LogError ( "MenuMusic.Awake() - current selected memory doesn't exist" );
		}
		
		const float twoBeatsAtOneBPM = 120.0f;
		// Two beats in seconds: at 110 beats per minute the fade lasts 120 / 110, about 1.09
		// seconds.
		float fadeTime = twoBeatsAtOneBPM / beatsPerMinute;
		timer = new FadeTimer ();
		timer.start( fadeTime );
		fading = true;
		
		started = true;
		
		playingSources = new List<PlayingSource> ();
		time = 0f;
		
		musicman = MusicManager.Instance;
	}
	
	void AddPlayingSource (AudioSource src) {
		PlayingSource ps = new PlayingSource ();
		ps.src = src;
		ps.lastTime = src.time;
		playingSources.Add (ps);
	}
	
	void UpdateTimer () {
		
		// Drops leading entries that are null or no longer playing, so the head used below is a
		// live source; a paused source counts as not playing.
		while (playingSources.Count > 0 && (playingSources[0] == null || !playingSources[0].src.isPlaying)) {
			playingSources.RemoveAt(0);
		}
		
		if ( playingSources.Count == 0 )
			return;
		
		float currTime = playingSources[0].src.time;
		float lastTime = playingSources[0].lastTime;
		
		// The head source's time went backwards because its looping clip wrapped: with a 60 second
		// clip, lastTime 59.5 and currTime 0.3, it adds 0.5 + 0.3 = 0.8.
		if (currTime < lastTime) {
			time += playingSources[0].src.clip.length - lastTime + currTime;
		} else {
			time += currTime - lastTime;
		}
		
		List<int> removeList = new List<int>();
		
		for (int i = 0; i < playingSources.Count; i++) {
			if (playingSources[i].src.isPlaying) {
				playingSources[i].lastTime = playingSources[i].src.time;
			} else {
				removeList.Add(i);
			}
		}
		
		// Removing from the highest index down keeps the lower indices in removeList valid.
		for (int i = removeList.Count-1; i >= 0; i--) {
			playingSources.RemoveAt(removeList[i]);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// Once Unity's Update has run, UpdateMusic stops doing anything, so the music is not
		// advanced twice in one frame.
		autoUpdate = true;
		
		UpdateInternal ();
	}
	
	public void UpdateMusic () {
		if ( !autoUpdate ) {
			UpdateInternal ();
		}
	}
	
	private void HandleVolumeUpdate () {
		
		// check for diff volumes here
		
		float maxVolume = musicman.musicVolume * baseVolume;
		// On a change of the music volume setting both tracks keep their share of the maximum: at
		// an old max of 0.8, a volume of 0.4 becomes 0.3 under a new max of 0.6.
		if (this.maxVolume != maxVolume) {
			AudioSource src = source ();
			AudioSource previousSrc = previousSource ();
			if (src) {
				// With no old max (before StartMusic sets it, or after a mute) the track takes the new max.
				float currentPercentVolume = this.maxVolume > 0f ? src.volume / this.maxVolume : 1f;
				src.volume = currentPercentVolume * maxVolume;
			}
			
			if ( previousSrc ) {
				float currentPercentVol = this.maxVolume > 0f ? previousSrc.volume / this.maxVolume : 1f;
				previousSrc.volume = currentPercentVol * maxVolume;
			}
			
			this.maxVolume = maxVolume;
		}
	}
	
	void UpdateInternal () {
		if (paused)
			return;
		
		HandleVolumeUpdate ();
		
		UpdateTimer ();
		
		const float fps = 60f;
		// The fade advances a fixed 1/60 per call rather than by real frame time, so its length in
		// seconds holds only at 60 calls per second.
		float deltaTime = 1.0f/fps;
		
		if (fading) {
			timer.update (deltaTime);
			// When the fade ends, the current track sits at full volume and the outgoing one is
			// paused. With no current track, as after FinishMusic, the music is done.
			if (timer.ding) {
				fading = false;
				
				AudioSource src = source ();
				AudioSource previousSrc = previousSource ();
				if (src != null) {
					src.volume = this.maxVolume;
				}
				if (previousSrc != null) {
					previousSrc.Pause();
				}
				
				if (src == null)
					done = true;
			} else {
				AudioSource src = source ();
				if (src != null) {
					src.volume = this.maxVolume * timer.gain;
				}
				
				AudioSource previousSrc = previousSource ();
				if (previousSrc != null) {
					previousSrc.volume = this.maxVolume * timer.fade;
				}
			}
		}
		
	}
	
	
	// MusicInterface Methods
	public void StartMusic () {
		maxVolume = musicman.musicVolume * baseVolume;
		AudioSource src = source ();
		if (src != null && !src.isPlaying) {
			src.Play();
			AddPlayingSource(src);
		}
	}
	public void Pause () {
		// paused is set only when a source was actually playing, so Unpause will not start a track
		// that never played.
		if ( !paused ) {
			AudioSource src = source();
			AudioSource previousSrc = previousSource();
			if (src != null && src.isPlaying ) {
				src.Pause();
				paused = true;
			}
			if ( previousSrc != null && previousSrc.isPlaying ) {
				previousSrc.Pause();
				paused = true;
			}
		}
	}
	public void Unpause () {
		// After KillMusic or a finished fade-out, done blocks any resume.
		if ( paused && !done ) {
			AudioSource src = source();
			AudioSource previousSrc = previousSource();
			// Resumes what Pause stopped (not once killed): the current track, and the outgoing one while a
			// fade runs.
			if (src != null && !src.isPlaying) {
				src.Play();
				paused = false;
			}
			if ( previousSrc != null && fading ) {
				previousSrc.Play();
				paused = false;
			}
		}
	}
	
	public void FinishMusic () {
		// kNone has no source, so the current track becomes the previous one and fades out over
		// the default 120 / 110 seconds before UpdateInternal sets done.
		SetMenuMusicState (MenuMusicState.kNone);
	}
	
	public void KillMusic () {
		AudioSource src = source ();
		AudioSource previousSrc = previousSource ();
		if (src && src.isPlaying) {
			src.Stop ();
		}
		if (previousSrc && previousSrc.isPlaying) {
			previousSrc.Stop ();
		}
		done = true;
	}
	
	public void Seek (float time) {
	}
	
	public bool isDone () {
		return done;
	}
	
	public void SetMenuMusicState (MenuMusicState newState) {
		
		// The track already chosen plays on.
		if ( newState == currState )
			return;
		
		// Pausing the track from before the last switch keeps at most two tracks sounding during a
		// crossfade.
		AudioSource previousSrc = previousSource ();
		if ( previousSrc != null && previousSrc.isPlaying )
			previousSrc.Pause();
		
		priorState = currState;
		currState = newState;
		
		// Start fade in of current track
		const float defaultFadeDuration = 120.0f/110.0f;
		float fadeTime = defaultFadeDuration;
		AudioSource src = source ();
		if (src != null) {
			// The incoming track starts at zero volume so the fade can raise it; after an earlier
			// Pause, Play resumes where it stopped.
			src.volume = 0f;
			src.Play ();
			AddPlayingSource(src);
			
			const float twoBeatsAtOneBPM = 120.0f;
			fadeTime = twoBeatsAtOneBPM / beatsPerMinute();
		}
		
		timer.start (fadeTime);
		fading = true;
	}
	
	public int beatsPerMinute () {
		switch (currState) {
		case MenuMusicState.kLevel1:
			return level1BeatsPerMinute;
		case MenuMusicState.kLevel2:
			return level2BeatsPerMinute;
		case MenuMusicState.kLevel3:
			return level3BeatsPerMinute;
		default:
			return 0;
		}
	}
	
	public AudioSource source () {
		switch (currState) {
		case MenuMusicState.kLevel1:
			return level1Src;
		case MenuMusicState.kLevel2:
			return level2Src;
		case MenuMusicState.kLevel3:
			return level3Src;
		default:
			return null;
		}
	}
	
	public AudioSource previousSource () {
		switch (priorState) {
		case MenuMusicState.kLevel1:
			return level1Src;
		case MenuMusicState.kLevel2:
			return level2Src;
		case MenuMusicState.kLevel3:
			return level3Src;
		default:
			return null;
		}
	}
	
	public int beatsPerMeasure () {
		switch (currState) {
		case MenuMusicState.kLevel1:
			return level1BeatsPerMeasure;
		case MenuMusicState.kLevel2:
			return level2BeatsPerMeasure;
		case MenuMusicState.kLevel3:
			return level3BeatsPerMeasure;
		default:
			return 0;
		}
	}
	
	public void SetLooping(bool looping)
	{
		// do nothing
	}
	
	public void OnDestroy () {
		// The clones outlive scene loads, so they are destroyed here along with their owner.
		if ( level1SrcObj != null ) {
			GameObject.Destroy ( level1SrcObj );
			level1SrcObj = null;
		}
		if ( level2SrcObj != null ) {
			GameObject.Destroy ( level2SrcObj );
			level2SrcObj = null;
		}
		if ( level3SrcObj != null ) {
			GameObject.Destroy ( level3SrcObj );
			level3SrcObj = null;
		}
	}
	
	public float timePlayed () {
		return time;
	}
}
