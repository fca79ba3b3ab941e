// Stand-in of the Unity engine (see README): an animation clip as data, its length and wrap mode; nothing is
// animated.
namespace UnityEngine
{
	/// <summary>A clip: its name (Object.name), length in seconds and default wrap mode.</summary>
	public class AnimationClip : Object
	{
		[SerializeField] private float m_Length;
		[SerializeField] private WrapMode m_WrapMode;

		public float length
		{
			get { return m_Length; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}
	}
}
