// Stand-in of the Unity engine (see README): an animation clip as data, its length; nothing is animated.
#pragma warning disable 0649 // serialized fields are set from data by the prefab reader
namespace UnityEngine
{
	/// <summary>A clip: its name (Object.name) and length in seconds.</summary>
	public class AnimationClip : Object
	{
		[SerializeField] private float m_Length;

		public float length
		{
			get { return m_Length; }
		}
	}
}
