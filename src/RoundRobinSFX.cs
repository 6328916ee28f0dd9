/*
 * Plays one clip from a list per call through a single AudioSource, whose volume is its base
 * volume times the manager's sfx volume. Clips are picked in shuffled passes, in order, or at
 * random without immediate repeats. Stop can queue a linear fade that Update carries out frame by
 * frame, and Update also keeps the playing flag in step with the source.
 */
using System;
using UnityEngine;

[Serializable]
public class RoundRobinSFX
{
    public AudioSource          templateSrc = null;
    [HideInInspector]
    public AudioSource          src         = null;
	public bool shuffle = false;
	public bool sequential = false;
	
	private float				baseVolume;
	
	private SFXManager			sfxman;
    
    [SerializeField]
    public AudioClip[] clips = new AudioClip[0];
    
    private int[] shuffler;
    
    private int currentIndex = 0;
    private float fadeDuration = -1;
    private float fade = -1;

	private bool playing;
    
	public void Awake()
	{
		if (src == null && templateSrc != null)
		{
			GameObject go = GameObject.Instantiate( templateSrc.gameObject ) as GameObject;
			GameObject.DontDestroyOnLoad( go );
			
			src = go.GetComponent<AudioSource>();
		}
		
		// src must be set by now, either by the owner or from templateSrc; its current volume
		// becomes the base that all later volume changes scale.
		baseVolume = src.volume;
		
		if (shuffle)
		{
			// initialize shuffler
			shuffler = new int[clips.Length];
			for(int i = 0; i < shuffler.Length; ++i)
			{
				shuffler[i] = i;
			}
			Shuffle();
		}
		
		if (shuffle || sequential)
		{
			currentIndex = 0;
		} else {
			currentIndex = UnityEngine.Random.Range(0, clips.Length);
		}

		sfxman = SFXManager.Instance;
	}
	
    // Return the current clip and advance the round robin index before doing so
    private AudioClip Choose()
    {
        if (clips.Length == 0)
        {
        	return null;
        }
        if (clips.Length == 1)
        {
        	return clips[0];
        }
        
        AudioClip clip = null;
        
        if (shuffle)
        {
        	int index = shuffler[currentIndex];
        	clip = clips[index];
        	
        	currentIndex++;
        	
        	// After the last index of a pass is used, Shuffle builds a new order and resets
        	// currentIndex to 0.
        	if (currentIndex == clips.Length)
        	{
        		// re-shuffle
        		Shuffle();
        	}
        }
        else if (sequential)
        {
        	clip = clips[currentIndex];
        	currentIndex++;
        	currentIndex %= clips.Length;
        }
        else
        {
        	clip = clips[currentIndex];
        	// Range with ints excludes the upper bound, giving one of Length-1 slots; shifting
        	// values at or above the current index skips it, so the next clip always differs. With
        	// four clips and current 2, picks 0, 1 or 2 become 0, 1 or 3.
        	int index = UnityEngine.Random.Range(0, clips.Length-1);
        	if (index >= currentIndex)
        		index++;
        	
        	currentIndex = index;
        }
        	
        return clip;
    }
    
    // go through entire array once, shuffling as we go then reset the index to 0
    private void Shuffle()
    {
    	// Fisher–Yates shuffle: every order is equally likely.
    	for ( int tail = 0; tail < shuffler.Length -1; tail++)
    	{
    		// pick a random index from the unchosen array
    		int randOffset = UnityEngine.Random.Range(0, shuffler.Length - tail);
    		// and swap it with the last unchosen index
    		int swap = shuffler[tail + randOffset];
    		shuffler[tail + randOffset] = shuffler[tail];
    		shuffler[tail] = swap;
    	}
    	
    	currentIndex = 0;
    }

	// oneShot true means fire and forget
	public void Play(bool oneShot)
	{
		AudioClip clip = Choose();
		if (clip != null)
		{	
			src.volume = baseVolume * sfxman.sfxVolume;
	        if (oneShot)
				src.PlayOneShot( clip );
			else
			{
				src.clip = clip;
				src.Play();
			}
	        
	        playing = true;
	        // Starting a clip cancels any fade queued by an earlier Stop.
	        fade = -1;
	        fadeDuration = -1;
		}
	}
	
	public void Update()
	{
		if (src.isPlaying)
		{
			if (fade >= 0)
			{
				fade -= Time.deltaTime;
				if (fade <= 0)
				{
					StopInternal();
				}
				else
				{
					// Volume falls linearly with the remaining fade: Stop(2) and then 0.5 s later
					// gives f = 0.75, so volume is 0.75 of the base times the sfx volume.
					float f = fade / fadeDuration;
					src.volume = (f * baseVolume * sfxman.sfxVolume);
				}
			}
			else
				src.volume = baseVolume * sfxman.sfxVolume;
		}
		// playing is refreshed only here, so isPlaying can lag the source by up to one Update.
		playing = src.isPlaying;
	}
	
	void StopInternal()
	{
        if (src != null && src.isPlaying)
        {
					src.Stop();
        }
	}

	public void Stop(float fadeDuration = 0)
	{
		// queue the fade, or stop right away
		fade = fadeDuration;
		this.fadeDuration = fadeDuration;
		if (fade <= 0)
		{
			StopInternal();
		}
	}
	
	public void copy(RoundRobinSFX r)
	{
		if(clips == null)
		{
			clips = new AudioClip[r.clips.Length];
		} else
			Array.Resize(ref clips, r.clips.Length);
		for(int i = 0; i < r.clips.Length; ++i)
		{
			clips[i] = r.clips[i];
		}
		templateSrc = r.templateSrc;
	}
	
	public bool isPlaying{get{return playing;}}
}
