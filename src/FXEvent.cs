using System;
using UnityEngine;

[Serializable]
public class FXEventBase
{
}

// One FXEvent maps to one or more events over it's timeline.
// Some API calls may be necessary to setup the event before playback.
[Serializable]
public class FXEvent
{
	/// <summary>
	/// Selects the one module field that every call below forwards to; the other module fields are
	/// not used.
	/// </summary>
	[SerializeField]
	public FXEventType type;

	// This is the gameobject the event was created from. 
	// If it is null, then the event came from within a GameObject
	// script, and we can determine the GameObject.
	[SerializeField]
	public GameObject go;

	// Is the event finished playing?
	public bool mFinished = false;
	
	// reference to the module to deserialize all parameters
	[SerializeField]
	public AnimEvent anim = null;
	[SerializeField]
	public SFXEvent sfx = null;
	[SerializeField]
	public PFXEvent pfx = null;
	[SerializeField]
	public VisibilityEvent viz = null;
	[SerializeField]
	public CameraEvent cam = null;
	[SerializeField]
	public EmissionEvent emit = null;
	[SerializeField]
	public PSFXEvent psfx = null;
	[SerializeField]
	public LightEvent light = null;

	public bool done
	{
		get
		{
			return mFinished;
		}
	}

	#region API
	// Called prior to Fire() being called.
	// @param parent is the true game object that this script is attached to
	public void OnStart(GameObject parent) {
		// at this point, we should have found our parent gameobject
		// which calls into the fxevents being created
		if( go == null )
		{
			// go is filled only when none was assigned, so an assigned object takes precedence
			// over the parent.
			go = parent;
		}

		// Initialize the media object. This guarantees that 
		// calls to Fire() will evaluate what needs to be played,
		// and how.
		switch( type )
		{
		// Must run before Fire(), because modules cache components here, as AnimEvent does with
		// its Animation or Animator.
		case FXEventType.kAnim:
			anim.OnStart( go );
			break;
		case FXEventType.kSFX:
			sfx.OnStart( go );
			break;
		case FXEventType.kPFX:
			pfx.OnStart(go);
			break;
		case FXEventType.kViz:
			viz.OnStart(go);
			break;
		case FXEventType.kCam:
			cam.OnStart(go);
			break;
		case FXEventType.kEmit:
			emit.OnStart(go);
			break;
		case FXEventType.kPSFX:
			psfx.OnStart(go);
			break;
		case FXEventType.kLight:
			light.OnStart(go);
			break;
		}
	}

	// Called each frame after Fire() has been called.
	// The event can refuse to go beyond the first update.
	public void Update()
	{
		switch( type )
		{
		case FXEventType.kAnim:
			// mFinished is overwritten on every update, so done follows whatever the module last
			// reported.
			mFinished = anim.Update( go );
			break;
		case FXEventType.kSFX:
			mFinished = sfx.Update( go );
			break;
		case FXEventType.kPFX:
			mFinished = pfx.Update(go);
			break;
		case FXEventType.kViz:
			mFinished = viz.Update(go);
			break;
		case FXEventType.kCam:
			mFinished = cam.Update(go);
			break;
		case FXEventType.kEmit:
			mFinished = emit.Update(go);
			break;
		case FXEventType.kPSFX:
			mFinished = psfx.Update(go);
			break;
		case FXEventType.kLight:
			mFinished = light.Update(go);
			break;
		}
	}

	// Invoke a collection of events.
	public void Fire()
	{
		// we're about to replay the event.
		// starting the replay requires the event to not be considered finished.
		mFinished = false;

		switch( type )
		{
		case FXEventType.kAnim:
			anim.Fire( go );
			break;
		case FXEventType.kSFX:
			sfx.Fire( go );
			break;
		case FXEventType.kPFX:
			pfx.Fire(go);
			break;
		case FXEventType.kViz:
			viz.Fire(go);
			break;
		case FXEventType.kCam:
			cam.Fire(go);
			break;
		case FXEventType.kEmit:
			emit.Fire(go);
			break;
		case FXEventType.kPSFX:
			psfx.Fire(go);
			break;
		case FXEventType.kLight:
			light.Fire(go);
			break;
		}
	}

	public void SkipToEnd()
	{
		// Marked finished before the module runs, so done is true even if the module's skip does
		// nothing.
		mFinished = true;
		switch(type)
		{
		case FXEventType.kAnim:
			anim.SkipToEnd(go);
			break;
		case FXEventType.kSFX:
			sfx.SkipToEnd(go);
			break;
		case FXEventType.kPFX:
			pfx.SkipToEnd(go);
			break;
		case FXEventType.kViz:
			viz.SkipToEnd(go);
			break;
		case FXEventType.kCam:
			cam.SkipToEnd(go);
			break;
		case FXEventType.kEmit:
			emit.SkipToEnd(go);
			break;
		case FXEventType.kPSFX:
			psfx.SkipToEnd(go);
			break;
		case FXEventType.kLight:
			light.SkipToEnd(go);
			break;
		}
	}
	#endregion API

	#region Factory
	/// <summary>
	/// The module constructor registers itself on e, setting type and the matching field, as the
	/// AnimEvent and SFXEvent constructors do.
	/// </summary>
	public static FXEvent CreateAnimEvent()
	{
		FXEvent e = new FXEvent();
		new AnimEvent(e);
		return e;
	}

	public static FXEvent CreateSFXEvent()
	{
		FXEvent e = new FXEvent();
		new SFXEvent(e);
		return e;
	}

	public static FXEvent CreatePFXEvent()
	{
		FXEvent e = new FXEvent();
		new PFXEvent(e);
		return e;
	}

	public static FXEvent CreateVizEvent()
	{
		FXEvent e = new FXEvent();
		new VisibilityEvent(e);
		return e;
	}

	public static FXEvent CreateCamEvent()
	{
		FXEvent e = new FXEvent();
		new CameraEvent(e);
		return e;
	}

	public static FXEvent CreateEmitEvent()
	{
		FXEvent e = new FXEvent();
		new EmissionEvent(e);
		return e;
	}

	public static FXEvent CreatePSFXEvent()
	{
		FXEvent e = new FXEvent();
		new PSFXEvent(e);
		return e;
	}

	public static FXEvent CreateLightEvent()
	{
		FXEvent e = new FXEvent();
		new LightEvent(e);
		return e;
	}

	public static FXEvent CreateNullEvent()
	{
		// No module is attached, and type keeps its default value.
		FXEvent e = new FXEvent();
		return e;
	}
	#endregion Factory
}
