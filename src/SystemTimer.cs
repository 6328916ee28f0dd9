using UnityEngine;

// unity real-time timer class
//  provides the basic services for advancing clock in deterministic simulations
public class SystemTimer
{
    // data

    // time in seconds
    //  time at previous update
    double mStartTime;
    /// <summary>
    /// Time of the previous Update, used to compute its delta.
    /// </summary>
    double mLastTime;

    // pause support
    double mPauseTime;
    bool mPaused;


    public SystemTimer()
    {
        Start();
    }

    // query/set pause state
    public bool paused
    {
        get { return mPaused; }

        set
        {
            if (value == true)
            {
                Pause();
            }
            else
            {
                Unpause();
            }
        }
    }

    // real time in seconds since start time
    //  this time is affected by application pauses
    double systemTime { get { return Time.realtimeSinceStartup; } }

    // time in seconds since start time
    public float elapsedTime
    {
        get
        {
            // take into account paused state
            if (paused == true)
            {
                // Frozen at the moment of pausing.
                return (float)(mPauseTime - mStartTime);
            }
            else
            {
                return (float)(systemTime - mStartTime);
            }
        }
    }

    // return time in seconds since last query
    public float Update()
    {
        // advance by 0 when paused
        if (paused == true)
        {
            // mLastTime is not advanced while paused. Unpause shifts it forward, so the paused
            // span is never reported as a delta.
            return 0;
        }

        // time in seconds
        double time = systemTime;
        double dt = (time - mLastTime);
        mLastTime = time;

        return (float)dt;
    }

    // reset the clock
    public void Start()
    {
        mStartTime = systemTime;
        mLastTime = mStartTime;
    }

    // allow/acknowledge application pauses
    public void Pause()
    {
        // Repeated calls keep the first pause time. Unpause below is likewise a no-op when not
        // paused.
        if (mPaused == true)
        {
            return;
        }

        mPauseTime = systemTime;
        mPaused = true;
    }

    public void Unpause()
    {
        if (mPaused == false)
        {
            return;
        }

        // shift start and last time forward by the paused duration
        mStartTime += systemTime - mPauseTime;
        // For example, pausing at 10 s and unpausing at 15 s moves both times forward by 5 s.
        mLastTime += systemTime - mPauseTime;

        mPaused = false;
    }
}
