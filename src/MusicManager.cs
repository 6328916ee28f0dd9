/*
 * Loads background music from asset bundles and switches between tracks, holding up to three music
 * sets: cued (loading), current (playing) and former (ending). CueMusic maps a MusicChoice to a
 * bundle file set in the inspector, opens that bundle from streaming assets and starts an async
 * asset load into cued. SetCurrentMusic, optionally preceded by SetCurrentBPM, instantiates the
 * cued object, kills any former set, demotes current to former with FinishMusic and starts the
 * cued set as current. Update drives current and former every frame and fully unloads former once
 * its interface reports done. When an enabled MusicAnalyzer sits on the same object, each
 * Metronome 32nd-beat callback starts an analysis coroutine on the current track.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MusicEmitter {
	public AudioSource src;
	public AudioClip clip;

	public GameObject obj;
	public FadeTimer fade;

	public float maxVolume;
	public float baseVolume;

	public MusicEmitter() { }
}

/// <summary>
/// Wraps an emitter array in a serializable class so MusicMatrix can hold an array of these, since
/// Unity's serializer does not handle arrays of arrays directly.
/// </summary>
[System.Serializable]
public class MusicChannel {
	[SerializeField]
	public MusicEmitter[] channel;



	/// <summary>
	/// Starts at -1 and nothing in this class changes it.
	/// </summary>
	public int activeIndex = -1; //made public for debugging
	
	public MusicChannel() {
		// An empty array rather than null, so Length reads 0 instead of throwing.
		channel = new MusicEmitter[0];
	}
	
	public MusicChannel(int depth) {
		// Slots are null until assigned through the indexer.
		channel = new MusicEmitter[depth];
	}

	public MusicChannel(MusicEmitter[] arr) {
		// Keeps the caller's array itself, so writes through the indexer are seen by the caller
		// too.
		channel = arr;
	}

	public MusicEmitter this[int index] {
		get {return channel[index];}
		set {channel[index] = value;}
	}

	public int Length {
		get {return channel.Length;}
	}

	/// <summary>
	/// Hands out the inner array itself; converting a null MusicChannel throws a
	/// NullReferenceException.
	/// </summary>
	public static implicit operator MusicEmitter[](MusicChannel mus) {
		return mus.channel;
	}

}

[System.Serializable]
public class MusicMatrix {
	[SerializeField]
	public MusicChannel[] matrix;

	public MusicMatrix() {
		matrix = new MusicChannel[0];
	}

	/// <summary>
	/// For example, MusicMatrix(3, 4) builds 3 channels, each with 4 null emitter slots.
	/// </summary>
	public MusicMatrix(int length, int depth) {
		matrix = new MusicChannel[length];
		for (int c = 0; c < matrix.Length; c++) {
			matrix[c] = new MusicChannel(depth);
		}
	}

	public MusicMatrix(MusicChannel[] arr) {
		matrix = arr;
	}

	public MusicChannel this[int index] {
		get {return matrix[index];}
		set {matrix[index] = value;}
	}

	public int Length {
		get {return matrix.Length;}
	}

	public static implicit operator MusicChannel[](MusicMatrix mat) {
		return mat.matrix;
	}
}

public class PlayingSource {

	public AudioSource src;
	public float lastTime;

	public PlayingSource() {}
}

public class MusicManager : MonoBehaviour
{
	// for setting up in the Unity editor:

	[SerializeField] public FileBundleEntry menuMusicFile;
	[SerializeField] public FileBundleEntry introMusicFile;
	[SerializeField] public FileBundleEntry finaleMusicFile;
	[SerializeField] public FileBundleEntry creditsMusicFile;
	[SerializeField] public FileBundleEntry calibrationMusicFile;
	
	[SerializeField] public LevelMusic level1Music = new LevelMusic();
	[SerializeField] public LevelMusic level2Music = new LevelMusic();
	[SerializeField] public LevelMusic level3Music = new LevelMusic();
	[SerializeField] public LevelMusic level4Music = new LevelMusic();

	/// <summary>
	/// Set by CueMenuMusic just before the menu music is cued.
	/// </summary>
	[HideInInspector] public int currentMenuLevelIndex = 1;

	//music analyzer
	private MusicAnalyzer musicAnalyzer;

	// singleton
	private MusicManager() {}
	/// <summary>
	/// Assigned only by CreateSingletonIfNecessary and cleared in OnDestroy.
	/// </summary>
	private static MusicManager sInstance = null;

	// instance
	public MusicSet current = null;
	/// <summary>
	/// The set that was current before the last switch; it keeps updating until its interface
	/// reports done, then Update unloads it.
	/// </summary>
	public MusicSet former = null;

	public float baseVolume = 1f;

	/// <summary>
	/// Filled by CueMusic and consumed by SetCurrentMusic, which moves it into current and sets
	/// this back to null.
	/// </summary>
	public MusicSet _cued = null;
	public MusicSet cued {get {return _cued;} set {_cued = value;}}
	
	private MasterVolume master;

	// memory cache
	private List<MusicSet> mCache;
	private int cacheSize {get {return 4;}}

	/// <summary>
	/// The getter scales the stored base by the master volume, for example 0.5 × 0.8 = 0.4, while
	/// the setter stores only the base. Reading this before SingletonStart has set master throws.
	/// </summary>
	public float musicVolume {
		get {
			return master.volume * baseVolume;
		}
		set {
			baseVolume = value;
		}
	}

	//left over from the song manager
	public class MusicSet
	{
		public MusicChoice choice;
		public AssetBundle bundle;
		public AssetBundleRequest request;
		public GameObject obj;
		public MusicInterface iface;
		
		/// <summary>
		/// The async asset load starts at once; obj and iface stay null until Load is called.
		/// </summary>
		public MusicSet(MusicChoice choice, AssetBundle bundle, string item)
		{
			// Only logs; the request is still issued.
			if (GameManager.Instance.isLoadingScene) {
				Debug.LogError("loading music after scene!  this won't work; only 1 async request at a time");
			}
			
			this.choice = choice;
			this.bundle = bundle;
			this.request = bundle.LoadAssetAsync(item);
			this.obj = null;
			this.iface = null;
		}
		
		public bool isDone {
			get {return (iface == null || iface.isDone());}
		}
		
		/// <summary>
		/// Also true after Load, which clears the request.
		/// </summary>
		public bool isReady {	// done loading?
			get {return (request == null || request.isDone);}
		}
		
		/// <summary>
		/// Accessing request.asset before the request finishes makes Unity finish the load
		/// synchronously, so wasReady records whether the load had already finished, for the log.
		/// </summary>
		public void Load()
		{
			bool wasReady = isReady;
			
			SystemTimer timer = new SystemTimer();
			obj = Instantiate(request.asset) as GameObject;
			float elapsed = timer.elapsedTime;
			
			DontDestroyOnLoad(obj);
			
			Debug.Log("MusicManager: finished load of " + choice + ", elapsed " + elapsed + " sec, was ready? " + wasReady);
			
			// Passing false frees the bundle's own data but keeps the instantiated object alive;
			// clearing request makes isReady true from here on.
			bundle.Unload (false);
			request = null;
			
			MusicObject musicObject = obj.GetComponent<MusicObject>();
			ThreePartMusic threePartMusic = obj.GetComponent<ThreePartMusic>();
			SimpleMusic simpleMusic = obj.GetComponent<SimpleMusic>();
			MenuMusic menuMusic = obj.GetComponent<MenuMusic>();
			
			// The first matching component wins, in this order, if the object carries more than
			// one.
			if (musicObject != null) {
				iface = musicObject;
			} else if (threePartMusic != null) {
				iface = threePartMusic;
			} else if (simpleMusic != null) {
				iface = simpleMusic;
			} else if (menuMusic != null) {
				iface = menuMusic;
			}
			
			if (iface == null) {
				Debug.LogWarning("MusicManager.Load(): game object \"" + obj.name + "\" doesn't have a music interface");
				// Without an interface the metronome falls back to 110 beats per minute, 4 beats
				// per measure.
				Metronome.Instance.Initialize(110, 4);
			} else {
				Metronome.Instance.Initialize(iface.beatsPerMinute(), iface.beatsPerMeasure());
			}
		}
		
		/// <summary>
		/// Destroys the instance and unloads the bundle, passing unloadAll, then asks Unity to drop
		/// assets nothing references any more.
		/// </summary>
		public void Unload(bool unloadAll)
		{
			if (obj) {
				Destroy(obj);
				obj = null;
			}
			
			if (bundle) {
				Debug.Log("MusicManager: unloading bundle " + bundle.name + ", all? " + unloadAll);
				bundle.Unload(unloadAll);
				bundle = null;
			}
			
			iface = null;
			
			Resources.UnloadUnusedAssets();
		}
		
		public void Update()
		{
			if (iface != null) {
				iface.UpdateMusic();
			}
		}
		
	}


	public void Awake()
	{
		Debug.Log("Music Manager awake!");

		// The volume setter touches only baseVolume, so it works even though master is set
		// afterwards in SingletonStart.
		musicVolume = GameOptions.musicVolume;

		SingletonStart();

		mCache = new List<MusicSet>(cacheSize);




	}

	public void Start() 
	{
		Debug.Log("MusicManager start!");
				
		// check for analyzer
		MusicAnalyzer analyzer = gameObject.GetComponent<MusicAnalyzer>();
		if (analyzer != null && analyzer.enabled) {
			musicAnalyzer = analyzer;
			
			// Subscribed only when the analyzer is present; the removal in OnDestroy is harmless
			// otherwise, since removing a delegate that was never added does nothing.
			Metronome.On32ndBeat += new Metronome.Callback(On32ndBeat);
			
			Debug.Log("Music Manager: Found Music Analyzer!");
		} else {
			Debug.Log("Music Manager: Music Analyzer not available");		
		}
		
	}

	public void Update()
	{
		// A former set is fully unloaded as soon as its interface reports done, or straight away
		// if it has no interface.
		if (former != null) {
			if (former.isDone) {
				former.Unload(true);
				former = null;
			} else {
				former.Update();
			}
		}
			
		if (current != null) {
			current.Update();
		}		
	}

	/// <summary>
	/// Keeps the last path segment up to its first dot, for example "Audio/level1.music.bundle"
	/// gives "level1".
	/// </summary>
	private string GetItemName(string file)
	{
		string[] chunks = file.Split('/');
		string file_with_ext = chunks[chunks.Length-1];
		chunks = file_with_ext.Split ('.');
		return chunks[0];
	}

	public MusicInterface getMusicObject() {
		return currentMusicObject;
	}

	/// <summary>
	/// Only tracks 1–3 and memories 1–4 map to a choice; anything else stays kNone, which
	/// GetMusicFile turns into an empty string, so no bundle is cued but SFX loading is still
	/// started.
	/// </summary>
	public void CueMemoryMusic(int track, int memory) {
		MusicChoice choice = MusicChoice.kNone;
		if (track == 1) {
			if (memory == 1) {
				choice = MusicChoice.kLevel1Memory1;
			} else if (memory == 2) {
				choice = MusicChoice.kLevel1Memory2;
			} else if (memory == 3) {
				choice = MusicChoice.kLevel1Memory3;
			} else if (memory == 4) {
				choice = MusicChoice.kLevel1Memory4;				
			}
		} else if (track == 2) {
			if (memory == 1) {
				choice = MusicChoice.kLevel2Memory1;
			} else if (memory == 2) {
				choice = MusicChoice.kLevel2Memory2;
			} else if (memory == 3) {
				choice = MusicChoice.kLevel2Memory3;
			} else if (memory == 4) {
				choice = MusicChoice.kLevel2Memory4;				
			}
		} else if (track == 3) {
			if (memory == 1) {
				choice = MusicChoice.kLevel3Memory1;
			} else if (memory == 2) {
				choice = MusicChoice.kLevel3Memory2;
			} else if (memory == 3) {
				choice = MusicChoice.kLevel3Memory3;
			} else if (memory == 4) {
				choice = MusicChoice.kLevel3Memory4;				
			}
		}
		MusicManager.Instance.CueMusic(choice);
	}

	public void CueMainTrackMusic(int track) {
		MusicChoice choice = MusicChoice.kNone;
		if (track == 1) {
			choice = MusicChoice.kLevel1Main;
		} else if (track == 2) {
			choice = MusicChoice.kLevel2Main;
		} else if (track == 3) {
			choice = MusicChoice.kLevel3Main;
		}		
		MusicManager.Instance.CueMusic(choice);	
	}

	public void CueMenuMusic(int currentLevel)
	{
		currentMenuLevelIndex = currentLevel;
		MusicManager.Instance.CueMusic(MusicChoice.kMenu);		
	}

	/// <summary>
	/// Drops any directory from the configured name, for example "Audio/level1.unity3d" becomes the
	/// streaming assets path plus "/level1.unity3d".
	/// </summary>
	private string GetPath(string musicFile)
	{
		string[] chunks = musicFile.Split('/');
		string filename = chunks[chunks.Length-1];
		return Application.streamingAssetsPath + "/" + filename;
	}
		

	private string GetMusicFile(MusicChoice choice)
	{
		switch (choice) {
		case MusicChoice.kIntro:
			return introMusicFile.bundle;
			
		case MusicChoice.kMenu:
			return menuMusicFile.bundle;
			
		case MusicChoice.kFinale:
			return finaleMusicFile.bundle;
			
		case MusicChoice.kCredits:
			return creditsMusicFile.bundle;
			
		case MusicChoice.kLevel1Main:
			return level1Music.levelMusicFile.bundle;			
		case MusicChoice.kLevel1Memory1:
			return level1Music.memory1MusicFile.bundle;
		case MusicChoice.kLevel1Memory2:
			return level1Music.memory2MusicFile.bundle;
		case MusicChoice.kLevel1Memory3:
			return level1Music.memory3MusicFile.bundle;
		case MusicChoice.kLevel1Memory4:
			return level1Music.memory4MusicFile.bundle;
			
		case MusicChoice.kLevel2Main:
			return level2Music.levelMusicFile.bundle;			
		case MusicChoice.kLevel2Memory1:
			return level2Music.memory1MusicFile.bundle;
		case MusicChoice.kLevel2Memory2:
			return level2Music.memory2MusicFile.bundle;
		case MusicChoice.kLevel2Memory3:
			return level2Music.memory3MusicFile.bundle;
		case MusicChoice.kLevel2Memory4:
			return level2Music.memory4MusicFile.bundle;
			
		case MusicChoice.kLevel3Main:
			return level3Music.levelMusicFile.bundle;			
		case MusicChoice.kLevel3Memory1:
			return level3Music.memory1MusicFile.bundle;
		case MusicChoice.kLevel3Memory2:
			return level3Music.memory2MusicFile.bundle;
		case MusicChoice.kLevel3Memory3:
			return level3Music.memory3MusicFile.bundle;
		case MusicChoice.kLevel3Memory4:
			return level3Music.memory4MusicFile.bundle;
			
		case MusicChoice.kCalibration:
			return calibrationMusicFile.bundle;
			
		// An empty string tells CueMusic to skip loading a bundle.
		default:
			return string.Empty;
		}
		
	} 

	public void CueMusic(MusicChoice choice)
	{
		// Only logs; execution continues and a new cue replaces the existing cued set.
		if (cued != null) {
			Debug.LogError("MusicManager: can't cue music " + choice + " while music is already being cued");
		}

		Debug.Log("MusicManager: cueing " + choice);
		if (current != null) {
			Debug.Log("  current: " + current.choice + ", bundle " + (current.bundle != null ? current.bundle.name : "null"));
		}
		if (former != null) {
			Debug.Log("  former: " + former.choice + ", bundle " + (former.bundle != null ? former.bundle.name : "null"));
		}
		if (cued != null) {
			Debug.Log("  cued: " + cued.choice + ", bundle " + (cued.bundle != null ? cued.bundle.name : "null"));
		}
		
		
		string musicFile = GetMusicFile(choice);
		
		// With no file, cued is left as it was and SetCurrentMusic will find nothing to start
		// unless something was cued earlier.
		if (musicFile.Length > 0) {
			// load from asset bundle
			string item = GetItemName(musicFile);
			string path = GetPath(musicFile);
			
			Debug.Log("MusicManager: loading " + path + " in background");
			
			SystemTimer timer = new SystemTimer();
			// Opening the bundle is synchronous; only the asset load inside MusicSet runs in the
			// background.
			AssetBundle bundle = AssetBundle.CreateFromFile(path);
			float elapsed = timer.elapsedTime;
			
			if (bundle == null) {
				Debug.LogError ("Music Manager: bundle \"" + path + "\" failed to load");
				// Returning here also skips the SFX loading below.
				return;
			}
			Debug.Log ("AssetBundle.CreateFromFile took " + elapsed + " sec");
			
			cued = new MusicSet(choice, bundle, item);
		}
		
		SFXManager sfx = gameObject.GetComponent<SFXManager>();
		if (sfx != null) {
			sfx.StartLoading(choice);
		}
		
		//otherwise wait for SetCurrentMusic call
	}

	public void WaitForLoad(bool discard = false)
	{
	}


	/// <summary>
	/// Calling this ahead of SetCurrentMusic loads the cued object early so the tempo is known
	/// before the switch; SetCurrentMusic then sees obj already set and skips Load.
	/// </summary>
	public void SetCurrentBPM() {
		
		if (cued == null || (cued.obj == null && cued.request == null)) {
			Debug.LogError("MusicManager.SetCurrentBPM() : no cued music ready to go");
			return;
		}
		
		if (cued.obj == null) {
			cued.Load();
		}
		
		if (cued.iface != null) {
			Metronome.Instance.Initialize(cued.iface.beatsPerMinute(), cued.iface.beatsPerMeasure());
		}
	}
	
	public void SetCurrentMusic()
	{
		// Neither loaded nor loading means there is nothing to start.
		if (cued == null || (cued.obj == null && cued.request == null)) {
			Debug.LogError("MusicManager.SetCurrentMusic() : no cued music ready to go");
			return;
		}
		
		if (cued.obj == null) {
			cued.Load();
		}

		// A set that was already ending is cut off at once, so at most one set is ever fading out.
		if (former != null) {
			if (former.iface != null)
				former.iface.KillMusic();
			former.Unload(false);
			former = null;
		}

		if (current != null) {
			// The outgoing set gets FinishMusic rather than KillMusic so it can end on its own;
			// Update unloads it once it reports done.
			former = current;
			if (former.iface != null)
				former.iface.FinishMusic();
		}

		current = cued;
		cued = null;

		if (current.iface != null) {
			current.iface.StartMusic();
			// Re-initializes the metronome with its current tempo values right after the new music
			// starts.
			Metronome.Instance.Initialize(Metronome.Instance.beatsPerMinute, Metronome.Instance.beatsPerMeasure);
		}
	}   

	/// <summary>
	/// Null unless the current interface is specifically a MusicObject, so the row and channel
	/// calls below do nothing for other music kinds.
	/// </summary>
	private MusicObject currentMusicObject {
		get {return current != null ? current.iface as MusicObject : null;}
	}

	private void OnPause()
	{
		if (current != null && current.iface != null)
		{
			current.iface.Pause();
		}
	}

	private void OnUnpause()
	{
		if (current != null && current.iface != null)
		{
			current.iface.Unpause();
		}
	}

	public void AddChannel(int memory)
	{
		MusicObject cobj = currentMusicObject;
		// Uses Unity's object truth test, which is also false for a destroyed component, where the
		// other methods compare with null.
		if (cobj)
			cobj.unlockChannel(memory);
	}
	
	public void AdvanceRow()
	{
		MusicObject obj = currentMusicObject;
		if (obj != null)
			obj.advanceMusic();
	}
	
	public void DeclineRow()
	{
		MusicObject obj = currentMusicObject;
		if (obj != null)
			obj.declineMusic();
	}
	
	public void SetRow(int row)
	{
		MusicObject obj = currentMusicObject;
		if (obj != null)
			obj.setRow(row);
	}
	
	public void AddChannelAndAdvance(int memory)
	{
		MusicObject obj = currentMusicObject;
		if (obj != null)
			obj.unlockChannelAndAdvance(memory);
	}

	public int level {
		get {
			MusicObject obj = currentMusicObject;
			// Returns -1 when there is no current MusicObject.
			return obj != null ? obj.currentLevel : -1;
		}
	}

	public void FinishMusic()
	{
		if (current != null && current.iface != null) {
			current.iface.FinishMusic();
		}
	}

	public void KillMusic()
	{
		if (current != null && current.iface != null) {
			current.iface.KillMusic();
		}
	}

	/// <summary>
	/// Keys 1–4 unlock and advance channels 0–3; the up and down arrows move the row.
	/// </summary>
	private void handleDebugInput() {
		if (Input.GetKeyDown (KeyCode.Alpha1)) {
			AddChannelAndAdvance(0);
		}
		if (Input.GetKeyDown (KeyCode.Alpha2)) {
			AddChannelAndAdvance(1);
		}
		if (Input.GetKeyDown (KeyCode.Alpha3)) {
			AddChannelAndAdvance(2);
		}
		if (Input.GetKeyDown (KeyCode.Alpha4)) {
			AddChannelAndAdvance(3);
		}

		if (Input.GetKeyDown (KeyCode.UpArrow)) {
			AdvanceRow();
		}
		if (Input.GetKeyDown (KeyCode.DownArrow)) {
			DeclineRow();
		}

	}

	private void On32ndBeat()
	{
		if (musicAnalyzer != null && current != null) {			
			Metronome metro = Metronome.Instance;

			double latency_in_sec = 0.1f;

			// Aims at the next 32nd note (an eighth of a beat) minus a fixed 0.1 s latency; with
			// elapsedTime 10.0 and timePerBeat 0.5 this gives 10.0 + 0.0625 − 0.1 = 9.9625.
			double timecode = metro.elapsedTime + metro.timePerBeat / 8 - latency_in_sec;

			StartCoroutine(musicAnalyzer.Analyze(current.iface, timecode));
		}
	}

	public static MusicManager Instance
	{ get { return sInstance; } }

	public static void CreateSingletonIfNecessary()
	{
		if (sInstance == null) {
			AudioBundle.CreateSingletonIfNecessary();

			SystemTimer timer = new SystemTimer();
			// Loads the manager prefab from the shared audio bundle, which must exist first.
			GameObject singletonObject = AudioBundle.Instance.Root.LoadAsset("MusicManagerObject") as GameObject;
			float elapsed = timer.elapsedTime;
			Debug.Log("MusicManager.CreateSingleton LoadAsset took " + elapsed + " sec");

			// Unity runs Awake during Instantiate, so Instance is still null inside this object's
			// Awake.
			GameObject go = Instantiate(singletonObject) as GameObject;
			if (go) {
				MusicManager instance = go.GetComponent<MusicManager>();
				if (instance) {
					// The singleton is set only if the prefab carries a MusicManager; otherwise
					// Instance stays null without an error.
					sInstance = instance;
				} 
			} else {
				Debug.LogError ("Music Manager: Failed to load singleton object from Audio Common Bundle");
			}
		}
	}

	//try to enforce singleton pattern
	void SingletonStart()
	{
		// find master volume bridge
		master = MasterVolume.Instance;
		
		// persistent emitter
		DontDestroyOnLoad(this.transform.gameObject);
	}

	private void OnDestroy()
	{
		sInstance = null;
		// Clears the static instance first, then releases every held set with a full unload and
		// tears down the shared audio bundle.
		Metronome.On32ndBeat -= new Metronome.Callback(On32ndBeat);
		
		if (former != null) {		
			former.Unload(true);
			former = null;
		}
		
		if (current !=  null) {
			current.Unload(true);		
			current = null;
		}
		
		if (cued != null) {
			cued.Unload(true);
			cued = null;
		}
		if (AudioBundle.Instance !=  null) {
			AudioBundle.Instance.OnDestroy();
		}
	}

	public bool isLoading {
		// True only while a cued async request is still running.
		get {return (cued != null && !cued.isReady);}
	}

	public bool nextTrackCued {
		get {return (cued != null);}
	}

	public MusicInterface currentTrack {
		get {
			if (current != null) {
				return current.iface;
			} else {
				return null;
			}
		}
	}

	public float timePlayed {
		get {
			// Throws if there is no current set or it has no interface.
			return current.iface.timePlayed();
		}
	}
}
