// Stand-in of the audio toolkit plugin (see README): its AudioCategory, a small replacement written from src's
// callers (StartupScreen restores saved volumes through Name and Volume).
using System;
using UnityEngine;

/// <summary>
/// A named group of audio items sharing one volume (set in the AudioController prefab).
/// </summary>
[Serializable]
public class AudioCategory
{
	public string Name;
	public AudioItem[] AudioItems;

	[SerializeField]
	private float m_Volume = 1.0f;

	/// <summary>
	/// The category's volume, 0 to 1 (nothing is audible: the stand-in only keeps it).
	/// </summary>
	public float Volume
	{
		get { return m_Volume; }
		set { m_Volume = value; }
	}
}
