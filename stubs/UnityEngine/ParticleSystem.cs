// Stand-in of the Unity engine (see README): a particle system as data; no particle is simulated or drawn.
namespace UnityEngine
{
	/// <summary>Keeps playOnAwake; with no particles, Play, Stop and Clear have nothing to act on.</summary>
	public class ParticleSystem : Component
	{
		[SerializeField] private bool m_PlayOnAwake = true;

		public bool playOnAwake
		{
			get { return m_PlayOnAwake; }
			set { m_PlayOnAwake = value; }
		}

		public void Play()
		{
		}

		public void Stop()
		{
		}

		public void Clear()
		{
		}
	}
}
