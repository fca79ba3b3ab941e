// Stand-in of the audio toolkit plugin (see README): its AudioItem, a small replacement written from src's callers
// (AudioPlayer reads subItems[0].Clip).
using System;

/// <summary>
/// A sound that AudioController.Play starts by name: one or more sub-items, picked by SubItemPickMode.
/// </summary>
[Serializable]
public class AudioItem
{
	public string Name;
	public AudioPickSubItemMode SubItemPickMode;
	public AudioSubItem[] subItems;

	/// <summary>
	/// Index of the sub-item picked last (sequences continue from it).
	/// </summary>
	[NonSerialized]
	internal int m_LastPicked = -1;
}
