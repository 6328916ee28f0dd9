using UnityEngine;

/// <summary>
/// Every scene holds one: the first to wake creates the game's singletons (kept across scenes);
/// the later ones find them there. A level scene started on its own plays the debug memory.
/// </summary>
public class MakeGameManager : MonoBehaviour
{
    public int debugLevelIndex = 0;
    public int debugMemoryIndex = 0;

    bool mCreatedSingletons;

    void Awake()
    {
        if (GameManager.Instance != null)
            return;

        Debug.Log("MakeGameManager: creating singletons");
        mCreatedSingletons = true;

        // GameManager first: it begins the platform layer and loads the overlay that HudManager uses.
        GameManager.CreateSingletonIfNecessary(gameObject);
        HudManager.CreateSingletonIfNecessary(gameObject);
        TimeManager.CreateSingletonIfNecessary(gameObject);
        InputManager.CreateSingletonIfNecessary(gameObject);
        MusicManager.CreateSingletonIfNecessary();
        Metronome.CreateSingletonIfNecessary();

        string level = Application.loadedLevelName;
        if (!string.IsNullOrEmpty(level) && level != "frontMenu")
        {
            Debug.Log("MakeGameManager: " + level + " started on its own; playing memory " + (debugLevelIndex + 1) + "-" + (debugMemoryIndex + 1));
            GameManager.Instance.levelIndex = debugLevelIndex;
            GameManager.Instance.memoryIndex = debugMemoryIndex;
        }
    }

    void OnLevelWasLoaded(int level)
    {
        // This one stays with the singletons across scenes; the loaded scene holds its own, whose
        // debug indices are the ones to find.
        if (mCreatedSingletons)
            Destroy(this);
    }
}
