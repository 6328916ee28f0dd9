using System;
using UnityEngine;
using HutongGames.PlayMaker;

/// <summary>
/// Notes: Due to latency issues, best thing is to use the callbacks rather than the bool flags
/// </summary>
public class Metronome : MonoBehaviour 
{
	// Singleton
	static private Metronome			sInstance		= null;
	
	// Callback definition
	/// <summary>
	/// Delegate for the callbacks
	/// </summary>
	public delegate void Callback();
	
	public static event Callback 		OnStart;
	public static event Callback		OnBeat;		// each beat is a quarter note
	public static event Callback		OnMeasure;	// each measure contains about 4 beats
	public static event Callback		On8thBeat;
	public static event Callback		On16thBeat;
	public static event Callback		On32ndBeat;
	
	// counters
	private int				mBeatCounter			= 0,
							m8thBeatCounter			= 0,
							m16thBeatCounter		= 0,
							mTotalBeatCounter		= 0,
							mMeasureCounter			= 0;
	
	// timing info
	private int				mBeatsPerMinute			= 0,
							mBeatsPerMeasure		= 0;
	
	private float			mTimePerBeat			= 0f,
							mTimePerMeasure			= 0f,
							mTimePerRhythmFrame		= 0f;
	
	private double			mLastBeatTime			= 0d,
							mLastEighthBeatTime		= 0d,
							mLastSixteenthBeatTime	= 0d,
							mLastMeasureTime		= 0d,
							mLastUpdateTime			= 0d,
							mRunningTime			= 0d;
	private		int			mRhythmFrame			= 0;

	private		bool		executed16thBeat		= false,
							executed8thBeat			= false,
							executed3_16thBeat		= false,
							executed32ndBeat		= false;
	
	// currframe flags
	private bool			hitMeasure				= false,
							hitBeat					= false,
							hitEighthBeat			= false,
							hitSixteenthBeat		= false,
							hitFrame				= false,
							hitThirtySecond			= false;

	// playmaker events
	FsmEvent				onBeatPlaymakerEvent	= null;
	FsmEvent				onMeasurePlaymakerEvent	= null;
	
	// time manager
	private SystemTimer time;

	//general
	private int updateRatio, mFrameNumber, mUpdateNumber;
	private bool running;
	
	// field to be overwritted by created objects
	[SerializeField]
	AudioClip				timeClip				= null;
	
	
	/* PUBLIC INTERFACE */
	
	public bool isRunning{get{return running;}}
	// get the beats per minute setting;
	public int beatsPerMinute 
	{
		get	{ return mBeatsPerMinute; }
	}
	
    // get the beatss per measure setting
	public int beatsPerMeasure 
	{
        get { return mBeatsPerMeasure; }
    }

	public float timePerBeat
	{
		get { return mTimePerBeat; }
	}
	
	public float timePerMeasure
	{
		get { return mTimePerMeasure; }
	}
	
	// get the measure and beat flags
	public bool measure { get{ return hitMeasure; }}
	
	public bool beat { get{ return hitBeat; }}
	
	public bool eighthBeat { get {return hitEighthBeat;}}
	
	public bool sixteenthBeat {get{ return hitSixteenthBeat; }}
	
	// system timer
	public SystemTimer timer
	{ get { return time; }}

	// get time til next beat
	public float timeTilBeat { get{return (float)(mTimePerBeat - (mRunningTime - mLastBeatTime));}}
	// get time til next measure
	public float timeTilMeasure { get{ return (float)(mTimePerMeasure - (mRunningTime - mLastMeasureTime));}}		
	public float timeTilEighthBeat { get{ return (float)((mTimePerBeat / 2.0f) - (mRunningTime - mLastEighthBeatTime));}}		
	
	public bool thirtySecondBeat { get{ return hitThirtySecond;}}

	// check to see if new frame
	public bool frame { get{return hitFrame; }}
	// current frame number
	public int frameNumber { get{return mFrameNumber; }}
	
	public int vsyncNumber { get{return mUpdateNumber; }}
	
	// get the total elapsed playback time 
	public double elapsedTime {	get { return mRunningTime; }}
	
	// get the number of measures elapsed
	public int measureCounter { get { return mMeasureCounter; }	}
	
	// get the number of beats elapsed (since last measure)
	public int beatCounter	{ get { return mBeatCounter; }}
	
	// get the number of eighth beats elapsed (since last measure)
	public int eighthBeatCounter { get { return m8thBeatCounter; }}
	
	// get the number of sixteenth beats elapsed (since last measure)
	public int sixteenthBeatCounter { get { return m16thBeatCounter; }}
	
	// # of ~ms or frame has happened
	public int rhythmFrame { get { return mRhythmFrame; } }
	
	// total beats elapsed since start of track
	public int totalBeats { get { return mTotalBeatCounter; } }

	// get for glabal metronome singleton
	static public Metronome Instance{ get { return sInstance; } }
	
	/* STATIC PUBLIC FUNCTIONS */
	
	/// <summary>
	/// Creates the metronome from the prefab
	/// </summary>
	static public void CreateSingletonIfNecessary()
	{
		// Loads the prefab only on the first call; if the prefab has no Metronome, sInstance stays
		// null and the next call loads it again.
		if (sInstance == null)
		{
			AudioBundle.CreateSingletonIfNecessary();
			GameObject prefab = AudioBundle.Instance.Root.LoadAsset( "MetronomeObject" ) as GameObject;
			GameObject go = GameObject.Instantiate( prefab ) as GameObject;
			if (go)
			{
				Metronome metro = go.GetComponent< Metronome >();
				if (metro)
				{
					sInstance = metro;
				}
			}
			else
			{
				Debug.LogError("Metronome: Failed to load singleton object from Audio Common Bundle");
			}
		}
	}


	void Awake()
	{
		time = new SystemTimer();
		updateRatio = 0;
		mFrameNumber = 0;
		mUpdateNumber = 0;
		running = false;
	}

    // Use this for initialization
    void Start()
    {
		// start system timer
		time.Start();
		
		// do not destroy the metronome when switching levels
		DontDestroyOnLoad(this.transform.gameObject);
		
        // Playmaker stuff
        onBeatPlaymakerEvent	= PlayMakerGlobals.Instance.AddEvent("OnBeat");
        onMeasurePlaymakerEvent = PlayMakerGlobals.Instance.AddEvent("OnMeasure");
		
		// Only fall back to 110 bpm, 4 beats, when nothing called Initialize before Start.
		if (mBeatsPerMinute == 0)
		{
			// default initialization
			Initialize( 110, 4);
		}
    }
    
    void OnDestroy()
    {
    	sInstance = null;
    }
	
    
    // Initialize the timer with these settings
    public void Initialize(int beatsPerMin, int beatsPerMeasure)
    {
    	// Zero would divide by zero above and in the rhythm frame division in InternalUpdate, so
    	// both values must be at least 1.
    	if (beatsPerMin < 1 || beatsPerMeasure < 1)
    		throw new UnityException("That's some bad mojo");
    		
    	// time variables
        mBeatsPerMinute     = beatsPerMin;
        mBeatsPerMeasure    = beatsPerMeasure;
        // One beat lasts 60/bpm seconds; at the default 110 bpm that is about 0.545 s, so a 4-beat
        // measure is about 2.18 s.
        mTimePerBeat        = 60.0f / mBeatsPerMinute;	       
        mTimePerMeasure     = mTimePerBeat * mBeatsPerMeasure;
        // A rhythm frame is a sixteenth of a beat, about 34 ms at 110 bpm; rhythmFrame counts
        // these since Initialize.
        mTimePerRhythmFrame = mTimePerBeat / 16.0f;
        
        // Start the timer
        time.Start();
        
        // debug
        Debug.Log("Metronome Initializing: bpm = " + beatsPerMin + ", time/frame = " + mTimePerRhythmFrame);
		
		// default initialization;
        mLastMeasureTime        = 0.0f;
        mLastBeatTime           = 0.0f;
        mLastEighthBeatTime		= 0.0f;
        mLastSixteenthBeatTime  = 0.0f;
        mLastUpdateTime			= 0.0f;
        executed8thBeat = executed16thBeat = executed3_16thBeat = executed32ndBeat = false;
        
        mFrameNumber			= 0;
        mUpdateNumber			= 0;
        mRunningTime			= 0.0f;
        mRhythmFrame			= 0;
	
		// more time variables
		mTotalBeatCounter		= 0;
		mMeasureCounter			= 0;
		
		// callback
		running = true;
		// OnStart fires on every Initialize, including the default one from Start, so subscribers
		// can see it more than once.
		if (OnStart != null)
			OnStart();
    }	
    
    /// <summary>
    /// Executes the callbacks for registered beats
    /// </summary>
    void Execute32ndBeatCallbacks()
    {
    	if (On32ndBeat != null)
    		On32ndBeat();
    }
    
    void Execute16thBeatCallbacks()
    {
		if (On16thBeat != null)
    		On16thBeat();
    }
    
    /// <summary>
    /// Executes the callbacks for registered Eight Note beats
    /// </summary>
    void Execute8thBeatCallbacks()
    {
    	if (On8thBeat != null)
    		On8thBeat();
    }
    
    /// <summary>
    /// Executes the callbacks for registered beats
    /// </summary>
    void ExecuteBeatCallbacks()
    {
    	if (OnBeat != null)
    		OnBeat();
		// The PlayMaker broadcast happens even when no C# listener is attached.
		PlayMakerFSM.BroadcastEvent( onBeatPlaymakerEvent );
    }
    
    /// <summary>
    /// Executes the callbacks for registered measures
    /// </summary>
    void ExecuteMeasureCallbacks()
    {
    	if (OnMeasure != null)
    		OnMeasure();
    	PlayMakerFSM.BroadcastEvent(onMeasurePlaymakerEvent);
    }
    

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Time comes from SystemTimer, so pausing it through OnPause also stops the beat clock.
		float dt = time.Update();
		if(running)
			InternalUpdate(dt);
		// Zeroed after InternalUpdate so the next frame clears the hit flags again.
		updateRatio = 0;
		mUpdateNumber++;
	}

	/// <summary>
	/// Raises the pause event.
	/// </summary>
	void OnPause()
	{
		time.Pause();
	}
	/// <summary>
	/// Raises the unpause event.
	/// </summary>
	void OnUnpause()
	{
		time.Unpause();
	}

	/// <summary>
	/// Internals the update.
	/// </summary>
	/// <param name='dt'>
	/// Dt.
	/// </param>
	void InternalUpdate(float dt)
	{
		// check if new frame
		if (updateRatio == 0) 
		{ 
			// reset flags
			hitMeasure                  = false;
			hitBeat                     = false;
			hitEighthBeat               = false;
			hitSixteenthBeat            = false;
			hitFrame					= false;
			hitThirtySecond				= false;
		}
		// update operations
		mRunningTime                    += dt;
		mRhythmFrame                    =  (int)(mRunningTime / mTimePerRhythmFrame);

		// Each threshold is pulled in by half a frame, so an event fires on the frame nearest its
		// time instead of always the frame after it.
		if (mRunningTime - mLastMeasureTime >= mTimePerMeasure - dt / 2.0) // measure check
		{
			// Boundaries advance by exact steps instead of snapping to mRunningTime, so timing
			// error does not build up over many beats.
			mLastMeasureTime                += mTimePerMeasure;
			mLastBeatTime                   += mTimePerBeat;
			mLastEighthBeatTime             += (mTimePerBeat / 2.0f);
			mLastSixteenthBeatTime          += (mTimePerBeat / 4.0f);
			
			// Beat, 8th and 16th counters restart at 0 on each measure, while the total beat count
			// keeps rising.
			mBeatCounter                    =  0;
			m8thBeatCounter                 =  0;
			m16thBeatCounter                =  0;
			
			mTotalBeatCounter               += 1;
			mMeasureCounter                 += 1;
			
			// Only one branch runs per frame; a downbeat fires measure, beat, 8th, 16th and 32nd
			// callbacks together, in that order.
			ExecuteMeasureCallbacks();	
			ExecuteBeatCallbacks();
			Execute8thBeatCallbacks();
            Execute16thBeatCallbacks();
			Execute32ndBeatCallbacks();
			
			executed8thBeat = false;
			executed16thBeat = false;
			executed3_16thBeat = false;
			hitMeasure                  =  true;	
			hitBeat						=  true;
			hitEighthBeat               =  true;
            hitSixteenthBeat            =  true;
			hitThirtySecond				=  true;
			
			executed32ndBeat			=  false;
		} 
		else if (mRunningTime - mLastBeatTime >= mTimePerBeat - dt / 2.0) // beat check
		{
			mLastBeatTime                   +=  mTimePerBeat;
			mLastEighthBeatTime             +=  (mTimePerBeat / 2.0f);
			mLastSixteenthBeatTime          +=  (mTimePerBeat / 4.0f);
			
			m8thBeatCounter                 +=  1;
			m16thBeatCounter                +=  1;
			mBeatCounter                    +=  1;
			
			mTotalBeatCounter               +=  1;
			
			ExecuteBeatCallbacks();
			Execute8thBeatCallbacks();
			Execute16thBeatCallbacks();
			Execute32ndBeatCallbacks();
			
			executed8thBeat = false;
			executed16thBeat = false;
			executed3_16thBeat = false;
			hitBeat						=  true;
			hitEighthBeat               =  true;
            hitSixteenthBeat            =  true;
			hitThirtySecond				=  true;

			executed32ndBeat			=  false;
		}
		else if( executed32ndBeat == false && mRunningTime - mLastBeatTime >= mTimePerBeat * 7.0/8.0 - dt / 2.0) //7/8ths beat check
		{
			// The odd 32nd branches share one flag that every 16th, 8th and beat step clears, and each
			// ends where the next step's time begins, so it fires once, in its own eighth.
			executed32ndBeat			=  true;
			hitThirtySecond				=  true;
			Execute32ndBeatCallbacks();
		}
		else if( executed3_16thBeat == false && mRunningTime - mLastBeatTime >= mTimePerBeat * 6.0/8.0 - dt / 2.0) // 6/8ths beat check
		{
			mLastSixteenthBeatTime          +=  (mTimePerBeat / 4.0f);

			// in 16th beat
			m16thBeatCounter                +=  1;
			
			Execute16thBeatCallbacks();
			Execute32ndBeatCallbacks();
			
			executed3_16thBeat = true;
			hitSixteenthBeat            =  true;
			hitThirtySecond				=  true;
			
			executed32ndBeat			=  false;
		}
		else if( executed32ndBeat == false && mRunningTime - mLastBeatTime >= mTimePerBeat * 5.0/8.0 - dt / 2.0 && mRunningTime - mLastBeatTime < mTimePerBeat * 6.0/8.0 - dt / 2.0) //5/8ths beat check
		{
			executed32ndBeat			=  true;
			hitThirtySecond				=  true;
			Execute32ndBeatCallbacks();
		}
		else if( executed8thBeat == false && mRunningTime - mLastBeatTime >= mTimePerBeat * 4.0/8.0 - dt / 2.0) // 4/8ths (half) beat check
		{
			mLastEighthBeatTime             +=  (mTimePerBeat / 2.0f);
			mLastSixteenthBeatTime          +=  (mTimePerBeat / 4.0f);
			
			// in 8th beat
			m8thBeatCounter                 +=  1;
			// in 16th beat
			m16thBeatCounter                +=  1;
			
			Execute8thBeatCallbacks();
			Execute16thBeatCallbacks();
			Execute32ndBeatCallbacks();

			executed8thBeat = true;
			hitEighthBeat               =  true;
			hitSixteenthBeat            =  true;
			hitThirtySecond				=  true;
			
			executed32ndBeat			=  false;
		}
		else if( executed32ndBeat == false && mRunningTime - mLastBeatTime >= mTimePerBeat * 3.0/8.0 - dt / 2.0 && mRunningTime - mLastBeatTime < mTimePerBeat * 4.0/8.0 - dt / 2.0) //3/8ths beat check
		{
			executed32ndBeat			=  true;
			hitThirtySecond				=  true;
			Execute32ndBeatCallbacks();
		}
		else if( executed16thBeat == false && mRunningTime - mLastBeatTime >= mTimePerBeat * 2.0/8.0 - dt / 2.0) // 2/8ths beat check
		{
			mLastSixteenthBeatTime          +=  (mTimePerBeat / 4.0f);

			// in 16th beat
			m16thBeatCounter                +=  1;
			
			Execute16thBeatCallbacks();
			Execute32ndBeatCallbacks();
			
			executed16thBeat = true;
			hitSixteenthBeat            =  true;
			hitThirtySecond				=  true;
			
			executed32ndBeat			=  false;
		}
		else if( executed32ndBeat == false && mRunningTime - mLastBeatTime >= mTimePerBeat * 1.0/8.0 - dt / 2.0 && mRunningTime - mLastBeatTime < mTimePerBeat * 2.0/8.0 - dt / 2.0) //1/8ths beat check
		{
			executed32ndBeat			=  true;
			hitThirtySecond				=  true;
			Execute32ndBeatCallbacks();
		}
		
		// end operations
		updateRatio++;
	}
}
