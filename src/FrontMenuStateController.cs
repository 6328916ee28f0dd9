using UnityEngine;

/// <summary>
/// The front scene's controller. Whoever leaves for the front menu cues its music through
/// FrontMenu.StartLoading, so it loads with the scene; once the scene runs, this opens the menu for
/// the source the front menu was entered from, after the intro cutscene on a boot that should show
/// it.
/// </summary>
public class FrontMenuStateController : MonoBehaviour
{
	/// <summary>
	/// Camera path played as the intro cutscene; without one the menu opens at once.
	/// </summary>
	public CameraPathAnimator introCutscene;

	private bool mWatchingIntroCutscene;
	private FrontMenu mFrontMenu;

	public bool watchingIntroCutscene
	{
		get
		{
			return mWatchingIntroCutscene;
		}
	}

	/// <summary>
	/// The intro plays on boot until a memory has been completed (see PhaseManager). Invalid means
	/// the game started in this scene, which is a boot too.
	/// </summary>
	private static bool WantsIntro(FrontMenu.Source source)
	{
		return (source == FrontMenu.Source.Boot || source == FrontMenu.Source.Invalid) && GameOptions.introMovie;
	}

	/// <summary>
	/// Cues the intro music for a boot that shows the intro, otherwise the menu music of the
	/// current level (track 1 before any level, e.g. level index -1 or 0), unless a track is
	/// already cued.
	/// </summary>
	public static void StartLoadingMusic(FrontMenu.Source source)
	{
		if (MusicManager.Instance == null || MusicManager.Instance.nextTrackCued)
		{
			return;
		}

		if (WantsIntro(source))
		{
			MusicManager.Instance.CueMusic(MusicChoice.kIntro);
		}
		else
		{
			MusicManager.Instance.CueMenuMusic(Mathf.Max(1, GameManager.Instance.levelIndex + 1));
		}
	}

	private void Start()
	{
		mFrontMenu = FindObjectOfType<FrontMenu>();

		if (introCutscene && WantsIntro(FrontMenu.source))
		{
			Debug.Log("playing intro cutscene");
			mWatchingIntroCutscene = true;
			// Nothing is cued yet when the game started in this scene.
			StartLoadingMusic(FrontMenu.source);
			MusicManager.Instance.SetCurrentMusic();
			introCutscene.AnimationFinishedEvent += OnIntroFinished;
			introCutscene.Play();
		}
		else
		{
			OpenMenu();
		}
	}

	private void OnDestroy()
	{
		if (introCutscene)
		{
			introCutscene.AnimationFinishedEvent -= OnIntroFinished;
		}
	}

	private void OnIntroFinished()
	{
		introCutscene.AnimationFinishedEvent -= OnIntroFinished;
		mWatchingIntroCutscene = false;
		OpenMenu();
	}

	private void OpenMenu()
	{
		if (mFrontMenu)
		{
			mFrontMenu.OpenMenuBasedOnSource();
		}
	}
}
