using UnityEngine;

public class SetSceneAtEndOfCameraPath : MonoBehaviour
{
    public string sceneName;
    public float fadeDelay;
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
        CameraPathAnimator animator = GetComponent<CameraPathAnimator>();

        animator.AnimationStartedEvent += new CameraPathAnimator.AnimationStartedEventHandler(StartTimer);
        animator.AnimationFinishedEvent += new CameraPathAnimator.AnimationFinishedEventHandler(AllowSceneActivation);
    }

    void Update()
    {
        if (haveStarted == false) return;

        if (timer <= fadeDelay && timer + Time.deltaTime > fadeDelay)
        {
            float duration = fadeDuration;

            if (duration < 0)
            {
                CameraPathAnimator animator = GetComponent<CameraPathAnimator>();

                duration = animator.GetPathDuration() - fadeDelay;
            }

            GameManager.Instance.StartLoadingScene(sceneName, null);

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
