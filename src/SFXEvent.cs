using UnityEngine;

[System.Serializable]
public class SFXEvent
{
	[UnityEngine.SerializeField]
	public SFX sfx = SFX.kNone;

	// our playlist
	public ModalRoundRobin robin;

	// support oneShot vs looping music
	public bool oneShot = true;
	
	// Use this for initialization
	public SFXEvent( FXEvent p )
	{
		p.type = FXEventType.kSFX;
		p.sfx = this;
	}
	
	public void OnStart( GameObject go )
	{
	}
	
	public void Fire( GameObject go )
	{
		robin = SFXManager.Instance.GetModalSFX( sfx );

		// oneShot vs looping music
		robin.Play( oneShot );
	}

	public void SkipToEnd(GameObject go )
	{
	}

	/// <summary>
	/// Returns true once when playback stops, then clears robin, so later updates return false
	/// until the next Fire.
	/// </summary>
	public bool Update( GameObject go )
	{
		// robin might be null if we're coming back to one shot after some interim time.
		if( robin != null && !robin.isPlaying )
		{
			robin = null;
			return true;
		}
		return false;
	}
}
