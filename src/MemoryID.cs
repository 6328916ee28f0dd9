/// <summary>
/// One memory of one level, both 0-based, as set in the inspector.
/// </summary>
[System.Serializable]
public class MemoryID
{
	public int levelIndex;
	public int memoryIndex;
}
