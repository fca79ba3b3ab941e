// Stand-in of the audio toolkit plugin (see README): its AudioSubItem, a small replacement written from src's
// callers (AudioPlayer reads Clip.length).
using System;
using UnityEngine;

/// <summary>
/// One choice of an AudioItem: a clip, or (SubItemType Item) another item named by ItemModeAudioID.
/// </summary>
[Serializable]
public class AudioSubItem
{
	public AudioSubItemType SubItemType;
	public AudioClip Clip;
	public string ItemModeAudioID;
}
