/*
 * Scrolls the credits upward and leaves through a scene transition when the timer runs out or the
 * player skips. Start cues credits music unless a track is already cued, and the first Update sets
 * the current music and starts front-menu loading with the static source. Each frame the scroll
 * list moves by an aspect-scaled speed and duration counts down. Once the transition has finished
 * and the scene is loaded, activation is allowed. Escape or gamepad cancel skip by killing the
 * music and starting the transition, which starts only once.
 */
using UnityEngine;
using atrophy;

class CreditsMenu : MonoBehaviour 
{
    /// <summary>
    /// Static, defaulting to OptionsMenuCredits, and passed to FrontMenu.StartLoading on the first
    /// frame.
    /// </summary>
    public static FrontMenu.Source source = FrontMenu.Source.OptionsMenuCredits;

    bool mTransitioning;
    bool mTransitionDone;

    public System.Collections.Generic.List<Transform> scrollList = new System.Collections.Generic.List<Transform>();
    public float speed = 0.5f;
    public float duration = 10.0f;
 
    public bool firstUpdate = true;

    private void Awake()
    {
        firstUpdate = true;
    }

    private void OnEnable() 
    {
        GameManager.ShowMouseCursor("credits", true);
        Gamepad.OnButtonDown += OnGamepadButtonDown;
    }

    private void OnDisable() 
    {
        GameManager.ShowMouseCursor("credits", false);
        Gamepad.OnButtonDown -= OnGamepadButtonDown;
    }

    void Start()
    {
        if (!MusicManager.Instance.nextTrackCued)
        {
            MusicManager.Instance.CueMusic(MusicChoice.kCredits);
            MusicManager.Instance.WaitForLoad(false);
        }
        Xbone.SetPresence("richPresEnding");
    }

    void OnTransitionDone()
    {
        HudManager.Instance.transition.OnDone -= OnTransitionDone;

        mTransitionDone = true;
    }
    
    void StartTransition()
    {
        // Guards against repeated calls from the timer, Escape and gamepad cancel.
        if (mTransitioning) {
            return;
        }

        HudManager.Instance.transition.OnDone += OnTransitionDone;
        HudManager.Instance.StartSceneTransition(1f);

        mTransitioning = true;
    }

    
    void Update()
    {
        if (firstUpdate) {
            MusicManager.Instance.SetCurrentMusic();
            FrontMenu.StartLoading(source);
            firstUpdate = false;
        }

        float horizontalAspectRatio = UICamera.list[0].cachedCamera.aspect;
        // The factor is 1 at 16:9 and grows on narrower screens; at 4:3 (aspect 1.333) it is 1.778
        // / 1.333 = 1.333, so the credits scroll faster.
        float heyJustSayingItsAnAspectRatioNotAScalarAndItsKindOfMoreOfAHackThanSomethingWeShouldLink = 16f / 9f / horizontalAspectRatio;

        float deltaY = this.speed * heyJustSayingItsAnAspectRatioNotAScalarAndItsKindOfMoreOfAHackThanSomethingWeShouldLink * Time.deltaTime;
        for (int i = 0; i < this.scrollList.Count; ++i) {
            Vector3 pos = this.scrollList[i].position;
            pos.y += deltaY;
            this.scrollList[i].position = pos;
        }

        // Checked first so activation waits for both the fade and the load; until then the other
        // branches keep running, and StartTransition ignores repeats.
        if (mTransitionDone && GameManager.Instance.isSceneLoaded) {
            GameManager.Instance.AllowSceneActivation(true, 1f);
        } else if (Input.GetKeyDown(KeyCode.Escape)) {
            Skip();
        } else if (this.duration < Time.deltaTime) {
            StartTransition();
        } else {
            this.duration -= Time.deltaTime;
        }
    }

    public void Skip()
    {
        MusicManager.Instance.KillMusic();

        StartTransition();
    }

    private void OnGamepadButtonDown(Gamepad gamepad, int buttonIndex, uint alias)
    {
        // Requires both this menu and the gamepad to be allowed input.
        if (InputManager.CanReceiveInput(this) && InputManager.CanReceiveInput(gamepad))
        {
            if (GameInput.IsMenuCancel(alias))
            {
                Skip();
            }
        }
    }
}
