using UnityEngine;

/// <summary>
/// Music-timed animation: clips are authored at one second per beat (60 bpm), so they play at
/// bpm / 60 of their speed, e.g. twice as fast at 120 bpm.
/// </summary>
public static class AnimationExtensions
{
	const float kAuthoredBeatsPerMinute = 60f;

	static float musicRate
	{
		get
		{
			Metronome metronome = Metronome.Instance;
			return (metronome != null && metronome.beatsPerMinute > 0) ? metronome.beatsPerMinute / kAuthoredBeatsPerMinute : 1f;
		}
	}

	public static void SyncAnimRateToMusic(this Animation animation)
	{
		float rate = musicRate;
		foreach (AnimationState state in animation) {
			state.speed = rate;
		}
	}

	public static void SyncAnimRateToMusic(this Animator animator)
	{
		animator.speed = musicRate;
	}
}
