using UnityEngine;

/// <summary>
/// Manages any system time interval period.
/// </summary>
public class IntervalTimer
{
    // the real-time timer
    private SystemTimer mTimer;

    // time accumulation
    private float mElapsed;

    // time interval of the timer
    private float mPeriod;

    /// <summary>
    /// Counting starts at construction. The period must be nonzero, or the division in Update
    /// yields infinity or NaN.
    /// </summary>
    public IntervalTimer(float period)
    {
        mTimer = new SystemTimer();
        mElapsed = 0;
        mPeriod = period;
    }

    /// <summary>
    /// The time interval period of this timer.
    /// </summary>
    public float period { get { return mPeriod; } }

    /// <summary>
    /// Whether or not this timer is paused.
    /// </summary>
    public bool paused
    {
        get { return mTimer.paused; }
        set { mTimer.paused = value; }
    }

    /// <summary>
    /// Update the internal time count. 
    /// 
    /// Returns the number of periods that have elapsed since the last update.
    /// </summary>
    public int Update()
    {
        mElapsed += mTimer.Update();

        // Only whole periods are reported and the remainder carries over. For example, with period
        // 1/60 and 0.04 s elapsed, 2 periods are returned and about 0.0067 s is kept for the next
        // update.
        int numPeriods = (int)(mElapsed / mPeriod);

        mElapsed -= numPeriods * mPeriod;

        return numPeriods;
    }

    /// <summary>
    /// Pause timer updates.
    /// </summary>
    public void Pause()
    {
        mTimer.Pause();
    }

    /// <summary>
    /// Unpause timer updates.
    /// </summary>
    public void Unpause()
    {
        mTimer.Unpause();
    }
}
