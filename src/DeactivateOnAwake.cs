using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns its object off on Awake unless its condition holds, so objects can be left on in the scene
/// and shown only in a control mode or once the save has got far enough. ReevaluateAll applies the
/// conditions again after the save or the control mode changed; only objects that have woken are
/// known to it.
/// </summary>
public class DeactivateOnAwake : MonoBehaviour {
	public enum Condition {
		Never,
		CameraMode,
		ControllerMode,
		AnyMemoryCompleted,
		LevelUnlocked,
		MemoryUnlocked,
		MemoryCompleted,
	}

	public Condition activeWhen = Condition.Never;
	/// <summary>
	/// Active when the condition does not hold instead, e.g. a first-play hint with
	/// AnyMemoryCompleted.
	/// </summary>
	public bool invert = false;
	public int levelIndex;
	public int memoryIndex;

	static List<DeactivateOnAwake> sAll = new List<DeactivateOnAwake>();

	void Awake () {
		sAll.Add(this);
		Reevaluate();
	}

	void OnDestroy () {
		sAll.Remove(this);
	}

	public static void ReevaluateAll () {
		for (int i = 0; i < sAll.Count; ++i) {
			sAll[i].Reevaluate();
		}
	}

	/// <summary>
	/// Save conditions do not hold while there is no current save.
	/// </summary>
	bool IsMet () {
		SaveData sd = SaveData.Current;
		switch (activeWhen) {
		case Condition.CameraMode:
			return Game.isCamera;
		case Condition.ControllerMode:
			return Game.isController;
		case Condition.AnyMemoryCompleted:
			return sd != null && sd.anyMemoriesCompleted;
		case Condition.LevelUnlocked:
			return sd != null && sd.IsLevelUnlocked(levelIndex);
		case Condition.MemoryUnlocked:
			return sd != null && sd.IsMemoryUnlocked(levelIndex, memoryIndex);
		case Condition.MemoryCompleted:
			return sd != null && sd.IsMemoryCompleted(levelIndex, memoryIndex);
		default:
			return false;
		}
	}

	void Reevaluate () {
		gameObject.SetActive(IsMet() != invert);
	}
}
