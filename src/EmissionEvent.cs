using UnityEngine;

// Emission on or off: switches the emission of every Particle Playground system on the object and its
// children (the particles already out live on).
[System.Serializable]
public class EmissionEvent
{
	[UnityEngine.SerializeField]
	public ParticleEventType emissionEvent = ParticleEventType.kEnable;

	[System.NonSerialized]
	public ParticlePlayground.PlaygroundParticlesC[] playgrounds;

	public EmissionEvent( FXEvent p )
	{
		p.type = FXEventType.kEmit;
		p.emit = this;
	}

	public void OnStart( GameObject go )
	{
		playgrounds = go.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>( true );
	}

	public void Fire( GameObject go )
	{
		bool emit = emissionEvent == ParticleEventType.kEnable;
		for( int i = 0; i < playgrounds.Length; i++ )
		{
			playgrounds[i].Emit( emit );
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
