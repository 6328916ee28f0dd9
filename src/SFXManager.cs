/*
 * Keeps one sound-effect object per SFX key and swaps the level and memory ones for versions
 * loaded from asset bundles when a music choice is picked. Awake registers the default objects
 * from three inspector arrays into sfxDict, Start starts them and Update ticks them all.
 * StartLoading resets every level and memory key to its default. StartLoadingAt and UpdateLoading
 * then walk the entries one index at a time, replacing a key whenever its bundle loads. A bundle
 * is read synchronously on PS4, by a background file read on Xbone and through WWW elsewhere, and
 * GetModalSFX blocks until the walk ends.
 */
using UnityEngine;
using System;
using System.IO;

public class SFXManager : MonoBehaviour
{
  [SerializeField]
  public SFXObjectEntry[] simpleSFXs = new SFXObjectEntry[0];
  [SerializeField]
  public SFXLevelEntry[] levelSFXs = new SFXLevelEntry[0];
  [SerializeField]
  public SFXMemoryEntry[] memorySFXs = new SFXMemoryEntry[0];

  /// <summary>
  /// This is the volume before the master factor: the sfxVolume setter writes it and the getter
  /// returns it times master.volume, so 0.5 with a master of 0.8 reads back as 0.4.
  /// </summary>
  public float baseVolume;
  static private SFXManager sInstance;

  private MasterVolume master;

  /// <summary>
  /// Level and memory keys point at their default objects until a bundle for the current choice
  /// replaces them.
  /// </summary>
  private DictList<SFX,SFXObject> sfxDict = new DictList<SFX,SFXObject>();

  static public SFXManager Instance { get { return sInstance; } }
  public float sfxVolume
  {
    get { return baseVolume * master.volume; }
    set { baseVolume = value; }
  }

  AudioSource InstantiateAudioSource(AudioSource template)
  {
    GameObject obj = GameObject.Instantiate(template.gameObject) as GameObject;
    GameObject.DontDestroyOnLoad(obj);
    return obj.GetComponent<AudioSource>();
  }

  /// <summary>
  /// The instance and master must be set before sfxVolume is assigned, because its getter reads
  /// master. Each object gets Awake here but Start only in Start, after all three arrays are
  /// registered.
  /// </summary>
  void Awake()
  {
    sInstance = this;
    master = MasterVolume.Instance;
    sfxVolume = GameOptions.sfxVolume;

    for (int i=0; i<simpleSFXs.Length; ++i)
    {
      simpleSFXs[i].sfx.Awake();
      SFX sfx = simpleSFXs[i].type;
      SFXObject sfxObj = simpleSFXs[i].sfx;
      sfxDict[sfx] = sfxObj;
    }

    for (int i=0; i<levelSFXs.Length; ++i)
    {
      levelSFXs[i].sfx.defSFX.Awake();
      SFX sfx = levelSFXs[i].type;
      SFXObject sfxObj = levelSFXs[i].sfx.defSFX;
      sfxDict[sfx] = sfxObj;
    }

    for (int i=0; i<memorySFXs.Length; ++i)
    {
      memorySFXs[i].sfx.defSFX.Awake();
      SFX sfx = memorySFXs[i].type;
      SFXObject sfxObj = memorySFXs[i].sfx.defSFX;
      sfxDict[sfx] = sfxObj;
    }


  }

  void Start()
  {
    for (int i=0; i<sfxDict.Count; ++i)
    {
      sfxDict.GetElementAt(i).Start();
    }
  }

  /// <summary>
  /// Instantiates the bundle's main asset and logs how long that took. If the asset is an
  /// SFXBundle, Awake and Start are run on it here, since the manager's Start pass is over, and
  /// Unload(false) keeps the instance alive. Any other asset type unloads everything with true.
  /// bundleObject is written only on success, and a null bundle or a failed cast returns null.
  /// </summary>
  SFXObject LoadSFXFromBundle(AssetBundle bundle, ref GameObject bundleObject)
  {
    if (bundle != null)
    {
      SystemTimer timer = new SystemTimer();

      SFXBundle bundled = Instantiate(bundle.mainAsset) as SFXBundle;

      float instantiateTime = timer.elapsedTime;
      Debug.Log("SfxManager.Instantiate took " + instantiateTime + " sec");
      if (bundled != null)
      {
        bundleObject = bundled.gameObject;
        bundled.sfx.Awake();
        bundled.sfx.Start();
        GameObject.DontDestroyOnLoad(bundled);
        bundle.Unload(false);
        return bundled.sfx;
      }
      else
        bundle.Unload(true);
    }
    return null;
  }



  public void StopAll()
  {
    for (int i=0; i<sfxDict.Count; ++i)
    {
      sfxDict.GetElementAt(i).Stop();
    }
  }

  /// <summary>
  /// These fields hold the one load in flight: the WWW path uses mLoadingReq, and the file-read
  /// path uses mLoadingResult, mLoadingFile and mLoadingData.
  /// </summary>
  WWW mLoadingReq;
  IAsyncResult mLoadingResult;
  FileStream mLoadingFile;
  byte[] mLoadingData;
  /// <summary>
  /// kNone means no load chain is running, which is what isLoading reads.
  /// </summary>
  MusicChoice mLoadingChoice = MusicChoice.kNone;
  /// <summary>
  /// This is the entry being loaded; FinishLoadingLevel and FinishLoadingMemory read it to find
  /// where the result goes.
  /// </summary>
  int mLoadingIndex = -1;


  bool loadByReadingFile { get { return Game.platform == Game.Platform.Xbone; } }

  public bool isLoading { get { return mLoadingChoice != MusicChoice.kNone; } }

  /// <summary>
  /// Returns null for a non-level choice or an empty bundle name. Only the last path segment is
  /// kept, so a bundle named a/b/c is looked for at streamingAssetsPath + "/c".
  /// </summary>
  private string GetLevelFile(MusicChoice choice, int index)
  {
    string file = null;
    switch(choice) {
      case MusicChoice.kLevel1Main: file = levelSFXs[index].sfx.level1.bundle; break;
      case MusicChoice.kLevel2Main: file = levelSFXs[index].sfx.level2.bundle; break;
      case MusicChoice.kLevel3Main: file = levelSFXs[index].sfx.level3.bundle; break;
    }
    if (string.IsNullOrEmpty(file)) return null;

    string[] tokens = file.Split('/');
    string fileMinusFolder = tokens[ tokens.Length - 1];
    return Application.streamingAssetsPath + "/" + fileMinusFolder;
  }

  /// <summary>
  /// Works like GetLevelFile, for the twelve memory choices: three levels with four memories each.
  /// </summary>
  private string GetMemoryFile(MusicChoice choice, int index)
  {
    string file = null;
    switch(choice) {
      case MusicChoice.kLevel1Memory1: 
        file = memorySFXs[index].sfx.level1.memory1.bundle; break;
      case MusicChoice.kLevel1Memory2: 
        file = memorySFXs[index].sfx.level1.memory2.bundle; break;
      case MusicChoice.kLevel1Memory3: 
        file = memorySFXs[index].sfx.level1.memory3.bundle; break;
      case MusicChoice.kLevel1Memory4: 
        file = memorySFXs[index].sfx.level1.memory4.bundle; break;
      case MusicChoice.kLevel2Memory1: 
        file = memorySFXs[index].sfx.level2.memory1.bundle; break;
      case MusicChoice.kLevel2Memory2: 
        file = memorySFXs[index].sfx.level2.memory2.bundle; break;
      case MusicChoice.kLevel2Memory3: 
        file = memorySFXs[index].sfx.level2.memory3.bundle; break;
      case MusicChoice.kLevel2Memory4: 
        file = memorySFXs[index].sfx.level2.memory4.bundle; break;
      case MusicChoice.kLevel3Memory1: 
        file = memorySFXs[index].sfx.level3.memory1.bundle; break;
      case MusicChoice.kLevel3Memory2: 
        file = memorySFXs[index].sfx.level3.memory2.bundle; break;
      case MusicChoice.kLevel3Memory3: 
        file = memorySFXs[index].sfx.level3.memory3.bundle; break;
      case MusicChoice.kLevel3Memory4: 
        file = memorySFXs[index].sfx.level3.memory4.bundle; break;
    }
    if (string.IsNullOrEmpty(file)) return null;

    string[] tokens = file.Split('/');
    string fileMinusFolder = tokens[ tokens.Length - 1];
    return Application.streamingAssetsPath + "/" + fileMinusFolder;
  }

  /// <summary>
  /// Any pending WWW request or file read is first drained synchronously. Everything is then
  /// stopped before loaded objects are destroyed and their keys reset to defaults, so no key is
  /// left pointing at a destroyed object.
  /// </summary>
  public void StartLoading(MusicChoice choice)
  {
    if (mLoadingReq != null || mLoadingData != null)
    {
      Debug.LogError("SfxManager: still loading!!!!");
      while (isLoading) UpdateLoading(true);
    }

    StopAll();
    for (int i=0; i<levelSFXs.Length; ++i)
    {
      if (levelSFXs[i].sfx.loaded != null)
      {
        UnityEngine.Object.Destroy(levelSFXs[i].sfx.loaded);
        levelSFXs[i].sfx.loaded = null;
      }
      SFX sfx = levelSFXs[i].type;
      sfxDict[sfx] = levelSFXs[i].sfx.defSFX;
    }

    for (int i=0; i<memorySFXs.Length; ++i)
    {
      if (memorySFXs[i].sfx.loaded != null)
      {
        UnityEngine.Object.Destroy(memorySFXs[i].sfx.loaded);
        memorySFXs[i].sfx.loaded = null;
      }
      SFX sfx = memorySFXs[i].type;
      sfxDict[sfx] = memorySFXs[i].sfx.defSFX;
    }

    // The choice is set before StartLoadingAt, which reads it to pick the array and the file. A
    // false return means nothing was started, so the manager goes idle.
    mLoadingChoice = choice;
    if (!StartLoadingAt(0))
      mLoadingChoice = MusicChoice.kNone;
  }

  bool IsLevel(MusicChoice choice)
  {
    switch (choice)
    {
      case MusicChoice.kLevel1Main:
      case MusicChoice.kLevel2Main:
      case MusicChoice.kLevel3Main: return true;
      default: return false;
    }
  }

  bool IsMemory(MusicChoice choice)
  {
    switch (choice)
    {
      case MusicChoice.kLevel1Memory1: 
      case MusicChoice.kLevel1Memory2: 
      case MusicChoice.kLevel1Memory3: 
      case MusicChoice.kLevel1Memory4: 
      case MusicChoice.kLevel2Memory1: 
      case MusicChoice.kLevel2Memory2: 
      case MusicChoice.kLevel2Memory3: 
      case MusicChoice.kLevel2Memory4: 
      case MusicChoice.kLevel3Memory1: 
      case MusicChoice.kLevel3Memory2: 
      case MusicChoice.kLevel3Memory3: 
      case MusicChoice.kLevel3Memory4: return true;
      default: return false;
    }
  }

  /// <summary>
  /// Loads entry index for the current choice. Returns false when index is past the array, the
  /// entry has no file for this choice or its file can't be opened. That ends the chain at this
  /// entry, and later entries are not loaded.
  /// </summary>
  bool StartLoadingAt(int index)
  {
    // The index is stored first because the Finish methods and the next UpdateLoading step read
    // it.
    mLoadingIndex = index;

    string file = null;
    if (IsLevel(mLoadingChoice))
    {
      if (index < levelSFXs.Length)
        file = GetLevelFile(mLoadingChoice, index);
    }
    else if (IsMemory(mLoadingChoice))
    {
      if (index < memorySFXs.Length)
        file = GetMemoryFile(mLoadingChoice, index);
    }
    

    if (string.IsNullOrEmpty(file)) return false;
    Debug.Log("SfxManager: loading " + file);

    // PS4 loads inline and recurses into the next index, so the whole chain finishes inside this
    // call. The final false comes from the first entry past the end or without a file.
    if (Game.platform == Game.Platform.PS4)
    {
      AssetBundle immediate = AssetBundle.CreateFromFile(file);
      if (IsLevel(mLoadingChoice))
        FinishLoadingLevel(immediate);
      else
        FinishLoadingMemory(immediate);

      return StartLoadingAt(index+1);
    }
    else if (loadByReadingFile)
    {
      // The whole file is read in the background. UpdateLoading polls IsCompleted and then builds
      // the bundle from the buffer.
      // Opened for reading only: the streaming assets folder is read-only. A file that can't be
      // opened ends the chain here, like an entry with no file.
      try
      {
        mLoadingFile = new FileStream(file, FileMode.Open, FileAccess.Read);
      }
      catch (Exception e)
      {
        Debug.LogError("SfxManager: can't open " + file + ": " + e.Message);
        return false;
      }
      mLoadingData = new byte[mLoadingFile.Length];
      mLoadingResult = mLoadingFile.BeginRead(mLoadingData, 0, (int)mLoadingFile.Length, FinishedReadingFile, this);
      return mLoadingResult != null;
    }
    else
    {
      string www_file;
      // Windows paths begin with a drive letter and need the extra slash, while elsewhere the
      // absolute path already starts with one.
      if (Game.platform == Game.Platform.Windows || Game.platform == Game.Platform.Xbone)
        www_file = "file:///" + file;
      else
        www_file = "file://" + file;

      mLoadingReq = new WWW(www_file);
      return mLoadingReq != null;
    }
  }

  /// <summary>
  /// Runs when the background read ends. It only logs, and completion is picked up by UpdateLoading
  /// polling IsCompleted.
  /// </summary>
  void FinishedReadingFile(IAsyncResult result)
  {
    Debug.Log("FinishedReadingFile: " + result.AsyncState);
  }

  /// <summary>
  /// The instance goes into entry.sfx.loaded so StartLoading can destroy it next time. The key
  /// keeps its default when loading fails.
  /// </summary>
  void FinishLoadingLevel(AssetBundle bundle)
  {
    SFXLevelEntry entry = levelSFXs[mLoadingIndex];
    SFXObject clip = LoadSFXFromBundle(bundle, ref entry.sfx.loaded);
    if (clip != null) sfxDict[entry.type] = clip;
  }

  void FinishLoadingMemory(AssetBundle bundle)
  {
    SFXMemoryEntry entry = memorySFXs[mLoadingIndex];
    SFXObject clip = LoadSFXFromBundle(bundle, ref entry.sfx.loaded);
    if (clip != null) sfxDict[entry.type] = clip;
  }

  /// <summary>
  /// Finishes at most one load per call and then starts the next index. force lets the WWW path go
  /// ahead before isDone, but the file-read path still waits for IsCompleted, so forced loops spin
  /// until the read ends.
  /// </summary>
  void UpdateLoading(bool force)
  {
    if (mLoadingReq != null && (mLoadingReq.isDone || force))
    {
      if (!String.IsNullOrEmpty(mLoadingReq.error))
        Debug.LogError("SfxManager bundle error: " + mLoadingReq.error);

      AssetBundle loaded = mLoadingReq.assetBundle;
      if (IsLevel(mLoadingChoice))
        FinishLoadingLevel(loaded);
      else
        FinishLoadingMemory(loaded);

      mLoadingReq.Dispose();
      mLoadingReq = null;
    }
    else if (mLoadingResult != null && mLoadingResult.IsCompleted)
    {
      AssetBundle immediate = AssetBundle.CreateFromMemoryImmediate(mLoadingData);
      if (IsLevel(mLoadingChoice))
        FinishLoadingLevel(immediate);
      else
        FinishLoadingMemory(immediate);

      mLoadingResult = null;
      mLoadingFile.Dispose();
      mLoadingFile = null;

      // Clearing this matters because StartLoading treats a non-null mLoadingData as a load still
      // pending.
      mLoadingData = null;
    }
    else return;

    // The chain ends when the next entry is past the array, has no file or fails to open.
    if (!StartLoadingAt(mLoadingIndex+1))
      mLoadingChoice = MusicChoice.kNone;
  }

  void Update()
  {
    UpdateLoading(false);
    for (int i=0; i<sfxDict.Count; ++i)
    {
      sfxDict.GetElementAt(i).Update();
    }
  }

  /// <summary>
  /// Polling again here lets a load that completed after Update start the next entry within the
  /// same frame.
  /// </summary>
  void LateUpdate(){
	  UpdateLoading(false);
  }

  void OnDestroy()
  {
    StopAll();
    sInstance = null;
  }

  /// <summary>
  /// Waits out any running chain so that the returned entry is the bundle version, not a default
  /// about to be replaced. The wait time is logged in seconds.
  /// </summary>
  public ModalRoundRobin GetModalSFX(SFX sfx)
  {
    if (isLoading)
    {
      Debug.LogWarning("SfxManager: stalling while load completes!");
      SystemTimer timer = new SystemTimer();
      while (isLoading)
        UpdateLoading(true);

      float elapsed = timer.elapsedTime;
      Debug.Log("stalled for " + elapsed + " sec");
    }

    return sfxDict[sfx].sfx;
  }
}
