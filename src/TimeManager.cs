/*
 * A singleton component that CreateSingletonIfNecessary adds to a given GameObject. Both Update
 * and FixedUpdate ask an IntervalTimer for the number of whole 1/60 s steps elapsed. Pausing stops
 * that timer and sets Time.timeScale to 0.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    public delegate void TimeCallback( float dt );

    private static TimeManager sInstance = null;
    public static TimeManager Instance
    {
        get { return sInstance; }
    }

    public static void CreateSingletonIfNecessary( GameObject go )
    {
        if (sInstance == null)
        {
            sInstance = go.AddComponent<TimeManager>();
        }
    }

    // tick timer

    private IntervalTimer mSimulationTimer;
    void Start()
    {
        // At 1/60 s, an elapsed 0.04 s gives 2 steps and carries about 0.0067 s to the next call.
        mSimulationTimer = new IntervalTimer( 1 / 60.0f );
    }

    /// <summary>
    /// Called from both Update and FixedUpdate, so elapsed time goes to whichever call comes first.
    /// </summary>
    void UpdateSimulation()
    {
        // get the number of steps to take
        int numSteps = mSimulationTimer.Update();

        // avoid lockup if a large time delta has occurred
        if (Application.isEditor && numSteps > 600)
        {
            Debug.Log( "TimeManager: large time discrepency" );
            numSteps = 1;
        }
    }

    void FixedUpdate()
    {
        UpdateSimulation();
    }

    void Update()
    {
        UpdateSimulation();
    }

    public bool isSimulationPaused
    {
        // The null check covers calls made before Start has created the timer.
        get { return mSimulationTimer != null && mSimulationTimer.paused; }
    }

    // pause simulation support

    public void PauseSimulation()
    {
        mSimulationTimer.Pause();

        Time.timeScale = 0.0f;
    }

    public void UnpauseSimulation()
    {
        mSimulationTimer.Unpause();

        Time.timeScale = 1.0f;
    }
}
