/*
 * Describes one beat to spawn: its prefab, frame, minimum difficulty and track position. Sorting a
 * list of these orders them by ascending frame.
 */
using System;
using UnityEngine;

[Serializable]
public class BeatSpawnInfo : IComparable<BeatSpawnInfo>
{
    public Beat prefab;
	public string prefabName;
	public int frame;
	public Game.Difficulty minDifficulty;
	public Vector2 position = Vector2.zero;

	public int CompareTo(BeatSpawnInfo other) {
        return frame - other.frame;
    }

    public EditorData editor = new EditorData();

    [NotConverted]
    public class EditorData {
        public Beat previewBeat;
    }
}
