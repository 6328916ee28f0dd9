using UnityEngine;

// Particles on or off: plays or stops every particle system on the object and its children.
[System.Serializable]
public class PFXEvent
{
	[UnityEngine.SerializeField]
	public ParticleEventType particleEvent = ParticleEventType.kEnable;

	[System.NonSerialized]
	public ParticleSystem[] systems;

	public PFXEvent( FXEvent p )
	{
		p.type = FXEventType.kPFX;
		p.pfx = this;
	}

	public void OnStart( GameObject go )
	{
		systems = go.GetComponentsInChildren<ParticleSystem>( true );
	}

	public void Fire( GameObject go )
	{
		for( int i = 0; i < systems.Length; i++ )
		{
			if( particleEvent == ParticleEventType.kEnable )
			{
				systems[i].Play();
			}
			else
			{
				systems[i].Stop();
			}
		}
	}

	public void SkipToEnd( GameObject go )
	{
		// A switch has no length: its end is the state it switches to.
		Fire( go );
	}

	public bool Update( GameObject go )
	{
		return true;
	}
}
