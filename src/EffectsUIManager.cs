using UnityEngine;
using ParticlePlayground;

/// <summary>
/// The scene's timing bursts for collected molecules. Instance finds the scene's copy on first
/// use, since lasers read it from their own Awake.
/// </summary>
public class EffectsUIManager : MonoBehaviour
{
    static EffectsUIManager sInstance;

    public static EffectsUIManager Instance
    {
        get
        {
            if (!sInstance) sInstance = FindObjectOfType<EffectsUIManager>();
            return sInstance;
        }
    }

    /// <summary>
    /// Distance in front of the camera at which the UI effects sit.
    /// </summary>
    public float zDepth = 10f;

    public PlaygroundParticlesC goodTiming;
    public PlaygroundParticlesC greatTiming;
    public PlaygroundParticlesC perfectTiming;

    void Awake()
    {
        sInstance = this;
    }

    void OnDestroy()
    {
        if (sInstance == this) sInstance = null;
    }
}
