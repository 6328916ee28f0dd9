/// <summary>
/// Enums for beat-animation modes and FX event kinds, each numbered from zero, except
/// MetronomeTiming, whose kWhenever is -1.
/// </summary>
public enum BeatAnimFrameMode
{
	kAbsolute = 0,
	kCameraRelative,
}

public enum CameraEventType
{
	kStart = 0,
	kStop,
}

public enum FXEventType
{
	kNone = 0,
	kAnim,
	kSFX,
	kPFX,
	kViz,
	kCam,
	kEmit,
	kPSFX,
	kLight,
}

public enum LightEventType
{
	kOn = 0,
	kOff,
}

public enum ParticleEventType
{
	kEnable = 0,
	kDisable,
}

public enum VisibilityEventType
{
	kEnable = 0,
	kDisable,
}

public enum MetronomeTiming
{
	kBeat = 0,
	kMeasure,
	kHalfBeat,
	kQuarterBeat,
	/// <summary>
	/// kWhenever is pinned to -1, outside the 0 to 3 run of the other timings.
	/// </summary>
	kWhenever = -1,
}

public enum FadeInOutStatus
{
	In = 0,
	Out,
	InOut,
	In_OutAfterCollision,
	InAfterCollision,
	OutAfterCollision,
	InOutAfterCollision,
}

public enum RandomMoveCoordinates
{
	None = 0,
	XY,
	XZ,
	YZ,
	XYZ,
}
