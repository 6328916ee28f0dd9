using UnityEngine;

// Light on or off: enables or disables every light on the object and its children.
[System.Serializable]
public class LightEvent
{
	[UnityEngine.SerializeField]
	public LightEventType lightEvent = LightEventType.kOn;

	[System.NonSerialized]
	public Light[] lights;

	public LightEvent( FXEvent p )
	{
		p.type = FXEventType.kLight;
		p.light = this;
	}

	public void OnStart( GameObject go )
	{
		lights = go.GetComponentsInChildren<Light>( true );
	}

	public void Fire( GameObject go )
	{
		bool on = lightEvent == LightEventType.kOn;
		for( int i = 0; i < lights.Length; i++ )
		{
			lights[i].enabled = on;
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
