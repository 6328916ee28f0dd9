using UnityEngine;

/// <summary>
/// Plays menu sound effects through one copy of the template source that persists across scenes
/// and is destroyed with the manager.
/// </summary>
public class GUISFXManager : MonoBehaviour {
	
	public AudioSource templateGUISFXSource;
	private AudioSource guiSFXSrc;
	private float baseVolume;
	private float oldVolume;
	
	public AudioClip swishClip;
	public AudioClip moveClip;
	public AudioClip confirmClip;
	public AudioClip backClip;
	public AudioClip hideClip;
	public AudioClip showClip;
	public AudioClip clickClip;
	
	public AudioClip quitClip;
	
	static GUISFXManager sInstance = null;
	public static GUISFXManager Instance { get { return sInstance; } }
	
	void Awake () {
		// The latest awakened instance replaces any earlier one.
		sInstance = this;
		// The copy, not the template, plays sounds, so the template's volume stays the base for
		// scaling.
		GameObject sfx = (GameObject)GameObject.Instantiate( templateGUISFXSource.gameObject );
		DontDestroyOnLoad( sfx );
		guiSFXSrc = sfx.GetComponent<AudioSource>();
		baseVolume = guiSFXSrc.volume;
	}
	
	public AudioSource src {
		get { return guiSFXSrc; }
	}
	
	public void PlayQuit () {
		
		if ( quitClip != null ) {
			guiSFXSrc.PlayOneShot ( quitClip );
		}
	}
	
	public void PlayShowPause () {
		if ( showClip != null ) {
			guiSFXSrc.PlayOneShot ( showClip );
		}
	}
	
	public void PlayHidePause () {
		if ( hideClip != null ) {
			guiSFXSrc.PlayOneShot ( hideClip );
		}
	}
	
	public void PlayNextSwish () {
		if ( swishClip != null ) {
			guiSFXSrc.PlayOneShot ( swishClip );
		}
	}
	
	public void PlayMoveFocus () {
		if ( moveClip != null ) {
			guiSFXSrc.PlayOneShot ( moveClip );
		}
	}
	
	public void PlayConfirm () {
		if ( confirmClip != null ) {
			guiSFXSrc.PlayOneShot ( confirmClip );
		}
	}
	
	public void PlayBack () {
		if ( backClip != null ) {
			guiSFXSrc.PlayOneShot ( backClip );
		}
	}
	
	public void PlayClick () {
		if ( clickClip != null ) {
			guiSFXSrc.PlayOneShot ( clickClip );
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Rescaled each frame so changes to the global effects volume apply right away.
		guiSFXSrc.volume = baseVolume * SFXManager.Instance.sfxVolume;
	}
	
	void OnDestroy () {
		// A newer manager that already replaced this one stays the instance.
		if ( sInstance == this )
			sInstance = null;
		// The persistent copy goes with its manager.
		if ( guiSFXSrc != null )
			Destroy ( guiSFXSrc.gameObject );
	}
}
