/*****************
 * Bands an animation can follow: a whole octave band, or a single note.
 * Notes run A, A#, B, C, ... G# in each octave.
 * *******************/
public enum MusicBand
{
	/// <summary>
	/// kInvalid is minus one, so it falls outside any array indexed by band.
	/// </summary>
	kInvalid = -1,

	// Bands
	kBase = 0,
	kOctave3,
	kOctave4,
	kOctave5,
	kOctave6,
	kOctave7,
	kOctave8,
	kHighs,

	// General notes
	kA,
	kASharp,
	kB,
	kC,
	kCSharp,
	kD,
	kDSharp,
	kE,
	kF,
	kFSharp,
	kG,
	kGSharp,

	// Octave 3
	kA3,
	kA3Sharp,
	kB3,
	kC3,
	kC3Sharp,
	kD3,
	kD3Sharp,
	kE3,
	kF3,
	kF3Sharp,
	kG3,
	kG3Sharp,

	// Octave 4
	kA4,
	kA4Sharp,
	kB4,
	kC4,
	kC4Sharp,
	kD4,
	kD4Sharp,
	kE4,
	kF4,
	kF4Sharp,
	kG4,
	kG4Sharp,

	// Octave 5
	kA5,
	kA5Sharp,
	kB5,
	kC5,
	kC5Sharp,
	kD5,
	kD5Sharp,
	kE5,
	kF5,
	kF5Sharp,
	kG5,
	kG5Sharp,

	// Octave 6
	kA6,
	kA6Sharp,
	kB6,
	kC6,
	kC6Sharp,
	kD6,
	kD6Sharp,
	kE6,
	kF6,
	kF6Sharp,
	kG6,
	kG6Sharp,

	// Octave 7
	kA7,
	kA7Sharp,
	kB7,
	kC7,
	kC7Sharp,
	kD7,
	kD7Sharp,
	kE7,
	kF7,
	kF7Sharp,
	kG7,
	kG7Sharp,

	// Octave 8
	kA8,
	kA8Sharp,
	kB8,
	kC8,
	kC8Sharp,
	kD8,
	kD8Sharp,
	kE8,
	kF8,
	kF8Sharp,
	kG8,
	kG8Sharp,

	// Ranges that BeatValue reads: general notes across octaves, then single notes
	kMidrangeSpectra = kA,
	kHighSpectra = kA3,
}

internal enum MusicBandMode
{
	kBand = 0,
	kGeneralNote,
	kSpecificNote,
}

/// <summary>
/// Values match the first eight MusicBand entries, so a cast between the two keeps the band.
/// </summary>
internal enum MusicBand_Band
{
	kBase = 0,
	kOctave3,
	kOctave4,
	kOctave5,
	kOctave6,
	kOctave7,
	kOctave8,
	kHighs,
}

/// <summary>
/// Order must stay in step with the note groups in MusicBand.
/// </summary>
internal enum MusicBand_Note
{
	kA = 0,
	kASharp,
	kB,
	kC,
	kCSharp,
	kD,
	kDSharp,
	kE,
	kF,
	kFSharp,
	kG,
	kGSharp,
}

/// <summary>
/// Starts at zero for octave 3, one below kOctave3 in MusicBand_Band.
/// </summary>
internal enum MusicBand_Octave
{
	kOctave3 = 0,
	kOctave4,
	kOctave5,
	kOctave6,
	kOctave7,
	kOctave8,
}
