/*
 * Holds one memory's saved results and flags, written and read through ISerializable under the key
 * constants below. Saved data carries a version number so that the loading constructor can accept
 * older data that lacks the perfectPhase1 key. Setters raise a dirty flag only when a value
 * actually changes, and PostWrite clears it once the object has been serialized. LevelSaveData
 * combines these flags to decide whether its level needs saving.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable()]
public class MemorySaveData : ISerializable
{
    /// <summary>
    /// The loading constructor compares the stored number against 2 to decide whether to read
    /// perfectPhase1, so any new key needs a higher value and a matching check there.
    /// </summary>
    const int                                                       kDataVersion = 2;            // v2 added mPerfectPhase1 field

    /// <summary>
    /// Both reading and writing use these constants, so renaming one makes older saves throw on
    /// load, because the SerializationInfo getters require the key to exist.
    /// </summary>
    const string                                                    kCompletedKey = "completed";
    const string                                                    kPerfectedKey = "perfected";
    const string                                                    kMaxGatesKey = "maxGates";
    const string                                                    kMaxScoreKey = "maxScore";
    const string                                                    kNumAttemptsKey = "numAttempts";
    const string                                                    kMaxMoleculesKey = "maxMolecules";
    const string                                                    kMaxChainKey = "maxChain";
    const string                                                    kMaxPercentKey = "maxPercent";
    const string                                                    kPerfectPhase1Key = "perfectPhase1";

    bool                                                            mCompleted;
    bool                                                            mPerfected;
    int                                                             mMaxGatesHit;
    ulong                                                           mMaxScore;
    int                                                             mNumAttempts;
    int                                                             mMaxMoleculesCollected;
    int                                                             mMaxChain;
    float                                                           mMaxPercent;
    bool                                                            mPerfectPhase1 = false;
    /// <summary>
    /// True for a new object so that it gets saved, false after loading, and cleared by PostWrite.
    /// </summary>
    [NonSerialized]
    bool                                                            mDirty;

    public MemorySaveData()
    {
        mDirty = true;
    }

    /// <summary>
    /// Reads "version" first; every key except perfectPhase1 is required, and a missing one throws
    /// from its getter.
    /// </summary>
    private MemorySaveData(SerializationInfo info, StreamingContext context)
    {
        int version = info.GetInt32("version");

        mCompleted = info.GetBoolean(kCompletedKey);
        mPerfected = info.GetBoolean(kPerfectedKey);
        mMaxGatesHit = info.GetInt32(kMaxGatesKey);
        mMaxScore = info.GetUInt64(kMaxScoreKey);
        mNumAttempts = info.GetInt32(kNumAttemptsKey);
        mMaxMoleculesCollected = info.GetInt32(kMaxMoleculesKey);
        mMaxChain = info.GetInt32(kMaxChainKey);
        mMaxPercent = info.GetSingle(kMaxPercentKey);

        // Version 1 data has no perfectPhase1 entry, so it loads as false; version 2 or higher
        // reads the stored value.
        if (version >= 2) mPerfectPhase1 = info.GetBoolean(kPerfectPhase1Key);
        else              mPerfectPhase1 = false;
    }

    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // This set of keys must stay in step with the reads in the loading constructor.
        info.AddValue("version", kDataVersion);

        info.AddValue(kCompletedKey, mCompleted);
        info.AddValue(kPerfectedKey, mPerfected);
        info.AddValue(kMaxGatesKey, mMaxGatesHit);
        info.AddValue(kMaxScoreKey, mMaxScore);
        info.AddValue(kNumAttemptsKey, mNumAttempts);
        info.AddValue(kMaxMoleculesKey, mMaxMoleculesCollected);
        info.AddValue(kMaxChainKey, mMaxChain);
        info.AddValue(kMaxPercentKey, mMaxPercent);
        info.AddValue(kPerfectPhase1Key, mPerfectPhase1);
    }

    public bool completed
    {
        get { return mCompleted; }
        // With mCompleted true, setting true leaves mDirty unchanged and setting false makes it
        // true; it then stays true until PostWrite.
        set { mDirty = mDirty || (mCompleted != value); mCompleted = value; }
    }
    public bool perfected
    {
        get { return mPerfected; }
        set { mDirty = mDirty || (mPerfected != value); mPerfected = value; }
    }
    public int maxGatesHit
    {
        get { return mMaxGatesHit; }
        set { mDirty = mDirty || (mMaxGatesHit != value); mMaxGatesHit = value; }
    }
    public ulong maxScore
    {
        get { return mMaxScore; }
        set { mDirty = mDirty || (mMaxScore != value); mMaxScore = value; }
    }
    public int numAttempts
    {
        get { return mNumAttempts; }
        set { mDirty = mDirty || (mNumAttempts != value); mNumAttempts = value; }
    }
    public int maxMoleculesCollected
    {
        get { return mMaxMoleculesCollected; }
        set { mDirty = mDirty || (mMaxMoleculesCollected != value); mMaxMoleculesCollected = value; }
    }
    public int maxChain
    {
        get { return mMaxChain; }
        set { mDirty = mDirty || (mMaxChain != value); mMaxChain = value; }
    }
    public float maxPercent
    {
        get { return mMaxPercent; }
        // The comparison is exact, and NaN never equals itself, so assigning NaN always marks the
        // record dirty.
        set { mDirty = mDirty || (mMaxPercent != value); mMaxPercent = value; }
    }

    public bool perfectPhase1
    {
        get { return mPerfectPhase1; }
        set { mDirty = mDirty || (mPerfectPhase1 != value); mPerfectPhase1 = value; }
    }

    public bool dirty
    {
        // Reports only this record's own flag; LevelSaveData.dirty combines it with the level's
        // flag.
        get { return mDirty; }
    }

    /// <summary>
    /// The formatter calls this after the object is written, so any value changed after a save
    /// marks the record dirty again.
    /// </summary>
    [OnSerialized()]
    void PostWrite(StreamingContext context)
    {
        mDirty = false;
	}

    /// <summary>
    /// Writes each stored value on its own line, indented to nest under LevelSaveData.Log.
    /// </summary>
    public void Log()
    {
        Debug.Log("      mCompleted = " + mCompleted);
        Debug.Log("      mMaxChain = " + mMaxChain);
        Debug.Log("      mMaxGatesHit = " + mMaxGatesHit);
        Debug.Log("      mMaxMoleculesCollected = " + mMaxMoleculesCollected);
        Debug.Log("      mMaxPercent = " + mMaxPercent);
        Debug.Log("      mMaxScore = " + mMaxScore);
        Debug.Log("      mNumAttempts = " + mNumAttempts);
        Debug.Log("      mPerfected = " + mPerfected);
    }
}
