public enum MenuMusicState
{
	kNone = 0,
	kLevel1,
	kLevel2,
	kLevel3,
}

/// <summary>
/// Values are implicit and run from kPreplay at 0 to kInit at 6.
/// </summary>
public enum ThreePartMusicState
{
	kPreplay = 0,
	kIntro,
	kLoop,
	kOutro,
	kAbort,
	kDone,
	kInit,
}
