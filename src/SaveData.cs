/*
 * Holds one player's progress for easy, normal and hard plus the options, and persists it with
 * BinaryFormatter. It writes either to a local ".sav" file under persistentDataPath or, when
 * Game.primaryUser is set, to an atrophy.SaveFile. ISerializable writes a version number and the
 * four objects, and the deserialization constructor reads options only from version 2 on. The
 * static sCurrentSave is set by the create and load factories, which first hook up the atrophy
 * callbacks once. Social loads and blocking saves pump atrophy.Social until the operation ends and
 * then read sAsyncSuccess, which the callbacks set.
 */
using UnityEngine;

using System;
using System.IO;

using System.Reflection;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

// NOTE: serializable for use with BinaryFormatter
[Serializable]
public class SaveData : ISerializable
{
    // data version
    //      0   main version
    //      1   added global memory progress stat
    //      2   options
    const int kDataVersion = 2;

    // data
    [NonSerialized]
    string mName;

    /// <summary>
    /// Each difficulty has its own GameSaveData; the private constructor creates all three and the
    /// deserialization constructor reads them back.
    /// </summary>
    GameSaveData mEasy;
    GameSaveData mNormal;
    GameSaveData mHard;

    /// <summary>
    /// A version 0 or 1 save leaves this null after loading; GetObjectData recreates it before
    /// writing.
    /// </summary>
    OptionsSaveData mOptions;

    /// <summary>
    /// Being NonSerialized, this is false after a load; only CreateSessionAndMakeCurrent sets it,
    /// and then Save returns true without writing anything.
    /// </summary>
    [NonSerialized]
    bool disableWrites;

    // ----

    // async save/load support

    static bool sAsyncSuccess = false;
    /// <summary>
    /// Holds the error from the last failed atrophy load or save, and is reset to None by the
    /// success callbacks.
    /// </summary>
    public static atrophy.SaveFile.Error lastError = atrophy.SaveFile.Error.None;

    /// <summary>
    /// Read from streaming assets by InitIfNecessary; if that read fails it stays null and social
    /// saves are written without an icon.
    /// </summary>
    static byte[] sIconData = null;
    static SaveData sCurrentSave = null;

    // ----

    // startup

    private SaveData()
    {
        Debug.Log("SaveData ctor");

        // data
        mEasy = new GameSaveData();
        mNormal = new GameSaveData();
        mHard = new GameSaveData();

        // options
        mOptions = new OptionsSaveData();
    }

    // deserialization ctor
    private SaveData(SerializationInfo info, StreamingContext context)
    {
        // This is the version GetObjectData wrote; files below version 2 have no "options" entry.
        int dataVersion = info.GetInt32("version");

        mEasy = info.GetValue("easy", typeof(GameSaveData)) as GameSaveData;
        mNormal = info.GetValue("normal", typeof(GameSaveData)) as GameSaveData;
        mHard = info.GetValue("hard", typeof(GameSaveData)) as GameSaveData;

        if (dataVersion >= 2)
        {
            // options
            mOptions = info.GetValue("options", typeof(OptionsSaveData)) as OptionsSaveData;
        }
    }

    // NOTE: InitIfNecessary() for PS4/Unity stuff
    static bool sInited = false;

    /// <summary>
    /// BinaryFormatter calls this when serializing; filling in mOptions first guarantees the
    /// "options" entry that version 2 loading expects.
    /// </summary>
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        if (mOptions == null)
        {
            mOptions = new OptionsSaveData();
        }

        // The current kDataVersion is always written, so an older file becomes version 2 the next
        // time it is saved.
        info.AddValue("version", kDataVersion);

        info.AddValue("easy", mEasy);
        info.AddValue("normal", mNormal);
        info.AddValue("hard", mHard);

        info.AddValue("options", mOptions);
    }

    // data
    public string name { get { return mName; } }

    /// <summary>
    /// Game.difficulty picks the set, and any value other than Easy or Hard falls through to normal
    /// in GetGameData.
    /// </summary>
    public GameSaveData currentGame { get { return GetGameData(Game.difficulty); } }
    public bool existsOnDisk { get { return Exists(name); } }
    /// <summary>
    /// Only the game data dirty flags count, so a change to options alone is not written unless
    /// Save is forced.
    /// </summary>
    public bool dirty { get { return mEasy.dirty || mNormal.dirty || mHard.dirty; } }

    // convenience

    // any session?
    public bool anyMemoriesCompleted
    {
        get { return mEasy.anyMemoriesCompleted || mNormal.anyMemoriesCompleted || mHard.anyMemoriesCompleted; }
    }

    // MAXIMUM progress across all difficulties
    public int maxMemoriesCompleted
    {
        get
        {
            int easyMaxMemories = mEasy.numMemoriesCompleted;
            int normalMaxMemories = mNormal.numMemoriesCompleted;
            int hardMaxMemories = mHard.numMemoriesCompleted;

            // This is the best single difficulty; with easy 5, normal 7 and hard 2 it returns 7.
            return Mathf.Max(easyMaxMemories, Mathf.Max(normalMaxMemories, hardMaxMemories));
        }
    }

    // UNION progress across all difficulties
    public int numMemoriesCompleted
    {
        get
        {
            int numCompleted = 0;

            // The loops assume 3 levels of 4 memories, the same 12 that completionPercentage and
            // SaveAsync divide by.
            for (int levelIndex = 0; levelIndex < 3; ++levelIndex)
            {
                for (int memoryIndex = 0; memoryIndex < 4; ++memoryIndex)
                {
                    bool memoryCompleted = mEasy.levels[levelIndex].memories[memoryIndex].completed;
                    memoryCompleted |= mNormal.levels[levelIndex].memories[memoryIndex].completed;
                    memoryCompleted |= mHard.levels[levelIndex].memories[memoryIndex].completed;
                    if (memoryCompleted)
                    {
                        // A memory counts once even if it was completed in several difficulties;
                        // one done on both easy and hard adds 1.
                        ++numCompleted;
                    }
                }
            }

            return numCompleted;
        }
    }

    // percentage complete
    public float completionPercentage
    {
        // This uses the best single difficulty, not the union; 7 memories gives 100 * 7 / 12 ≈
        // 58.3, while the save description in SaveAsync uses the union count.
        get { return 100.0f * maxMemoriesCompleted / 12f; }
    }

    // return the data for the specified difficulty
    public GameSaveData GetGameData(Game.Difficulty difficulty)
    {
        switch (difficulty)
        {
            case Game.Difficulty.Easy:
                return mEasy;

            case Game.Difficulty.Hard:
                return mHard;
        }
        return mNormal;
    }

    // return the specified memory data for the current game
    public MemorySaveData GetCurrentMemory(MemoryID mem)
    {
        return currentGame.levels[mem.levelIndex].memories[mem.memoryIndex];
    }

    // return the specified memory data for the current game
    public MemorySaveData GetCurrentMemory(int levelIndex, int memoryIndex)
    {
        return currentGame.levels[levelIndex].memories[memoryIndex];
    }

    // return the active level's save data, else null
    public LevelSaveData GetActiveLevel()
    {
        // A negative levelIndex means no level is active, which gives null.
        if (GameManager.Instance.levelIndex >= 0)
        {
            return currentGame.levels[GameManager.Instance.levelIndex];
        }
        else
        {
            return null;
        }
    }

    // return the active memory save data, else null
    public MemorySaveData GetActiveMemory()
    {
        if (GameManager.Instance.levelIndex >= 0 && GameManager.Instance.memoryIndex >= 0)
        {
            return GetCurrentMemory(GameManager.Instance.levelIndex, GameManager.Instance.memoryIndex);
        }
        else
        {
            return null;
        }
    }
    
    // Returns the current game level is unlocked/playable, or not.
    public bool IsLevelUnlocked(int index)
    {
        // Returning early for index 0 keeps index - 1 from ever being -1.
        if (index == 0) // first level is always unlocked
            return true;
        
        // previous level was completed when each of its memories is completed in at least one difficulty mode
        var easyMem = mEasy.levels[index - 1].memories;
        var normalMem = mNormal.levels[index - 1].memories;
        var hardMem = mHard.levels[index - 1].memories;
        // The memory count comes from normal and is applied to the easy and hard arrays as well.
        int memCount = normalMem.Length;

        
        bool prevLevelCompleted = true;

        // The loop stops at the first memory that is incomplete in all three difficulties.
        for (int i = 0; prevLevelCompleted && i < memCount; ++i)
            prevLevelCompleted = easyMem[i].completed || normalMem[i].completed || hardMem[i].completed;
        
        return prevLevelCompleted;
    }

    public bool IsMemoryCompleted(int levelIndex, int memoryIndex)
    {
        return mEasy.levels[levelIndex].memories[memoryIndex].completed
               || mNormal.levels[levelIndex].memories[memoryIndex].completed
               || mHard.levels[levelIndex].memories[memoryIndex].completed;
    }

    public bool IsMemoryCompleted(MemoryID mem)
    {
        return IsMemoryCompleted(mem.levelIndex, mem.memoryIndex);
    }

    public bool IsMemoryUnlocked(int levelIndex, int memoryIndex)
    {
        // A memory is playable when its level is unlocked and it is either the first memory or the
        // previous one is completed in any difficulty.
        if (!IsLevelUnlocked(levelIndex))
            return false;

        // first memory is always unlocked
        if (memoryIndex == 0)
            return true;

        // previous memory must be completed
        return IsMemoryCompleted(levelIndex, memoryIndex - 1);
    }

    public bool IsMemoryUnlocked(MemoryID mem)
    {
        return IsMemoryUnlocked(mem.levelIndex, mem.memoryIndex);
    }

    public bool HasCollectedAllMolecules()
    {
        // The memory count is taken from easy level 0 and used for every level.
        int numLevels = mEasy.levels.Length, numMemories = mEasy.levels[0].memories.Length;

        bool allCollected = true;

        for (int i = 0; allCollected && i < numLevels; ++i)
        {
            LevelSaveData easyLvl = mEasy.levels[i], normalLvl = mNormal.levels[i], hardLvl = mHard.levels[i];
            // A memory counts only if phase 1 was perfect in at least one difficulty; any miss
            // ends both loops.
            for (int j = 0; allCollected && j < numMemories; ++j)
                allCollected = easyLvl.memories[j].perfectPhase1
                               || normalLvl.memories[j].perfectPhase1
                               || hardLvl.memories[j].perfectPhase1;
        }

        return allCollected;
    }

    // --------
    // serialization support

    [OnDeserializing]
    private void InitOptionalValues(StreamingContext context)
    {
    }

    [OnDeserialized]
    private void FinishLoading(StreamingContext context)
    {
    }

    // --------------
    // file system operations

    // a signed-in user means atrophy.Social storage is used
    static bool isUsingAtrophySocial
    {
        // The presence of a primary user decides which storage every load, save, delete and exists
        // check uses.
        get { return (Game.primaryUser != null); }
    }

    // does the specified file exist?
    public static bool Exists(string name)
    {
        bool exists = false;

        if (isUsingAtrophySocial)
        {
            // This only looks the file up and never creates it.
            if (GetAtrophySocialUserSaveFile(name, false) != null)
                exists = true;
        }
        else
        {
            if (File.Exists(GetPath(name)))
                exists = true;
        }

        return exists;
    }

    static atrophy.SaveFile GetAtrophySocialUserSaveFile(string name, bool createIfNecessary)
    {
        atrophy.SaveFile file = null;

        atrophy.User atrophyUser = Game.primaryUser;
        if (atrophyUser != null)
        {
            file = atrophyUser.GetSaveFileWithName(name);

            // try to create it
            if (file == null && createIfNecessary)
            {
                // Only the save path passes true, so lookups never create files.
                file = atrophyUser.CreateSaveFileWithName(name);
            }
        }

        return file;
    }

    /// <summary>
    /// Returns null when there is no file or the load could not start; the caller must pump
    /// atrophy.Social until isLoading clears.
    /// </summary>
    static atrophy.SaveFile LoadAsync(string name)
    {
        atrophy.SaveFile file = GetAtrophySocialUserSaveFile(name, false);
        if (file != null)
        {
            // Resetting before the start means a true left over from an earlier operation can't
            // pass as success.
            sAsyncSuccess = false;
            if (file.LoadAsync())
            {
                Debug.Log("started load from " + name + "...");
            }
            else
            {
                Debug.LogError("failed to start load");
                file = null;
            }
        }
        else
        {
            Debug.LogWarning("no file");
        }

        return file;
    }

    atrophy.SaveFile SaveAsync(string name, byte[] saveData)
    {
        string title = "Laserlife save data";
        // This uses the union count; 6 memories gives (int)(100 * 6 / 12) = 50, shown as "50%
        // complete".
        int percentComplete = (int)(100.0f * numMemoriesCompleted / 12f);
        string description = percentComplete + "% complete";

        atrophy.SaveFile file = GetAtrophySocialUserSaveFile(name, true);
        if (file != null)
        {
            file.title = title;
            file.description = description;
            file.data = saveData;

            // ensure icon is attached
            if (sIconData != null)
            {
                file.iconData = sIconData;
            }

            sAsyncSuccess = false;
            if (file.SaveAsync())
            {
                Debug.Log("saving " + saveData.Length + " bytes to " + name);
            }
            else
            {
                Debug.LogError("failed to start save");
                GameManager.Instance.overlay.ShowLocalizedMessage("saveFailedToStart", null);
            }
        }
        else
        {
            Debug.LogError("no file");
            GameManager.Instance.overlay.ShowLocalizedMessage("saveFailedNoFile", null);
        }

        // The file is returned even when SaveAsync failed to start, and Save then relies on
        // sAsyncSuccess, which was reset to false above.
        return file;
    }

    /// <summary>
    /// Returns true when there is nothing to write (clean and not forced, or a session save) and on
    /// success, and false on failure after showing an overlay message. With asynchronous set, a
    /// social save returns true once started, without waiting for the callback.
    /// </summary>
    public bool Save(bool force = false, bool asynchronous = false)
    {
        if (dirty == false && force == false)
        {
            Debug.Log("not saving - no changes detected");
            return true;
        }

        // temporary save file for a session (skipping select file screen, booting directly into game)
        if (disableWrites == true)
            return true;

        try
        {
            // ----
            // save to storage

            // create a serializer
            BinaryFormatter formatter = new BinaryFormatter();

            if (isUsingAtrophySocial)
            {
                // create a memory stream for serialization
                MemoryStream stream = new MemoryStream();

                // write to the memory stream
                formatter.Serialize(stream, this);

                // copy the stream to the save file
                atrophy.SaveFile file = SaveAsync(mName, stream.GetBuffer());

                stream.Close();

                if (file != null)
                {
                    // Pumping lets atrophy run the OnSave or OnSaveFailed callback that sets
                    // sAsyncSuccess; the wait is skipped for asynchronous saves.
                    while (!asynchronous && file.isSaving)
                    {
                        atrophy.Social.Pump();
                    }

                    // An asynchronous save is reported as successful as soon as it has started.
                    if (asynchronous == false && sAsyncSuccess == false)
                    {
                        return false;
                    }
                    else
                    {
                        Debug.Log("save successful");
                        Log();
                    }

                    return true;
                }
                else
                {
                    GameManager.Instance.overlay.ShowLocalizedMessage("saveFailedFileError", null);
                }
            }
            else
            {
                // save game data to path, overwriting any old data!
                string path = GetPath(mName);

                Debug.Log("attempting to save to " + path);

                // FileMode.Create truncates any existing file, so the old data is replaced
                // completely.
                Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);

                formatter.Serialize(stream, this);

                stream.Close();

                Debug.Log("save successful");

                return true;
            }
            // Reached only when the social save produced no file.
            return false;
        }
        catch (SerializationException e)
        {
            Debug.Log("failed to serialize save data: " + e.Message);
            GameManager.Instance.overlay.ShowLocalizedMessage("saveFailedSystemError", null);
        }
        catch (Exception e)
        {
            Debug.Log("save failed: " + e.Message + " (" + e.GetType().Name + ")");

            // Reflection-based serialization can wrap the real error, so the inner exception is
            // logged too.
            if (e is TargetInvocationException)
            {
                TargetInvocationException tie = e as TargetInvocationException;
                // there is an inner exception, hence the outer one isn't very helpful
                Exception inner = tie.InnerException;
                Debug.Log("inner exception: " + inner.Message + " (" + inner.GetType().Name + ")");
            }
            GameManager.Instance.overlay.ShowLocalizedMessage("saveFailedSystemError", null);
        }

        return false;
    }

    public void Delete()
    {
        // The current save is forgotten only if the file deletion succeeded.
        if (!DeleteFile(mName))
            return;

        // forget
        if (sCurrentSave == this)
        {
            sCurrentSave = null;
        }
    }

    /// <summary>
    /// Only the per-difficulty progress is reset; mOptions is left as it is.
    /// </summary>
    public void Reset()
    {
        Debug.Log("save: resetting " + mName);

        // reset data for all game modes
        mEasy.Reset();
        mNormal.Reset();
        mHard.Reset();
    }

    public static string GetDefaultName()
    {
        // Camera and controller players get separate save names, and so separate files.
        if (Game.controlMode == Game.ControlMode.Camera)
        {
            return "camera";
        }
        else
        {
            return "controller";
        }
    }

    public static SaveData Current { get { return sCurrentSave; } }

    static string GetPath(string name)
    {
        // For the name "camera" this gives persistentDataPath + "/camera.sav".
        string path = Application.persistentDataPath + "/" + name + ".sav";
        return path;
    }

    /// <summary>
    /// Serializes a GameSaveData, a LevelSaveData and a MemorySaveData one at a time into one
    /// stream, so the log shows which nested type fails; errors are logged, not rethrown.
    /// </summary>
    private void TestSerialization()
    {
        BinaryFormatter formatter = new BinaryFormatter();

        MemoryStream memoryStream = new MemoryStream();

        Debug.Log("TRYING TO SAVE GameSaveData");
        try
        {
            formatter.Serialize(memoryStream, mEasy);
        }
        catch (Exception e)
        {
            Debug.Log("save failed: " + e.Message + " (" + e.GetType().Name + ")");

            if (e is TargetInvocationException)
            {
                TargetInvocationException tie = e as TargetInvocationException;
                // there is an inner exception, hence the outer one isn't very helpful
                Exception inner = tie.InnerException;
                Debug.Log("inner exception: " + inner.Message + " (" + inner.GetType().Name + ")");
            }
        }

        Debug.Log("TRYING TO SAVE LevelSaveData");
        try
        {
            formatter.Serialize(memoryStream, mEasy.levels[0]);
        }
        catch (Exception e)
        {
            Debug.Log("save failed: " + e.Message + " (" + e.GetType().Name + ")");

            if (e is TargetInvocationException)
            {
                TargetInvocationException tie = e as TargetInvocationException;
                // there is an inner exception, hence the outer one isn't very helpful
                Exception inner = tie.InnerException;
                Debug.Log("inner exception: " + inner.Message + " (" + inner.GetType().Name + ")");
            }
        }

        Debug.Log("TRYING TO SAVE MemorySaveData");
        try
        {
            formatter.Serialize(memoryStream, mEasy.levels[0].memories[0]);
        }
        catch (Exception e)
        {
            Debug.Log("save failed: " + e.Message + " (" + e.GetType().Name + ")");

            if (e is TargetInvocationException)
            {
                TargetInvocationException tie = e as TargetInvocationException;
                // there is an inner exception, hence the outer one isn't very helpful
                Exception inner = tie.InnerException;
                Debug.Log("inner exception: " + inner.Message + " (" + inner.GetType().Name + ")");
            }
        }
    }

    /// <summary>
    /// Guarded by sInited, so the callbacks are registered once; they must be in place before any
    /// social load or save, or sAsyncSuccess would never be set. A failed icon read is only logged
    /// and is not retried.
    /// </summary>
    static void InitIfNecessary()
    {
        if (sInited)
        {
            return;
        }

        // hook up event handlers
        atrophy.SaveFile.OnLoad += OnLoad;
        atrophy.SaveFile.OnLoadFailure += OnLoadFailed;
        atrophy.SaveFile.OnSave += OnSave;
        atrophy.SaveFile.OnSaveFailure += OnSaveFailed;

        // NOTE: this file is static asset content!
        try
        {
            string path = Application.streamingAssetsPath + "/saveData.png";

            Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);

            sIconData = new byte[stream.Length];

            stream.Read(sIconData, 0, sIconData.Length);

            stream.Close();
        }
        catch (Exception e)
        {
            Debug.Log("failed to load save icon " + e.Message);
        }

        sInited = true;
    }

    // instance methods

    // create new save data, and make it current
    public static SaveData CreateAndMakeCurrent(string name)
    {
        InitIfNecessary();

        Debug.Log("creating new save data: " + name);

        SaveData data = new SaveData();

        // The name is set after construction because it is NonSerialized and not part of the
        // stored data.
        data.mName = name;

        sCurrentSave = data;

        return data;
    }

    public static SaveData CreateSessionAndMakeCurrent(string name)
    {
        SaveData data = CreateAndMakeCurrent(name);

        if (data != null)
        {
            // A session save is still current and tracks progress, but Save never writes it.
            data.disableWrites = true;
        }

        return data;
    }

    // load existing save file

    public static SaveData LoadAndMakeCurrent(string name)
    {
        InitIfNecessary();

        try
        {
            // ----
            // load from storage

            if (isUsingAtrophySocial)
            {
                atrophy.SaveFile file = LoadAsync(name);
                if (file != null)
                {
                    // This blocks the current frame until atrophy reports the load finished.
                    while (file.isLoading)
                    {
                        atrophy.Social.Pump();
                    }

                    if (sAsyncSuccess == false)
                    {
                        return null;
                    }
                    else
                    {
                        Debug.Log("Load successful");

                        // create a serializer
                        BinaryFormatter formatter = new BinaryFormatter();
                        // create a memory stream from the buffer
                        Stream stream = new MemoryStream(file.data);

                        // sCurrentSave is replaced only after deserialization succeeds; an
                        // exception leaves it unchanged.
                        sCurrentSave = (SaveData)formatter.Deserialize(stream);
                        stream.Close();

                        Debug.Log("Parse successful");
                        // update save file name in case it changed
                        sCurrentSave.mName = name;

                        // Log is empty, so this call has no effect.
                        sCurrentSave.Log();

                        return sCurrentSave;
                    }
                }
                else
                {
                    // load failed
                    return null;
                }
            }
            else
            {
                // If the local file is missing, the FileStream constructor throws, and the outer
                // catch returns null.
                string path = GetPath(name);

                // create a serializer
                BinaryFormatter formatter = new BinaryFormatter();

                Debug.Log("attempting to load save from " + path);

                // create a file stream for reading
                Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
                // deserialize the data
                SaveData data;
                // The finally block closes the stream even when deserialization throws.
                try
                {
                    data = (SaveData)formatter.Deserialize(stream);
                }
                finally
                {
                    stream.Close();
                }

                if (data != null)
                {
                    Debug.Log("load successful");
                    // update save file name in case it changed
                    data.mName = name;

                    sCurrentSave = data;
                }
                else
                {
                    Debug.Log("load failed");
                }

                return data;
            }
        }
        catch (Exception e)
        {
            // Any exception here gives null, leaving sCurrentSave as it was.
            Debug.Log("load failed: " + e.Message + e.StackTrace);
            return null;
        }
    }

    public static bool DeleteFile(string name)
    {
        // In social mode each failure shows an overlay message and returns false; locally, a file
        // that doesn't exist counts as deleted.
        if (isUsingAtrophySocial)
        {
            atrophy.User atrophyUser = Game.primaryUser;
            if (atrophyUser == null)
            {
                Debug.LogWarning("no user");
                GameManager.Instance.overlay.ShowLocalizedMessage("deleteFailed", null);
                return false;
            }

            atrophy.SaveFile file = atrophyUser.GetSaveFileWithName(name);
            if (file == null)
            {
                Debug.LogWarning("no file");
                GameManager.Instance.overlay.ShowLocalizedMessage("deleteFailedFileError", null);
                return false;
            }

            if (!atrophyUser.DeleteSaveFile(file))
            {
                Debug.LogError("failed to delete");
                GameManager.Instance.overlay.ShowLocalizedMessage("deleteFailed", null);
                return false;
            }
        }
        else if (Exists(name))
        {
            try
            {
                string path = GetPath(name);
                File.Delete(path);
            }
            catch (Exception)
            {
                Debug.LogError("failed to delete");
                GameManager.Instance.overlay.ShowLocalizedMessage("deleteFailed", null);
                return false;
            }
        }
        // Also reached when the local file never existed.
        return true;
    }

    public static void InvalidateCurrentSave()
    {
        if (sCurrentSave != null)
        {
            Debug.Log("SaveData: invalidating save");
            sCurrentSave = null;
        }
    }

    public void Log()
    {
    }

    // --

    // atrophy.Social callbacks
    public static void OnLoad(atrophy.SaveFile file)
    {
        Debug.Log("***OnLoad: load successful:" + " name " + file.name + ", title " + file.title + ", desc " + file.description);
        lastError = atrophy.SaveFile.Error.None;
        // The pump loops in Save and LoadAndMakeCurrent read this flag once the operation ends.
        sAsyncSuccess = true;
    }

    public static void OnLoadFailed(atrophy.SaveFile file, atrophy.SaveFile.Error error)
    {
        Debug.LogError("***OnFailed: load failed: " + error);
        lastError = error;
        sAsyncSuccess = false;
    }

    public static void OnSave(atrophy.SaveFile file)
    {
        Debug.Log("***OnSave: save successful: " + file.name);
        lastError = atrophy.SaveFile.Error.None;
        sAsyncSuccess = true;
    }

    public static void OnSaveFailed(atrophy.SaveFile file, atrophy.SaveFile.Error error)
    {
        Debug.LogError("***OnSaveFailed: save failed: " + error);
        lastError = error;
        // On PS4 a not-enough-space error shows no message here; every other failure shows the
        // localized "saveFailed" text with the error.
        if((Game.platform!=Game.Platform.PS4 || error!=atrophy.SaveFile.Error.NotEnoughSpace))
			GameManager.Instance.overlay.ShowMessage(Localization.Get("saveFailed") + "(" + error + ")", null);
        sAsyncSuccess = false;
    }

    /// <summary>
    /// Declining leaves progress unsaved by switching to a session save under the default name;
    /// accepting creates a fresh save that overwrites the bad file the next time Save writes.
    /// </summary>
    static void OnOverwriteBadSaveDialogClosed(bool result)
    {
        if (result == false)
        {
            GameManager.Instance.overlay.ShowLocalizedMessage("saveDisabled", null);
            SaveData.CreateSessionAndMakeCurrent(SaveData.GetDefaultName());
        }
        else
        {
            SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        }
    }

    // call this displaying the Select File screen!
    public static bool MustLoadOrCreate()
    {
        // Consoles return true at once without loading or creating anything.
        if (Game.isConsole)
        {
            Debug.LogError("NO.  BAD PROGRAMMER");
            return true;
        }

        string name = SaveData.GetDefaultName();

        // if an existing file is there, load it..
        if (SaveData.Exists(name))
        {

            // While the confirmation dialog is open this returns false;
            // OnOverwriteBadSaveDialogClosed sets the current save once it closes.
            if (SaveData.LoadAndMakeCurrent(name) == null)
            {
                // ... if load fails, do nothing
                // ... if overwrite is cool, create a fresh session
                GameManager.Instance.overlay.ShowLocalizedConfirmation("confirmOverwriteBadSave", new Overlay.OnDialogClose(OnOverwriteBadSaveDialogClosed));
                return false;
            }
        }
        else
        {
            // ... otherwise, create a new file
            if (SaveData.CreateAndMakeCurrent(name) == null)
            {
                return false;
            }
        }

        return true;
    }
}
