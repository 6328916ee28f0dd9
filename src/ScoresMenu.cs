using UnityEngine;
using atrophy;

/// <summary>
/// The scores modal: a page of the leaderboard of the memory selected in the main menu, one entry
/// per ScoreRow under the modal. Filter, difficulty and page are stepped by the pad or the modal's
/// buttons, each retrieving again; cancel closes the modal.
/// </summary>
public class ScoresMenu : MonoBehaviour
{
    private FrontMenu mFrontMenu;
    private ScoreRow[] mRows;

    private Leaderboard.Filter mFilter;
    private Game.Difficulty mDifficulty;
    private int mPage;

    private Leaderboard mLeaderboard;
    private Leaderboard.GetTransaction mRequest;

    private bool allowInput
    {
        get
        {
            return InputManager.CanReceiveInput(this) &&
                !GameManager.Instance.isLoadingScene &&
                !HudManager.Instance.transition.visible;
        }
    }

    private void Awake()
    {
        mFrontMenu = (FrontMenu)Object.FindObjectOfType(typeof(FrontMenu));
        // Hidden rows count too, so the page size stays the same after a short page.
        mRows = GetComponentsInChildren<ScoreRow>(true);
    }

    private void OnEnable()
    {
        // Each opening starts over: first filter, the options' difficulty, first page.
        mFilter = Leaderboard.Filter.None;
        mDifficulty = Game.difficulty;
        mPage = 0;
        Retrieve();

        Gamepad.OnButtonDown += OnButtonDown;
    }

    private void OnDisable()
    {
        Gamepad.OnButtonDown -= OnButtonDown;

        StopRetrieving();
    }

    /// <summary>
    /// The board of the memory selected in the main menu's rings; while the level ring is shown,
    /// the selected level's first memory.
    /// </summary>
    private Leaderboard FindLeaderboard()
    {
        MainMenu menu = mFrontMenu.mainMenu;
        int levelIndex = menu.levelMenu.selectedIndex;
        int memoryIndex = (menu.IsLevelMenu ? 0 : menu.memoryMenus[levelIndex].selectedIndex);
        return Game.GetMemoryLeaderboard(levelIndex, memoryIndex, mDifficulty);
    }

    private void Retrieve()
    {
        StopRetrieving();

        mLeaderboard = FindLeaderboard();
        if (mLeaderboard == null)
        {
            return;
        }

        Debug.Log("retrieving scores " + mLeaderboard.name + ", " + mFilter + ", page " + mPage);
        mLeaderboard.OnGetFinished += OnGetFinished;
        mRequest = mLeaderboard.RetrieveScoresAsync(mFilter, Game.primaryUser, mPage * mRows.Length, mRows.Length);
    }

    /// <summary>
    /// A request still pending is aborted, so a late result never fills the rows of another board,
    /// filter or page.
    /// </summary>
    private void StopRetrieving()
    {
        if (mRequest != null)
        {
            mRequest.Abort();
            mRequest = null;
        }

        if (mLeaderboard != null)
        {
            mLeaderboard.OnGetFinished -= OnGetFinished;
            mLeaderboard = null;
        }
    }

    private void OnGetFinished(Leaderboard leaderboard, Leaderboard.GetResult result)
    {
        mRequest = null;

        Leaderboard.Entry[] scores = result.scores;
        for (int i = 0; i < mRows.Length; ++i)
        {
            if (i < scores.Length)
            {
                mRows[i].Set(scores[i]);
            }
            else
            {
                mRows[i].Hide();
            }
        }
    }

    public void NextFilter()
    {
        if (!allowInput) { return; }

        // None, Friends, Nearby, then None again. Each filter starts at its first page.
        mFilter = (Leaderboard.Filter)(((int)mFilter + 1) % System.Enum.GetValues(typeof(Leaderboard.Filter)).Length);
        mPage = 0;
        Retrieve();
        GUISFXManager.Instance.PlayClick();
    }

    public void NextDifficulty()
    {
        if (!allowInput) { return; }

        mDifficulty = (Game.Difficulty)(((int)mDifficulty + 1) % System.Enum.GetValues(typeof(Game.Difficulty)).Length);
        mPage = 0;
        Retrieve();
        GUISFXManager.Instance.PlayClick();
    }

    public void PrevPage()
    {
        if (!allowInput || mPage == 0) { return; }

        mPage--;
        Retrieve();
        GUISFXManager.Instance.PlayMoveFocus();
    }

    public void NextPage()
    {
        if (!allowInput) { return; }

        mPage++;
        Retrieve();
        GUISFXManager.Instance.PlayMoveFocus();
    }

    public void Close()
    {
        if (!allowInput) { return; }

        mFrontMenu.OpenScores(false);
        GUISFXManager.Instance.PlayBack();
    }

    private void Update()
    {
        if (allowInput)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }
    }

    private void OnButtonDown(Gamepad gamepad, int buttonIndex, uint alias)
    {
        if (allowInput && InputManager.CanReceiveInput(gamepad))
        {
            if (GameInput.IsMenuCancel(alias))
            {
                Close();
            }
            else if (GameInput.IsMenuFilter(alias))
            {
                NextFilter();
            }
            else if (GameInput.IsMenuDifficulty(alias))
            {
                NextDifficulty();
            }
            else if (GameInput.IsMenuPrevPage(alias))
            {
                PrevPage();
            }
            else if (GameInput.IsMenuNextPage(alias))
            {
                NextPage();
            }
        }
    }
}
