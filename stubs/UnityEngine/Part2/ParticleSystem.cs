// Stand-in of the Unity engine (see README): a particle system that keeps whether it plays; no particle is
// simulated or drawn.
namespace UnityEngine
{
	/// <summary>Play/Stop/Clear on this system and, as in Unity, the systems below it.</summary>
	public class ParticleSystem : Component
	{
		[SerializeField] private bool m_PlayOnAwake = true;

		private bool m_IsPlaying;

		public bool playOnAwake
		{
			get { return m_PlayOnAwake; }
			set { m_PlayOnAwake = value; }
		}

		public bool isPlaying
		{
			get { return m_IsPlaying; }
		}

		public void Play()
		{
			foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
			{
				system.m_IsPlaying = true;
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
			{
				system.m_IsPlaying = false;
			}
		}

		/// <summary>Removes the live particles; none are simulated, so there are none to remove.</summary>
		public void Clear()
		{
		}
	}
}
