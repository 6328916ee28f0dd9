/*
 * Plays an intro, a looping middle and an outro, crossfading between them on two AudioSources.
 * srcs[0] holds the part playing or fading in, and srcs[1] holds the next cued part or the one
 * fading out; the two are swapped at each crossfade. UpdateInternal runs the states from kIntro
 * through kLoop to kOutro and kDone, and the state setter cues the outro when kOutro is entered.
 * BreakLoop lets the loop end into the outro, while FinishMusic instead fades everything out over
 * two beats.
 */
using UnityEngine;

public class ThreePartMusic : MonoBehaviour, MusicInterface
{
  public int mBeatsPerMinute = 110;
  public int mBeatsPerMeasure = 4;

  public AudioClip intro;
  public AudioClip loop;
  public AudioClip outro;

  /// <summary>
  /// These are crossfade lengths in seconds; each crossfade starts that long before the end of the
  /// intro or loop clip.
  /// </summary>
  public float loopTrans;
  public float outroTrans;

  public AudioSource musicTemplateSource;
  AudioSource[] srcs;

  bool transitioning;
  float elapsedClipTime;
  float baseVolume;
  float maxVolume;
  bool firstUpdate = true;

  public float volume { get { return maxVolume; } }

  bool started;
  bool breakLoop;
  bool paused;
  int loopCount;
  float introTime;
  float loopTime;
  float outroTime;
  float thisLoopTime;
  FadeTimer timer;
  /// <summary>
  /// This is the backing field for state. Writing stater directly, as the abort fade does, skips
  /// the setter's outro cueing.
  /// </summary>
  ThreePartMusicState stater = ThreePartMusicState.kInit;

  MusicManager musicman;

  bool autoUpdate;

  /// <summary>
  /// FinishMusic captures these source volumes so the abort fade scales down from where each source
  /// was.
  /// </summary>
  float abort0volume;
  float abort1volume;

  void Awake()
  {
    srcs = new AudioSource[2];
    timer = new FadeTimer();
    GameObject obj = GameObject.Instantiate(musicTemplateSource.gameObject) as GameObject;
    srcs[0] = obj.GetComponent<AudioSource>();
    srcs[0].loop = false;
    srcs[0].clip = intro;
    GameObject.DontDestroyOnLoad(obj);

    obj = GameObject.Instantiate(musicTemplateSource.gameObject) as GameObject;
    srcs[1] = obj.GetComponent<AudioSource>();
    srcs[1].loop = false;
    srcs[1].clip = loop;
    GameObject.DontDestroyOnLoad(obj);
    baseVolume = srcs[0].volume;

    AudioExtensions.Cue(srcs[0], intro);
    AudioExtensions.Cue(srcs[1], loop);

    started = true;
    firstUpdate = true;
    loopCount = 0;
    introTime = 0;
    loopTime = 0;
    outroTime = 0;
    thisLoopTime = 0;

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
  /// Only playing sources are rescaled, each keeping its own fade ratio against maxVolume, since
  /// both can be mid-crossfade.
  /// </summary>
  void HandleVolumeUpdate()
  {
    float volume = musicman.musicVolume * baseVolume;
    if (maxVolume != volume)
    {
      if (srcs[0].isPlaying)
      {
        float oldVolume0 = srcs[0].volume;
        float prevFade0 = maxVolume > 0f ? oldVolume0 / maxVolume : 1f;
        srcs[0].volume = prevFade0 * volume;
      }

      if (srcs[1].isPlaying)
      {
        float oldVolume1 = srcs[1].volume;
        float prevFade1 = maxVolume > 0f ? oldVolume1 / maxVolume : 1f;
        srcs[1].volume = prevFade1 * volume;
      }

      maxVolume = volume;
    }
  }

  void UpdateInternal()
  {
    if (paused) return;

    HandleVolumeUpdate();

    if (transitioning)
    {
      // The timer takes a fixed 1/60 step. While it runs, srcs[0] rises by gain and srcs[1] falls
      // by fade. When it dings the state moves on, and going from kLoop to kOutro cues the outro
      // on srcs[1], the source that just faded.
      timer.update(1 / 60f);
      if (timer.ding)
      {
        switch (state)
        {
          case ThreePartMusicState.kIntro:
            state = ThreePartMusicState.kLoop;
            break;
          case ThreePartMusicState.kLoop:
            state = ThreePartMusicState.kOutro;
            break;
          default: Debug.LogError("HackMusic.Update() - transition checking, we're in a state that we shouldn't be"); break;
        }
        transitioning = false;
      }
      srcs[0].volume = timer.gain * maxVolume;
      srcs[1].volume = timer.fade * maxVolume;
    }
    else
    {
      switch (state)
      {
        case ThreePartMusicState.kIntro:
          introTime = srcs[0].time;
          // With a 20 s intro and a loopTrans of 2, mark is 18. At 17.99 s howClose is 0.01, below
          // 0.025, so the crossfade timer starts with 2.01. A late update makes howClose negative
          // and the fade shorter.
          float mark = intro.length - loopTrans;
          float howClose = mark - srcs[0].time;
          // time to transition?
          if (howClose < 0.025)
          {
            timer.start(loopTrans + howClose);
            transitioning = true;

            // set up for crossfading
            AudioSource temp = srcs[0];
            // The cued loop becomes srcs[0] and starts silent, and the intro moves to srcs[1] to
            // fade out.
            srcs[0] = srcs[1];
            srcs[1] = temp;
            srcs[0].volume = 0;
            srcs[0].loop = true;
            srcs[0].Play();

            Debug.Log("HackMusic.Update() - transitioning from intro to loop");
          }
          break;
        case ThreePartMusicState.kLoop:
          // The position going backwards means the loop wrapped round, and loopTime counts every
          // completed pass plus the current one.
          if (thisLoopTime > srcs[0].time)
          {
            ++loopCount;

          }

          thisLoopTime = srcs[0].time;
          loopTime = loop.length * loopCount + thisLoopTime;

          // time to try to exit?
          if (breakLoop)
          {
            // This runs only after BreakLoop has cued the outro on srcs[1] and cleared looping on
            // srcs[0]. The same 0.025 s rule starts the crossfade outroTrans before the loop's
            // end.
            mark = loop.length - outroTrans;
            howClose = mark - srcs[0].time;

            if (howClose < 0.025f)
            {
              timer.start(outroTrans + howClose);
              transitioning = true;
              // The cued outro becomes srcs[0] and rises while the loop, now in srcs[1], falls.
              AudioSource temp = srcs[0];
              srcs[0] = srcs[1];
              srcs[1] = temp;
              srcs[0].loop = false;
              srcs[0].volume = 0;

              srcs[0].Play();

              Debug.Log("HackMusic.Update() - transitioning from loop to outro");
              Debug.LogError("OMFGBBQ ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            }
          }
          break;
        case ThreePartMusicState.kOutro:
          outroTime = srcs[0].time;
          float left = outro.length - srcs[0].time;
          // kDone is reached within 0.025 s of the outro's end, and that is what isDone reports.
          if (left < 0.025f)
          {
            state = ThreePartMusicState.kDone;
            Debug.Log("HackMusic.Update() - outro done");
          }
          break;
        case ThreePartMusicState.kAbort:
          timer.update(1 / 60f);
          srcs[0].volume = abort0volume * timer.fade;
          srcs[1].volume = abort1volume * timer.fade;
          if (timer.ding)
            stater = ThreePartMusicState.kDone;
          break;
        default: break;
      }
    }
  }

  /// <summary>
  /// Resets all playback flags and recues the intro and loop, so a finished or aborted player can
  /// be started again.
  /// </summary>
  public void StartMusic()
  {
    maxVolume = baseVolume * musicman.musicVolume;

    // Only logs. Playback restarts from the intro anyway, on the sources as Awake cued them.
    if (state != ThreePartMusicState.kInit && state != ThreePartMusicState.kDone)
      Debug.LogError("ThreePartMusic: trying to play music when already playing");
    AudioExtensions.Cue(srcs[0], intro);
    AudioExtensions.Cue(srcs[1], loop);
    srcs[0].loop = false;
    srcs[1].loop = false;
    transitioning = false;
    breakLoop = false;
    loopCount = 0;
    thisLoopTime = 0;
    srcs[0].volume = maxVolume;
    srcs[0].Play();
    Debug.Log("ThreePartMusic.Play() - clip \"" + srcs[0].clip.name + "\" is playing");
    state = ThreePartMusicState.kIntro;
  }

  public void KillMusic()
  {
    if (srcs[0].isPlaying) srcs[0].Stop();
    if (srcs[1].isPlaying) srcs[1].Stop();
    // kPreplay is not kDone, so isDone stays false after a kill.
    state = ThreePartMusicState.kPreplay;
  }
  public void FinishMusic()
  {
    state = ThreePartMusicState.kAbort;
    // The fade lasts two beats: if a beat takes 0.5 s, the fade takes 1 s.
    float oneBeat = Metronome.Instance.timePerBeat;
    timer.start(2 * oneBeat);
    abort0volume = srcs[0].volume;
    abort1volume = srcs[1].volume;
  }

  public void Pause()
  {
    if (paused)
    {
      Debug.LogError("HackMusic.Pause() - pausing when we are already paused");
    }
    else
    {
      paused = true;
      srcs[0].Pause();
      // srcs[1] only plays during a crossfade, so it is paused and resumed only then.
      if (transitioning)
        srcs[1].Pause();
    }
  }

  public void Unpause()
  {
    if (!paused)
    {
      Debug.LogError("HackMusic.Unpause() - unpausing when we are not paused");
    }
    else
    {
      paused = false;
      srcs[0].Play();
      if (transitioning)
        srcs[1].Play();
    }
  }

  /// <summary>
  /// Turning looping off on srcs[0] lets the current pass end, and the outro is cued on srcs[1] for
  /// the kLoop exit check.
  /// </summary>
  public void BreakLoop()
  {
    breakLoop = true;
    srcs[0].loop = false;
    AudioExtensions.Cue(srcs[1], outro);
    srcs[1].loop = false;
  }

  void OnDestroy()
  {
    Debug.Log("HackMusic.OnDestroy() - On destroy?");
    if (srcs != null)
    {
      if (srcs[0] != null)
        GameObject.Destroy(srcs[0].gameObject);
      srcs[0] = null;

      if (srcs[1] != null)
        GameObject.Destroy(srcs[1].gameObject);
      srcs[1] = null;
    }
    srcs = null;
  }

  /// <summary>
  /// This is the sum of the last recorded position in each part; loopTime already includes
  /// completed loops.
  /// </summary>
  public float timePlayed()
  {
    return introTime + loopTime + outroTime;
  }

  public void Seek(float time)
  {

  }

  public bool isDone()
  {
    if (state == ThreePartMusicState.kDone)
      return true;

    return false;
  }

  public int beatsPerMinute()
  {
    return mBeatsPerMinute;
  }

  public int beatsPerMeasure()
  {
    return mBeatsPerMeasure;
  }

  public ThreePartMusicState state
  {
    get { return stater; }
    // The old state is compared before stater is overwritten, and entering kOutro from kLoop or
    // kIntro cues the outro on srcs[1].
    set
    {
      if (state == ThreePartMusicState.kLoop && value == ThreePartMusicState.kOutro)
      {
        AudioExtensions.Cue(srcs[1], outro);
      }
      else if (state == ThreePartMusicState.kIntro && value == ThreePartMusicState.kOutro)
      {
        AudioExtensions.Cue(srcs[1], outro);
      }
      stater = value;
    }
  }
}
