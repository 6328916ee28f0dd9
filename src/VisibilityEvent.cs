using UnityEngine;

// Visibility on or off: enables or disables every renderer on the object and its children.
[System.Serializable]
public class VisibilityEvent
{
	[UnityEngine.SerializeField]
	public VisibilityEventType visibilityEvent = VisibilityEventType.kEnable;

	[System.NonSerialized]
	public Renderer[] renderers;

	public VisibilityEvent( FXEvent p )
	{
		p.type = FXEventType.kViz;
		p.viz = this;
	}

	public void OnStart( GameObject go )
	{
		renderers = go.GetComponentsInChildren<Renderer>( true );
	}

	public void Fire( GameObject go )
	{
		bool visible = visibilityEvent == VisibilityEventType.kEnable;
		for( int i = 0; i < renderers.Length; i++ )
		{
			renderers[i].enabled = visible;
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
