using UnityEngine;

/// <summary>
/// Cues the level's music on wake and makes it current on the first frame, so every object's Awake
/// has run by then.
/// </summary>
public class MusicTest : MonoBehaviour {
	public MusicChoice levelMusic;
	private bool firstUpdate = true;

	// Use this for initialization
	void Awake () {
	  MusicManager.Instance.CueMusic(levelMusic);
	  firstUpdate = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (firstUpdate) {
			MusicManager.Instance.SetCurrentMusic();
			firstUpdate = false;
		}
	}
}
