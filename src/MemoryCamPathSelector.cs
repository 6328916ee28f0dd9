/*
 * Starts every camera path whose paired memory matches the GameManager's current level and memory
 * index. No path plays if none match.
 */
using UnityEngine;
using System.Collections.Generic;

public class MemoryCamPathSelector : MonoBehaviour {
	[System.Serializable]
	public class MemoryCamPathPair {
		public MemoryID memory;
		public CameraPathAnimator path;
		public MemoryCamPathPair() {
			memory = new MemoryID();
			path = null;
		}
	}
	public List<MemoryCamPathPair> memoryPaths = new List<MemoryCamPathPair>();

	// Use this for initialization
	void Start () {
		for (int p=0; p<memoryPaths.Count; p++) {
			MemoryCamPathPair pair = memoryPaths[p];
			if (pair.memory.levelIndex == GameManager.Instance.levelIndex
				&& pair.memory.memoryIndex == GameManager.Instance.memoryIndex) {
				pair.path.Play();
			}
		}
	}
}
