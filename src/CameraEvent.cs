using UnityEngine;

// Camera path start or stop: plays or stops the object's camera path animator.
[System.Serializable]
public class CameraEvent
{
	[UnityEngine.SerializeField]
	public CameraEventType cameraEvent = CameraEventType.kStart;

	[System.NonSerialized]
	public CameraPathAnimator animator;

	public CameraEvent( FXEvent p )
	{
		p.type = FXEventType.kCam;
		p.cam = this;
	}

	public void OnStart( GameObject go )
	{
		animator = go.GetComponent<CameraPathAnimator>();
	}

	public void Fire( GameObject go )
	{
		// Without an animator, Fire does nothing.
		if( animator == null )
		{
			return;
		}

		if( cameraEvent == CameraEventType.kStart )
		{
			animator.Play();
		}
		else
		{
			animator.Stop();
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
