/// <summary>
/// Numbers the tracks from kMenu at 0, with kNone at -1, and declares the playback contract a
/// player implements.
/// </summary>
public enum MusicChoice
{
  kNone = -1,

  kMenu = 0,
  kIntro,
  kCalibration,

  // Level 1
  kLevel1Main,
  kLevel1Memory1,
  kLevel1Memory2,
  kLevel1Memory3,
  kLevel1Memory4,

  // Level 2
  kLevel2Main,
  kLevel2Memory1,
  kLevel2Memory2,
  kLevel2Memory3,
  kLevel2Memory4,

  // Level 3
  kLevel3Main,
  kLevel3Memory1,
  kLevel3Memory2,
  kLevel3Memory3,
  kLevel3Memory4,

  kFinale,
  kCredits,
  /// <summary>
  /// MAX is 20, the count of choices from kMenu through kCredits.
  /// </summary>
  MAX,
}


public interface MusicInterface
{
  void StartMusic();

  void Pause();

  void Unpause();

  void FinishMusic();
  
  void KillMusic();

  void Seek(float time);

  void UpdateMusic();
  bool isDone();

  int beatsPerMinute();
  int beatsPerMeasure();
  float timePlayed();
}
