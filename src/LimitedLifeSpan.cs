using UnityEngine;

/// <summary>
/// A popup created through PoolManager that returns itself to its pool once its time is up. Each
/// activation starts the time again, so a reused instance lives as long as a new one.
/// </summary>
public class LimitedLifeSpan : MonoBehaviour
{
    public float lifeSpan = 1f;

    float mTimeLeft;

    void OnEnable()
    {
        mTimeLeft = lifeSpan;
    }

    void Update()
    {
        // Scaled time, so a popup stays on screen while the game is paused.
        if (mTimeLeft <= 0f) return;
        mTimeLeft -= Time.deltaTime;
        if (mTimeLeft <= 0f) PoolManager.Instance.Recycle(gameObject);
    }
}
