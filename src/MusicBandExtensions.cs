/*
 * Parses a short text name into a MusicBand value. FromInputString is an extension on MusicBand
 * but never reads the band it is called on. It switches on the first character, then matches the
 * whole string exactly. Only the first letter may be lowercase or uppercase; the rest must be in
 * the listed case. Anything it does not recognise gives MusicBand.kInvalid.
 */
using UnityEngine;

public static class MusicBandExtensions {
    /// <summary>
    /// Names are a letter, an optional octave from 3 to 8 and an optional "Sharp". "C4Sharp" and
    /// "c4Sharp" give kC4Sharp and a bare "C" gives kC, while "c4sharp" gives kInvalid. str must be
    /// non-null and non-empty, since str[0] is read before anything else.
    /// </summary>
    public static MusicBand FromInputString(this MusicBand band, string str) {
        // Dispatching on the first character keeps each inner switch to one letter's names. A
        // first character not listed leaves the switch and reaches kInvalid.
        switch (str[0]) {
        // Any string starting with h or H returns kHighs whatever follows, so "h", "Highs" and
        // "hx" all match.
        case 'H':
        case 'h':
            return MusicBand.kHighs;
        // Octave bands exist only for 3 through 8, so "o2" or "O9" break out to kInvalid.
        case 'o':
        case 'O':
            switch (str) {
            case "o3":
            case "O3":
                return MusicBand.kOctave3;
            case "o4":
            case "O4":
                return MusicBand.kOctave4;
            case "o5":
            case "O5":
                return MusicBand.kOctave5;
            case "o6":
            case "O6":
                return MusicBand.kOctave6;
            case "o7":
            case "O7":
                return MusicBand.kOctave7;
            case "o8":
            case "O8":
                return MusicBand.kOctave8;
            }
            // break rather than return sends unmatched names under this letter to the kInvalid at
            // the end.
            break;
        case 'a':
        case 'A':
            switch (str) {
            // A has plain and Sharp forms for every octave from 3 to 8.
            case "a3":
            case "A3":
                return MusicBand.kA3;
            case "a3Sharp":
            case "A3Sharp":
                return MusicBand.kA3Sharp;
            case "a4":
            case "A4":
                return MusicBand.kA4;
            case "a4Sharp":
            case "A4Sharp":
                return MusicBand.kA4Sharp;
            case "a5":
            case "A5":
                return MusicBand.kA5;
            case "a5Sharp":
            case "A5Sharp":
                return MusicBand.kA5Sharp;
            case "a6":
            case "A6":
                return MusicBand.kA6;
            case "a6Sharp":
            case "A6Sharp":
                return MusicBand.kA6Sharp;
            case "a7":
            case "A7":
                return MusicBand.kA7;
            case "a7Sharp":
            case "A7Sharp":
                return MusicBand.kA7Sharp;
            case "a8":
            case "A8":
                return MusicBand.kA8;
            case "a8Sharp":
            case "A8Sharp":
                return MusicBand.kA8Sharp;
            // Names without an octave map to the octave-less values kA and kASharp.
            case "a":
            case "A":
                return MusicBand.kA;
            case "aSharp":
            case "ASharp":
                return MusicBand.kASharp;
            }
            // An unmatched A name, such as "A9" or "Asharp", falls through to kInvalid.
            break;
        case 'b':
        case 'B':
            switch (str) {
            // "base" shares the 'b' dispatch with the B notes, so it is matched here; "BASE" is
            // not accepted.
            case "base":
            case "Base":
                return MusicBand.kBase;
            // B has no Sharp forms, so "b3Sharp" returns kInvalid.
            case "b3":
            case "B3":
                return MusicBand.kB3;
            case "b4":
            case "B4":
                return MusicBand.kB4;
            case "b5":
            case "B5":
                return MusicBand.kB5;
            case "b6":
            case "B6":
                return MusicBand.kB6;
            case "b7":
            case "B7":
                return MusicBand.kB7;
            case "b8":
            case "B8":
                return MusicBand.kB8;
            // The bare letter gives the octave-less kB.
            case "b":
            case "B":
                return MusicBand.kB;
            }
            break;
        case 'c':
        case 'C':
            // C follows the A pattern: octaves 3 to 8 with and without Sharp, plus the bare letter
            // and letter with Sharp.
            switch (str) {
            case "c3":
            case "C3":
                return MusicBand.kC3;
            case "c3Sharp":
            case "C3Sharp":
                return MusicBand.kC3Sharp;
            case "c4":
            case "C4":
                return MusicBand.kC4;
            case "c4Sharp":
            case "C4Sharp":
                return MusicBand.kC4Sharp;
            case "c5":
            case "C5":
                return MusicBand.kC5;
            case "c5Sharp":
            case "C5Sharp":
                return MusicBand.kC5Sharp;
            case "c6":
            case "C6":
                return MusicBand.kC6;
            case "c6Sharp":
            case "C6Sharp":
                return MusicBand.kC6Sharp;
            case "c7":
            case "C7":
                return MusicBand.kC7;
            case "c7Sharp":
            case "C7Sharp":
                return MusicBand.kC7Sharp;
            case "c8":
            case "C8":
                return MusicBand.kC8;
            case "c8Sharp":
            case "C8Sharp":
                return MusicBand.kC8Sharp;
            // "c" and "C" give the octave-less kC, and "cSharp" and "CSharp" give kCSharp.
            case "c":
            case "C":
                return MusicBand.kC;
            case "cSharp":
            case "CSharp":
                return MusicBand.kCSharp;
            }
            break;
        case 'd':
        case 'D':
            // D has the same full set of names as A and C.
            switch (str) {
            case "d3":
            case "D3":
                return MusicBand.kD3;
            case "d3Sharp":
            case "D3Sharp":
                return MusicBand.kD3Sharp;
            case "d4":
            case "D4":
                return MusicBand.kD4;
            case "d4Sharp":
            case "D4Sharp":
                return MusicBand.kD4Sharp;
            case "d5":
            case "D5":
                return MusicBand.kD5;
            case "d5Sharp":
            case "D5Sharp":
                return MusicBand.kD5Sharp;
            case "d6":
            case "D6":
                return MusicBand.kD6;
            case "d6Sharp":
            case "D6Sharp":
                return MusicBand.kD6Sharp;
            case "d7":
            case "D7":
                return MusicBand.kD7;
            case "d7Sharp":
            case "D7Sharp":
                return MusicBand.kD7Sharp;
            case "d8":
            case "D8":
                return MusicBand.kD8;
            case "d8Sharp":
            case "D8Sharp":
                return MusicBand.kD8Sharp;
            case "d":
            case "D":
                return MusicBand.kD;
            case "dSharp":
            case "DSharp":
                return MusicBand.kDSharp;
            }
            break;
        case 'e':
        case 'E':
            // E, like B, has no Sharp forms, so "e4Sharp" and "ESharp" return kInvalid.
            switch (str) {
            case "e3":
            case "E3":
                return MusicBand.kE3;
            case "e4":
            case "E4":
                return MusicBand.kE4;
            case "e5":
            case "E5":
                return MusicBand.kE5;
            case "e6":
            case "E6":
                return MusicBand.kE6;
            case "e7":
            case "E7":
                return MusicBand.kE7;
            case "e8":
            case "E8":
                return MusicBand.kE8;
            // The bare letter gives the octave-less kE.
            case "e":
            case "E":
                return MusicBand.kE;
            }
            break;
        case 'f':
        case 'F':
            // F has the full set of octave and Sharp names.
            switch (str) {
            case "f3":
            case "F3":
                return MusicBand.kF3;
            case "f3Sharp":
            case "F3Sharp":
                return MusicBand.kF3Sharp;
            case "f4":
            case "F4":
                return MusicBand.kF4;
            case "f4Sharp":
            case "F4Sharp":
                return MusicBand.kF4Sharp;
            case "f5":
            case "F5":
                return MusicBand.kF5;
            case "f5Sharp":
            case "F5Sharp":
                return MusicBand.kF5Sharp;
            case "f6":
            case "F6":
                return MusicBand.kF6;
            case "f6Sharp":
            case "F6Sharp":
                return MusicBand.kF6Sharp;
            case "f7":
            case "F7":
                return MusicBand.kF7;
            case "f7Sharp":
            case "F7Sharp":
                return MusicBand.kF7Sharp;
            case "f8":
            case "F8":
                return MusicBand.kF8;
            case "f8Sharp":
            case "F8Sharp":
                return MusicBand.kF8Sharp;
            case "f":
            case "F":
                return MusicBand.kF;
            // "fSharp" and "FSharp" give the octave-less kFSharp.
            case "fSharp":
            case "FSharp":
                return MusicBand.kFSharp;
            }
            break;
        case 'g':
        case 'G':
            // G is the last letter handled. Names starting with a digit, a space or any other
            // letter are not recognised.
            switch (str) {
            case "g3":
            case "G3":
                return MusicBand.kG3;
            case "g3Sharp":
            case "G3Sharp":
                return MusicBand.kG3Sharp;
            case "g4":
            case "G4":
                return MusicBand.kG4;
            case "g4Sharp":
            case "G4Sharp":
                return MusicBand.kG4Sharp;
            case "g5":
            case "G5":
                return MusicBand.kG5;
            case "g5Sharp":
            case "G5Sharp":
                return MusicBand.kG5Sharp;
            case "g6":
            case "G6":
                return MusicBand.kG6;
            case "g6Sharp":
            case "G6Sharp":
                return MusicBand.kG6Sharp;
            case "g7":
            case "G7":
                return MusicBand.kG7;
            case "g7Sharp":
            case "G7Sharp":
                return MusicBand.kG7Sharp;
            case "g8":
            case "G8":
                return MusicBand.kG8;
            case "g8Sharp":
            case "G8Sharp":
                return MusicBand.kG8Sharp;
            case "g":
            case "G":
                return MusicBand.kG;
            // "gSharp" and "GSharp" are accepted, but "Gsharp" with a lowercase s is not.
            case "gSharp":
            case "GSharp":
                return MusicBand.kGSharp;
            }
            break;
        }
        // Every unmatched name ends here, whether its first character is unlisted or its suffix is
        // unknown for a listed letter.
        return MusicBand.kInvalid;
    }
}
