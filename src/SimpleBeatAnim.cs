/*
 * Each frame, while a song runs and the game is not paused, sets the renderer material's
 * _EmissionGain to MusicAnalyzer's beat value for the trigger band and stores it in coeff.
 */
using UnityEngine;

public class SimpleBeatAnim: MonoBehaviour
{
		public enum Target
		{
				Position,
				Rotation,
				Scale,
				Color,
				Real,
		}

		public MusicBand trigger;
		public MetronomeTiming timing;
		public float coeff;
	
		void Start()
		{
		}
	
		void Update()
		{
				// Don't start the timer without a song
				if (Metronome.Instance.timePerBeat < 0.01f || GameManager.Instance.paused)
						return;
		
		if( this.GetComponent<Renderer>().material.HasProperty( "_EmissionGain" ) )
		{
			coeff = MusicAnalyzer.Instance.BeatValue( this.trigger );
				
			this.GetComponent<Renderer>().material.SetFloat( "_EmissionGain", coeff );
		}
		}
	
	void OnBeat()
	{
	}
}
