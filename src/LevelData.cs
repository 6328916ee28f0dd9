public static class LevelData
{
	/// <summary>
	/// Path frames (beat map rows) per beat: the 16 frames per beat of BeatMap.
	/// </summary>
	public const int kRowsPerBeat = 16;
}
