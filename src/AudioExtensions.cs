using UnityEngine;

public static class AudioExtensions
{
	/// <summary>
	/// Loads the clip into the source, stopped at its start, ready for a later Play.
	/// </summary>
	public static void Cue(this AudioSource source, AudioClip clip)
	{
		source.Stop();
		source.clip = clip;
		source.time = 0f;
	}
}
