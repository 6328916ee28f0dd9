/*
 * Serializable data holders: FileBundleEntry pairs a file string with a bundle string, both empty
 * by default, and LevelMusic groups five such entries.
 */
using System;
using UnityEngine;

[Serializable]
public class FileBundleEntry {
	public string file = string.Empty;
	public string bundle = string.Empty;
};

[Serializable]
public class LevelMusic
{
    [SerializeField]
    public FileBundleEntry levelMusicFile;
    [SerializeField]
    public FileBundleEntry memory1MusicFile;
    [SerializeField]
    public FileBundleEntry memory2MusicFile;
    [SerializeField]
    public FileBundleEntry memory3MusicFile;
    [SerializeField]
    public FileBundleEntry memory4MusicFile;
};
