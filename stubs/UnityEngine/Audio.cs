// Stand-in of the Unity engine (see README): audio components as data; no sound is played.
#pragma warning disable 0649 // serialized fields are set from data by the prefab reader
namespace UnityEngine
{
	/// <summary>Hears the scene (in Unity); here it keeps whether it is enabled.</summary>
	public class AudioListener : Behaviour
	{
	}

	/// <summary>A sound asset: its length in seconds (no samples are kept).</summary>
	public class AudioClip : Object
	{
		[SerializeField] private float m_Length;

		public float length
		{
			get { return m_Length; }
		}
	}
}
