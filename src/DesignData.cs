/*
 * Holds per-memory target scores in a singleton that Load creates once from the "design" resource
 * and keeps across scene loads. GetTargetScore reads sInstance directly, so Load must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class DesignData : MonoBehaviour {
	static DesignData sInstance = null;
	
	public static DesignData Instance {
		get {
			return sInstance;
		}
	}
	
    [System.Serializable]
    public struct MemoryData
    {
        public int cameraTargetScore;
        public int easyControllerTargetScore;
        public int normalControllerTargetScore;
        public int hardControllerTargetScore;
    }

	public List<MemoryData> memories = new List<MemoryData>();
	
	public static int GetTargetScore() {
		// Each level holds four memories: level 1 with memory 2 gives index 6. The list therefore
		// needs four entries per level.
		int index = GameManager.Instance.levelIndex * 4 + GameManager.Instance.memoryIndex;
		MemoryData mem = sInstance.memories[index];
		
		if (Game.isCamera)
			return mem.cameraTargetScore;
		else {
			switch (Game.difficulty)
			{
				case Game.Difficulty.Easy:
					return mem.easyControllerTargetScore;
				case Game.Difficulty.Normal:
					return mem.normalControllerTargetScore;
				case Game.Difficulty.Hard:
					return mem.hardControllerTargetScore;
			}
		}
		
		// Camera mode ignores difficulty. Any difficulty outside the three cases falls back to the
		// normal score.
		return mem.normalControllerTargetScore;
	}
	
	public static void Load() {
        if (sInstance == null)
        {
			GameObject go = GameObject.Instantiate(Resources.Load("design")) as GameObject;
			DontDestroyOnLoad(go);
			sInstance = go.GetComponent<DesignData>();
		}
	}
}
