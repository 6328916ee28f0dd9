/*
 * Loads the AudioCommon asset bundle from the streaming assets folder once and exposes the
 * AudioBundle component on its AudioCommon object as a static singleton.
 * CreateSingletonIfNecessary does nothing while an instance exists. On success it records the
 * bundle and object in static fields and keeps the object across scene loads. Each failure is
 * logged, and the bundle is unloaded again when it opened but lacked the object or component.
 */
using UnityEngine;


public class AudioBundle : MonoBehaviour
{
	public GameObject[] bundleObjects;
	
	static GameObject sGameObject = null;
	static AssetBundle sRoot = null;
	
	
	static AudioBundle sInstance = null;
	public static AudioBundle Instance 
	{
		get
		{
			return sInstance;	
		}	
	}
	
	public static void CreateSingletonIfNecessary ()
	{
		if(sInstance == null)
		{
			string bundlePath = Application.streamingAssetsPath + "/AudioCommon.bundle";
			
			string msg = "AudioBundle: loading " + bundlePath;
			Debug.Log(msg);
			
			SystemTimer st = new SystemTimer();
			AssetBundle root = AssetBundle.CreateFromFile( bundlePath );
			float endTime = st.elapsedTime;
			
			msg = "AudioBundle.CreateFromFile took " + endTime + " sec";
			Debug.Log(msg);
			
			if(root != null)
			{
				st.Start();
				
				GameObject audioCommon = root.LoadAsset( "AudioCommon" ) as GameObject;
				
				endTime = st.elapsedTime;
				msg = "AudioBundle.LoadAsset took " + endTime + " sec";
				Debug.Log(msg);
				
				if(audioCommon != null)
				{
					AudioBundle ab = audioCommon.GetComponent< AudioBundle >();
					
					if(ab != null)
					{
						sInstance = ab;
						sRoot = root;
						sGameObject = audioCommon;
						
						DontDestroyOnLoad(audioCommon);
					}
					else
					{
						Debug.LogError("Audio Bundler Object: Failed to find Audio Common component");	
						root.Unload(true);
					}
				}
				else
				{
					Debug.LogError("Audio Bundler Object: Failed to find Audio Common object");	
					root.Unload(true);
				}
			}
			else
			{
				Debug.LogError("Audio Bundler Object: Failed to load Audio Common bundle file");	
			}
		}
	}
	
	public AssetBundle Root
	{
		get
		{
			return sRoot;
		}
	}
	
	public void Unload ()
	{
		// Clearing sInstance before unloading means OnDestroy, which only calls Unload while an
		// instance is set, will not unload a second time.
		sInstance = null;
		sGameObject = null;
		
		sRoot.Unload(true);
		sRoot = null;
	}

	public void OnDestroy ()
	{
		if(sInstance != null) 
		{
			Unload();	
		}
	}
}
