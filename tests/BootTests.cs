using UnityEngine;
using Xunit;

// Boot as every scene of the game does it: the MakeGameManager bootstrap, then frames.
public class BootTests : GameTest
{
    [Fact]
    public void BootstrapBringsUpTheGameOnceAndCleanly()
    {
        Boot();

        Assert.True(GameManager.Instance != null);
        Assert.True(HudManager.Instance != null && HudManager.Instance.transition != null);
        Assert.True(GameManager.Instance.overlay != null);
        Assert.True(TimeManager.Instance != null && InputManager.Instance != null);
        Assert.True(MusicManager.Instance != null && Metronome.Instance != null);
        Assert.Equal(12, DesignData.Instance.memories.Count);

        // the next scene holds its own bootstrap: the singletons stay single
        new GameObject("MakeGameManager").AddComponent<MakeGameManager>();
        PlayerLoop.Frame();
        Assert.Single(Object.FindObjectsOfType<GameManager>());
        Assert.Single(Object.FindObjectsOfType<MusicManager>());
        Assert.Empty(mErrors);
    }
}
