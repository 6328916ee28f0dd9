using UnityEngine;

/// <summary>
/// Full-screen fade on the OverlayUI prefab: Show fades the screen to a colour, Hide fades it back.
/// Fades run on unscaled time, so they also finish while the simulation is paused (game over).
/// </summary>
public class TransitionOverlay : MonoBehaviour
{
    public delegate void Callback();

    /// <summary>
    /// Raised once when a Show or Hide fade completes, on the frame after its time has run out.
    /// </summary>
    public event Callback OnDone;

    /// <summary>
    /// Full-screen widget tinted to the fade colour; its alpha is the coverage.
    /// </summary>
    public UIWidget fade;

    float mFrom;
    float mTo;
    float mTime;
    float mDuration;
    bool mFading;

    /// <summary>
    /// True from Show until a Hide has faded the screen clear again.
    /// </summary>
    public bool visible { get { return fade.cachedGameObject.activeSelf; } }

    void Awake()
    {
        fade.alpha = 0f;
        fade.cachedGameObject.SetActive(false);
    }

    /// <summary>
    /// The colour applies at once; the alpha fades from its current value, so a Show during a Hide
    /// turns back without a jump.
    /// </summary>
    public void Show(float duration, Color color)
    {
        color.a = fade.alpha;
        fade.color = color;
        fade.cachedGameObject.SetActive(true);
        StartFade(1f, duration);
    }

    public void Hide(float duration)
    {
        StartFade(0f, duration);
    }

    void StartFade(float to, float duration)
    {
        mFrom = fade.alpha;
        mTo = to;
        mTime = 0f;
        mDuration = duration;
        mFading = true;
    }

    void Update()
    {
        if (!mFading) return;

        mTime += Time.unscaledDeltaTime;
        float t = (mDuration > 0f) ? Mathf.Clamp01(mTime / mDuration) : 1f;
        fade.alpha = Mathf.Lerp(mFrom, mTo, t);
        if (t < 1f) return;

        mFading = false;
        if (mTo <= 0f) fade.cachedGameObject.SetActive(false);
        // Handlers usually unsubscribe themselves and may start the next fade.
        if (OnDone != null) OnDone();
    }
}
