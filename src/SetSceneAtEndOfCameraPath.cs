/*
 * Waits for the CameraPathAnimator on the same object to start, then counts time. On the frame the
 * timer crosses fadeDelay, it begins loading sceneName and either allows activation at once, if
 * the path animation has already ended, or starts a HUD transition. Activation is also allowed
 * when the animation finishes.
 */
using UnityEngine;

public class SetSceneAtEndOfCameraPath : MonoBehaviour
{
    public string sceneName;
    public float fadeDelay;
    /// <summary>
    /// A negative value, the default, makes the fade last for the rest of the path after fadeDelay.
    /// </summary>
    public float fadeDuration = -1;

    private float timer;

    private bool haveStarted;
    private bool hasAnimFinished;

    void StartTimer()
    {
        haveStarted = true;
    }

    void AllowSceneActivation()
    {
        GameManager.Instance.AllowSceneActivation( true, 1f);
        hasAnimFinished = true;
    }

    void OnEnable()
    {
        // The handlers are added each time the component is enabled.
        CameraPathAnimator animator = GetComponent<CameraPathAnimator>();

        animator.AnimationStartedEvent += new CameraPathAnimator.AnimationStartedEventHandler(StartTimer);
        animator.AnimationFinishedEvent += new CameraPathAnimator.AnimationFinishedEventHandler(AllowSceneActivation);
    }

    void Update()
    {
        if (haveStarted == false) return;

        // This is true only on the frame the timer crosses fadeDelay; with fadeDelay 2, timer 1.99
        // and a step of 0.02 it fires. A fadeDelay of 0 fires on the first frame.
        if (timer <= fadeDelay && timer + Time.deltaTime > fadeDelay)
        {
            float duration = fadeDuration;

            if (duration < 0)
            {
                CameraPathAnimator animator = GetComponent<CameraPathAnimator>();

                // For a 10 second path with fadeDelay 2, the fade lasts 8 seconds.
                duration = animator.GetPathDuration() - fadeDelay;
            }

            // The front menu reopens by the source: the memory menu, or the level menu after a
            // level's fourth (last) memory; the credits after the finale return to the level menu.
            if (sceneName == "frontMenu")
            {
                FrontMenu.StartLoading(GameManager.Instance.memoryIndex == 3 ? FrontMenu.Source.LevelEnd : FrontMenu.Source.MemoryEnd);
            }
            else
            {
                // The credits source is set before loading starts.
                if (sceneName == "credits") CreditsMenu.source = FrontMenu.Source.EndCredits;
                GameManager.Instance.StartLoadingScene(sceneName, null);
            }

            if (hasAnimFinished)
            {
                GameManager.Instance.AllowSceneActivation(true,1f);
            }
            else
            {
                HudManager.Instance.StartSceneTransition(duration);
            }
        }

        timer += Time.deltaTime;
    }
}
