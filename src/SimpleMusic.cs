/*
 * Plays one clip on a clone of a template AudioSource, following the music volume, counting loops
 * and fading out on request. Unity's Update drives it once it runs; before that, callers drive it
 * with UpdateMusic.
 */
using UnityEngine;

public class SimpleMusic : MonoBehaviour, MusicInterface
{
  public int mBeatsPerMinute = 110;
  public int mBeatsPerMeasure = 4;

  public AudioClip clip;
  public AudioSource templateSrc;

  AudioSource src;

  float baseVolume;
  float maxVolume;
  bool paused;
  bool fading;
  bool done;
  bool started;
  FadeTimer timer;
  int loopCount;
  float time;

  MusicManager musicman;

  bool autoUpdate;

  void Awake()
  {
    baseVolume = templateSrc.volume;
    GameObject obj = GameObject.Instantiate(templateSrc.gameObject) as GameObject;
    src = obj.GetComponent<AudioSource>();

    AudioExtensions.Cue(src, clip);
    GameObject.DontDestroyOnLoad(obj);
    started = true;
    timer = new FadeTimer();
    loopCount = 0;
    time = 0;

    musicman = MusicManager.Instance;
  }

  void Update()
  {
    autoUpdate = true;
    UpdateInternal();
  }

  public void UpdateMusic()
  {
    if (!autoUpdate)
      UpdateInternal();
  }

  /// <summary>
  /// Keeps the current fade ratio when the music volume changes. At maxVolume 0.8 and a source
  /// volume of 0.4 the ratio is 0.5, so a new volume of 0.6 sets the source to 0.3. With maxVolume
  /// 0 the ratio is taken as 1.
  /// </summary>
  void HandleVolumeUpdate()
  {
    float volume = musicman.musicVolume * baseVolume;
    if (maxVolume != volume)
    {
      float oldVolume = src.volume;
      float prevFade = maxVolume > 0f ? oldVolume / maxVolume : 1f;
      src.volume = prevFade * volume;
      maxVolume = volume;
    }
  }

  void UpdateInternal()
  {
    if (paused) return;

    HandleVolumeUpdate();

    // The play position going backwards means the clip wrapped round, so one more loop is counted.
    if (time > src.time)
      ++loopCount;
    time = src.time;

    if (fading)
    {
      // The timer is stepped by a fixed 1/60 per update, whatever the frame time.
      timer.update(1 / 60f);
      if (timer.ding)
      {
        done = true;
        fading = false;
        src.volume = maxVolume;
        KillMusic();
      }
      else
      {
        src.volume = maxVolume * timer.fade;
      }
    }
    else if ( !clip || (clip.length - src.time <  1/60f) )
    {
      done = true;
    }
  }

  public void StartMusic()
  {
    if (!src.isPlaying)
    {
      maxVolume = baseVolume * musicman.musicVolume;
      src.volume = maxVolume;
      src.Play();
    }
  }

  public void Pause()
  {
    if (!paused && src.isPlaying)
    {
      src.Pause();
      paused = true;
    }
  }

  public void Unpause()
  {
    if (paused)
    {
      src.Play();
      paused = false;
    }
  }

  public void FinishMusic()
  {
    if (this != null)
    {
      float fadeDuration = 1 / 60f;
      // The duration is the beats per minute divided by 60, so 110 gives about 1.83.
      timer.duration = beatsPerMinute() * fadeDuration;
      timer.start();
      fading = true;
    }
  }

  public void KillMusic()
  {
    src.Stop();
    done = true;
  }

  public void Seek(float time)
  {
    src.time = time;
  }

  public bool isDone() { return done; }

  public int beatsPerMinute()
  {
    return mBeatsPerMinute;
  }

  public int beatsPerMeasure()
  {
    return mBeatsPerMeasure;
  }

  public void SetLooping(bool looping)
  {
    src.loop = looping;
  }

  public float timePlayed()
  {
    // Adds whole loops to the position in the current one: 2 loops of a 30 s clip at 12 s gives 72
    // s.
    return loopCount * clip.length + time;
  }

  public void OnDestroy()
  {
    if (src != null)
    {
      GameObject.Destroy(src.gameObject);
      src = null;
    }
  }
}
