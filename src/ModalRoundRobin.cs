/*
 * Holds one RoundRobinSFX per mode and picks which to play, either by an explicit index or by the
 * music manager's level. It remembers the one last played so Update and Stop reach it. Awake must
 * run before any play call, and Start must run before the level-based calls, which read the cached
 * manager.
 */
using System;
using UnityEngine;

[Serializable]
public class ModalRoundRobin 
{
	private		RoundRobinSFX	curr;
	
    public AudioSource          templateSrc = null;
    [HideInInspector]
    public AudioSource          src         = null;
	
	MusicManager				musicman;
	
    [SerializeField]
    public RoundRobinSFX[]   robins      = new RoundRobinSFX[0];
	
	public void Awake()
	{
		if (src == null && templateSrc != null)
		{
			GameObject go = GameObject.Instantiate( templateSrc.gameObject ) as GameObject;
			if (go != null)
			{
				GameObject.DontDestroyOnLoad( go );
				
				src = go.GetComponent<AudioSource>();
			}
		}
		
		// Every robin is pointed at the same AudioSource before its own Awake, which reads that
		// source's volume as its base volume.
		for(int i = 0; i < robins.Length; ++i)
		{
			if (src != null)
			{
				robins[i].src = src;
			}
			robins[i].Awake();
		}
	}
	
	public void Start()
	{
		musicman = MusicManager.Instance;
	}
	
	public void Play(bool oneShot = true)
	{
		int mode = musicman.level;
		if (mode < 0)
			mode = 0;
			
		curr = robins[0];
		curr.Play(oneShot);
	}
	
	public void PlayModal(int mode, bool oneShot = true)
	{
		// Out-of-range modes clamp to the last robin: with three robins, mode 5 plays robins[2].
		if (robins.Length == 1)
		{
			mode = 0;
		}
		else if(mode >= robins.Length)
		{
			mode = robins.Length-1;
		}
		
		curr = robins[mode];
		curr.Play(oneShot);
	}
	
	public void PlayModal(bool oneShot = true)
	{
		int mode = musicman.level;
		if (mode < 0)
			mode = 0;
			
		PlayModal(mode, oneShot);
	}
	
	public void Update()
	{
		if (curr != null)
		{
			curr.Update();
			if(!curr.isPlaying)
				curr = null;
		}
	}
	
	public void Stop(float fade = 0)
	{
		if (curr != null)
		{
			curr.Stop(fade);
			// isPlaying reflects the robin's last Update, so after a faded or immediate stop curr
			// usually stays set until the next Update clears it.
			if(!curr.isPlaying)
				curr = null;
		}
	}
	
	public void copy(ModalRoundRobin r)
	{
		Array.Resize(ref robins, r.robins.Length);
		for(int i = 0; i < robins.Length; ++i)
		{
			robins[i] = new RoundRobinSFX();
		}
		
		for(int i = 0; i < r.robins.Length; ++i)
		{
			robins[i].copy(r.robins[i]);
		}
		templateSrc = r.templateSrc;
	}
	
	public bool isPlaying{get{if (curr != null) return curr.isPlaying;return false;}}

}
