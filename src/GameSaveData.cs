/*
 * Holds save progress for three levels, each a LevelSaveData, and combines their flags and counts
 * for the rest of the game. The binary serializer stores the three fields under the keys level1 to
 * level3, along with a version number. The array behind levels is never stored. Reset rebuilds it
 * for a fresh start and FinishLoading rebuilds it after a load, so the combined properties always
 * read the same three objects.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

// just data
[System.Serializable]
public class GameSaveData : ISerializable
{
    private const int kDataVersion = 1;
    
    private LevelSaveData mLevel1;
    private LevelSaveData mLevel2;
    private LevelSaveData mLevel3;

    /// <summary>
    /// This is left out of the saved data, and the deserializing constructor does not fill it, so
    /// it stays null until FinishLoading runs.
    /// </summary>
    [System.NonSerialized]
    private LevelSaveData[] mLevels;


    public GameSaveData()
    {
        Reset();
    }

    public LevelSaveData[] levels
    {
        get { return mLevels; }
    }

    public bool dirty
    {
        get 
        {
            bool anyDirty = false;
            // The loop stops at the first dirty level, so later levels are not checked once one
            // reports true.
            for (int level = 0; !anyDirty && level < mLevels.Length; ++level)
            {
                anyDirty = mLevels[level].dirty;
            }
            return anyDirty;
        }
    }

    public bool anyMemoriesCompleted
    {
        get 
        {
            bool anyCompleted = false;
            for (int level = 0; !anyCompleted && level < mLevels.Length; ++level)
            {
                anyCompleted = mLevels[level].anyMemoriesCompleted;
            }
            return anyCompleted;
        }
    }
    
    public bool allMemoriesCompleted
    {
        get 
        {
            bool allCompleted = true;
            // This starts at true and stops at the first level that is not complete; an empty
            // array would give true.
            for (int level = 0; allCompleted && level < mLevels.Length; ++level)
            {
                allCompleted = mLevels[level].allMemoriesCompleted;
            }
            return allCompleted;
        }
    }
    
    public int numMemoriesCompleted
    {
        get 
        {
            int count = 0;
            for (int level = 0; level < mLevels.Length; ++level)
            {
                count += mLevels[level].numMemoriesCompleted;
            }

            return count;
        }
    }

    #region ISerializable implementation
    
    // data serialization/deserialization
    private GameSaveData(SerializationInfo info, StreamingContext context)
    {
        // Loading runs this constructor instead of the public one, so Reset is not called here.
        mLevel1 = info.GetValue("level1", typeof(LevelSaveData)) as LevelSaveData;
        mLevel2 = info.GetValue("level2", typeof(LevelSaveData)) as LevelSaveData;
        mLevel3 = info.GetValue("level3", typeof(LevelSaveData)) as LevelSaveData;
    }
    
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("version", kDataVersion);
        info.AddValue("level1", mLevel1);
        info.AddValue("level2", mLevel2);
        info.AddValue("level3", mLevel3);
    }

    [OnDeserialized()]
    private void FinishLoading(StreamingContext context)
    {
        // Uses the same order as Reset, so levels[0] is level1 after both a fresh start and a
        // load.
        mLevels = new LevelSaveData[3] { mLevel1, mLevel2, mLevel3 };
    }

    #endregion
    
    /// <summary>
    /// Replaces all three objects, so any array taken from levels before this call still points to
    /// the old data.
    /// </summary>
    public void Reset()
    {
        mLevel1 = new LevelSaveData();
        mLevel2 = new LevelSaveData();
        mLevel3 = new LevelSaveData();

        mLevels = new LevelSaveData[] { mLevel1, mLevel2, mLevel3 };
    }

    public void Log()
    {
        Debug.Log("  mLevel1 = ");
        mLevel1.Log();
        Debug.Log("  mLevel2 = ");
        mLevel2.Log();
        Debug.Log("  mLevel3 = ");
        mLevel3.Log();
    }
}
