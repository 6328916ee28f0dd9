using UnityEngine;

[System.Serializable]
public class AnimEvent
{
	[UnityEngine.SerializeField]
	public string animName = string.Empty;
	[UnityEngine.SerializeField]
	public bool useMusicFPS = false;

	[System.NonSerialized]
	public Animation animation;

	// use the NON-legacy Animator, legacy comes with complications and is precluded
	// for now.
	[System.NonSerialized]
	public Animator animator;

	// Use this for initialization
	public AnimEvent( FXEvent p )
	{
		p.type = FXEventType.kAnim;
		p.anim = this;
	}

	public void OnStart( GameObject go )
	{    
		// The legacy Animation component wins; Animator is looked up only when there is no
		// Animation.
		animation = go.GetComponent<Animation>();
		if( animation == null )
		{
			animator = go.GetComponent<Animator>();
		}
	}

	public enum AnimWrapMode
	{
		Once = 1,
		Loop = 2
	}

	void FireOnAnimation() {
		// An empty name plays the component's default clip.
		if(string.IsNullOrEmpty(animName) )
		{
			// just play the first animation
			animation.Play();
		}
		else
		{
			animation.Play(animName);
		}

		if( useMusicFPS )
		{
			animation.SyncAnimRateToMusic();
		}
	}

	void FireOnAnimator( Animator animator ) {
		animator.Play( 0 );
		animator.Play( animName);

		if(useMusicFPS )
		{
			animator.SyncAnimRateToMusic();
		}
	}

	public void Fire( GameObject go ) {
		// We can choose to use Animation or Animator
		if( animation == null )
		{
			// With neither component found, Fire does nothing.
			if( animator != null )
			{
				FireOnAnimator( animator );
			}
		}
		else
		{
			FireOnAnimation();
		}
	}

	public void SkipToEnd(GameObject go )
	{
		// We can choose to use Animation or Animator
		if( animator != null )
		{
			animator.Play (0);
			// Normalized time 1.0 on layer 0 jumps to the end of the state.
			animator.Play( animName, 0, 1.0f);
		}
		else
		{
			Debug.LogError("todo");
		}
	}

	public bool Update( GameObject go )
	{
		// Always done, for now. It might be useful to allow
		// animator state-based completion.
		bool isFinished = true;

		return isFinished;
	}
}
