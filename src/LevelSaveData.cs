/*
 * Holds one level's saved progress, four per-memory records plus level-wide bests, written and
 * read through ISerializable under fixed string keys. Each of the four memories is stored in its
 * own field and written under its own key. A non-serialized array points at the same four
 * instances, so the counting properties can loop over them, and it is rebuilt after both
 * construction and loading. Each setter raises a dirty flag only when the value actually changes,
 * and dirty also reports any memory whose own flag is set. Serializing the object runs PostWrite,
 * which clears the level's own flag.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable()]
public class LevelSaveData : ISerializable
{
    /// <summary>
    /// Written under "version" on each save but never read back on load, so every key listed in
    /// GetObjectData must exist in saved data.
    /// </summary>
    const int                                                       kDataVersion = 1;

    /// <summary>
    /// These four instances are the same objects that mMemories holds, so edits made through
    /// memories land here and get saved.
    /// </summary>
    MemorySaveData                                                  mMemory1;
    MemorySaveData                                                  mMemory2;
    MemorySaveData                                                  mMemory3;
    MemorySaveData                                                  mMemory4;
    /// <summary>
    /// The loading constructor leaves this null and FinishLoading rebuilds it, so the looping
    /// properties only work once loading has finished.
    /// </summary>
    [NonSerialized]
    MemorySaveData[]                                                mMemories;

    bool                                                            mPerfectedMolecules;
    int                                                             mMaxMoleculesCollected;
    ulong                                                           mMaxScore;
    int                                                             mMaxChain;
    int                                                             mMaxPerfectChain;
    int                                                             mNumAttempts;

    /// <summary>
    /// A new object starts dirty so that it gets saved, a loaded one starts false by default, and
    /// PostWrite clears it after a write.
    /// </summary>
    [NonSerialized]
    bool                                                            mDirty;

    public LevelSaveData()
    {
        mMemory1 = new MemorySaveData();
        mMemory2 = new MemorySaveData();
        mMemory3 = new MemorySaveData();
        mMemory4 = new MemorySaveData();

        mMemories = new MemorySaveData[4] { mMemory1, mMemory2, mMemory3, mMemory4 };
        mDirty = true;
    }

    /// <summary>
    /// Does not set mMemories or mDirty; those come from FinishLoading and the field default.
    /// </summary>
    private LevelSaveData(SerializationInfo info, StreamingContext context)
    {
        mMemory1 = info.GetValue("memory1", typeof(MemorySaveData)) as MemorySaveData;
        mMemory2 = info.GetValue("memory2", typeof(MemorySaveData)) as MemorySaveData;
        mMemory3 = info.GetValue("memory3", typeof(MemorySaveData)) as MemorySaveData;
        mMemory4 = info.GetValue("memory4", typeof(MemorySaveData)) as MemorySaveData;

        mPerfectedMolecules = info.GetBoolean("perfectedMolecules");
        mMaxMoleculesCollected = info.GetInt32("maxMoleculesCollected");
        mMaxScore = info.GetUInt64("maxScore");
        mMaxChain = info.GetInt32("maxChain");
        mMaxPerfectChain = info.GetInt32("maxPerfectChain");
        mNumAttempts = info.GetInt32("numAttempts");
    }

    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("version", kDataVersion);

        info.AddValue("memory1", mMemory1);
        info.AddValue("memory2", mMemory2);
        info.AddValue("memory3", mMemory3);
        info.AddValue("memory4", mMemory4);

        info.AddValue("perfectedMolecules", mPerfectedMolecules);
        info.AddValue("maxMoleculesCollected", mMaxMoleculesCollected);
        info.AddValue("maxScore", mMaxScore);
        info.AddValue("maxChain", mMaxChain);
        info.AddValue("maxPerfectChain", mMaxPerfectChain);
        info.AddValue("numAttempts", mNumAttempts);
    }

    /// <summary>
    /// Returns the four MemorySaveData objects that store per-Memory information.
    /// </summary>
    public MemorySaveData[] memories
    {
        get { return mMemories; }
    }

    /// <summary>
    /// This level is completed if all four memories are individually completed
    /// </summary>
    public bool completed
    {
        get { return mMemory1.completed && mMemory2.completed && mMemory3.completed && mMemory4.completed; }
    }

    public bool perfectedMolecules
    {
        get { return mPerfectedMolecules; }
        // The flag is sticky: with the field false, setting false leaves mDirty unchanged, setting
        // true makes it true, and setting false again does not clear it, since only PostWrite
        // does.
        set { mDirty = mDirty || (mPerfectedMolecules != value); mPerfectedMolecules = value; }
    }

    public bool perfectedEverything
    {
        // True only when the level-wide flag and all four memories' perfected flags are set;
        // completed is not checked.
        get { return perfectedMolecules && mMemory1.perfected && mMemory2.perfected && mMemory3.perfected && mMemory4.perfected; }
    }

    public int maxMoleculesCollected
    {
        get { return mMaxMoleculesCollected; }
        set { mDirty = mDirty || (mMaxMoleculesCollected != value); mMaxMoleculesCollected = value; }
    }

    public ulong maxScore
    {
        get { return mMaxScore; }
        set { mDirty = mDirty || (mMaxScore != value); mMaxScore = value; }
    }

    public int maxChain
    {
        get { return mMaxChain; }
        set { mDirty = mDirty || (mMaxChain != value); mMaxChain = value; }
    }
    public int maxPerfectChain
    {
        get { return mMaxPerfectChain; }
        set { mDirty = mDirty || (mMaxPerfectChain != value); mMaxPerfectChain = value; }
    }

    public int numAttempts
    {
        get { return mNumAttempts; }
        set { mDirty = mDirty || (mNumAttempts != value); mNumAttempts = value; }
    }

    public bool dirty
    {
        // Checks this object's flag first, then each memory in index order, reading it in the
        // loop's update clause and stopping at the first dirty one; with only index 2 dirty, it
        // reads 0, 1 and 2 and returns true.
        get { bool anyDirty = mDirty; for (int whichMemory=0; !anyDirty && whichMemory<mMemories.Length; anyDirty = mMemories[whichMemory].dirty, whichMemory++){} return anyDirty; }
    }

    public bool anyMemoriesCompleted
    {
        // Uses the same update-clause loop, starting false and stopping at the first completed
        // memory.
        get { bool anyCompleted = false; for (int whichMemory = 0; !anyCompleted && whichMemory < mMemories.Length; anyCompleted = mMemories[whichMemory].completed, whichMemory++) { } return anyCompleted; }
    }

    public bool allMemoriesCompleted
    {
        // Starts true and stops at the first memory that is not completed, which gives the same
        // result as completed.
        get { bool allCompleted = true; for (int whichMemory = 0; allCompleted && whichMemory < mMemories.Length; allCompleted = mMemories[whichMemory].completed, whichMemory++) { } return allCompleted; }
    }

    public int numMemoriesCompleted
    {
        // Returns 0 to 4; with the first and third memories completed it returns 2.
        get { int numCompleted = 0; for (int whichMemory = 0; whichMemory < mMemories.Length; whichMemory++) { if (mMemories[whichMemory].completed) numCompleted++; } return numCompleted; }
    }

    /// <summary>
    /// Runs after every field is restored; without it mMemories stays null and the looping
    /// properties throw on .Length.
    /// </summary>
    [OnDeserialized()]
    void FinishLoading(StreamingContext context)        // "Construct" or, rather, finish loading the object and record any extra, transient information
    {
        mMemories = new MemorySaveData[4] { mMemory1, mMemory2, mMemory3, mMemory4 };
    }

    /// <summary>
    /// Clears only this object's flag; each memory clears its own in its own PostWrite.
    /// </summary>
    [OnSerialized()]
    void PostWrite(StreamingContext context)
    {
        mDirty = false;
	}

    /// <summary>
    /// Logs the level-wide perfected flag, then each memory's fields through MemorySaveData.Log.
    /// </summary>
    public void Log()
    {
        Debug.Log("    mPerfectedMolecules = " + mPerfectedMolecules);
        Debug.Log("    mMemory1 = ");  mMemory1.Log();
        Debug.Log("    mMemory2 = ");  mMemory2.Log();
        Debug.Log("    mMemory3 = ");  mMemory3.Log();
        Debug.Log("    mMemory4 = ");  mMemory4.Log();
    }
}
