/*
 * Plays the movie on this object's material after delayInSeconds, with looping taken from loop,
 * and pauses or resumes it on OnPause and OnUnpause.
 */
using UnityEngine;

public class VideoController : MonoBehaviour
{
		[System.NonSerialized]
		public MovieTexture movie;
		public float delayInSeconds;
		public bool loop = false;
		private float mTimer = 0;
	
		void Start()
		{
				if (!this.movie && this.GetComponent<Renderer>())
						this.movie = (this.GetComponent<Renderer>().material.mainTexture as MovieTexture);
		
				// When no movie is found, even on the renderer's main texture, the component
				// disables itself so Update never runs.
				if (!this.movie) {
						this.enabled = false; // we don't have a video.. cease!
						return;
				}
		
				movie.wrapMode = TextureWrapMode.Repeat;
				movie.loop = this.loop;
		
				this.mTimer = this.delayInSeconds;
		
				if (delayInSeconds <= 0)
						movie.Play();
		}
	
		void Update()
		{
				if (this.mTimer > 0 && this.movie != null) {
						// The movie plays once the remaining delay is shorter than this frame's
						// deltaTime.
						if (this.mTimer < Time.deltaTime) {
								movie.Play();
								this.mTimer = 0;
						} else
								this.mTimer -= Time.deltaTime;
				}
		}
	
		void OnPause()
		{
				if (movie != null)
						movie.Pause();
		}
	
		void OnUnpause()
		{
				if (movie != null)
						movie.Play();
		}
}
