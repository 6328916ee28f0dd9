/*
 * A singleton created on first access holds a base volume read once from GameOptions. Volume reads
 * 0.0001 instead while a mute counter is above zero.
 */
using UnityEngine;

public class MasterVolume
{
	public int muteCounter = 0;

	private MasterVolume()
	{
		volume = GameOptions.masterVolume;
	}

	public float baseVolume = 1f;
	public float volume
	{
		get
		{
			if(mute) return 0.0001f;
			return baseVolume;
		}
		set
		{
			baseVolume = value;
		}
	}

	public bool mute
	{
		get
		{
			return muteCounter > 0;
		}
		set
		{
			// Mute is counted, so two true sets need two false sets before the base volume is
			// heard again.
			if (value) muteCounter += 1;
			else muteCounter -= 1;
		}
	}
	
	private static MasterVolume sInstance = null;
	public static MasterVolume Instance
	{
		get { 
			if(sInstance == null)
			{
				sInstance = new MasterVolume();
				return sInstance;
			}
			return sInstance;
		}
	}
}
