using UnityEngine;

// A sound of the object itself: plays the object's own AudioSource, so that it sounds from where the
// effect is, where SFXEvent plays a shared SFX through the SFXManager.
[System.Serializable]
public class PSFXEvent
{
	// support oneShot vs looping sound
	[UnityEngine.SerializeField]
	public bool oneShot = true;

	[System.NonSerialized]
	public AudioSource source;

	public PSFXEvent( FXEvent p )
	{
		p.type = FXEventType.kPSFX;
		p.psfx = this;
	}

	public void OnStart( GameObject go )
	{
		source = go.GetComponent<AudioSource>();
	}

	public void Fire( GameObject go )
	{
		// Without an AudioSource, Fire does nothing.
		if( source == null )
		{
			return;
		}

		source.loop = !oneShot;
		source.Play();
	}

	public void SkipToEnd( GameObject go )
	{
		if( source != null )
		{
			source.Stop();
		}
	}

	/// <summary>
	/// Finished once the sound has stopped; a looping sound never finishes by itself.
	/// </summary>
	public bool Update( GameObject go )
	{
		return source == null || !source.isPlaying;
	}
}
