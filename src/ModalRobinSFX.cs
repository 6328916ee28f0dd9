/*
 * Component wrapper that connects a ModalRoundRobin to this object's AudioSource and passes
 * Unity's Update and the play and stop calls on to it, so the inner robins get their per-frame
 * fade and playing-state updates.
 */
using UnityEngine;

public class ModalRobinSFX : MonoBehaviour
{

    [SerializeField]
    public SFX   sfxType;

    public ModalRoundRobin sfx   = null;
    [HideInInspector]
    public AudioSource src                    = null;

    private bool started                    = false;
    
    void Awake()
    {
		started = false;
    }

    // Use this for initialization
    public void Start()
    {
    	// Start is public and Unity also calls it, so the started flag keeps the wiring and the
    	// inner Awake and Start from running twice.
    	if (!started)
    	{
	        if (src == null)
	        {
	            src = gameObject.GetComponent<AudioSource>();
	        }
        
	        if (src != null)
	        {
	            sfx.src = src;
	        }
	        sfx.Awake();
	        OnStart();
	        
	        started = true;
    	}
    }
    
    public void Update()
    {
    	sfx.Update ();
    }
    
    public void Stop(float fade = 0)
    {
    	sfx.Stop(fade);
    }

    void	OnStart()
    {
    	sfx.Start();
    }
    
	public void Play(bool oneShot = true)
	{
		sfx.Play(oneShot);
	}
	
	public void Play(int mode, bool oneShot = true)
	{
		sfx.PlayModal(mode, oneShot);
	}
	
	public void PlayModal(int mode, bool oneShot = true)
	{
		sfx.PlayModal(mode, oneShot);
	}
	
	public void PlayModal(bool oneShot = true)
	{
		sfx.PlayModal(oneShot);
	}
	
	public bool isPlaying{get{return sfx.isPlaying;}}
}
