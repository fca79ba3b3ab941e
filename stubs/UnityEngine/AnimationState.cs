// Stand-in of the Unity engine (see README): the state of one clip in an Animation. Its time runs with game time
// (Time.time) times speed while it is enabled; a Once clip stops and rewinds at its end.
namespace UnityEngine
{
	/// <summary>One clip of an Animation under a name, with its playing time, speed and mode.</summary>
	public class AnimationState
	{
		private Animation m_Owner;
		private bool m_Enabled;
		private float m_Time;
		private float m_TimeAt;
		private float m_Speed = 1f;
		private WrapMode m_WrapMode;
		private AnimationClip m_Clip;

		public string name;
		public float weight;
		public int layer;
		public AnimationBlendMode blendMode;

		internal AnimationState(Animation a_Owner, AnimationClip a_Clip, string a_Name)
		{
			m_Owner = a_Owner;
			m_Clip = a_Clip;
			name = a_Name;
		}

		public AnimationClip clip
		{
			get { return m_Clip; }
		}

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		/// <summary>True while the state plays.</summary>
		public bool enabled
		{
			get
			{
				Advance();
				return m_Enabled;
			}
			set
			{
				Advance();
				m_Enabled = value;
			}
		}

		public float time
		{
			get
			{
				Advance();
				return m_Time;
			}
			set
			{
				Advance();
				m_Time = value;
			}
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Advance();
				m_Speed = value;
			}
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				Advance();
				m_WrapMode = value;
			}
		}

		internal void Stop()
		{
			Advance();
			m_Enabled = false;
			m_Time = 0f;
		}

		/// <summary>Brings time up to the current game time; a Once (or Default) state that has run past
		/// its clip stops and rewinds.</summary>
		private void Advance()
		{
			float now = Time.time;
			if (m_Enabled)
			{
				m_Time += (now - m_TimeAt) * m_Speed;
				WrapMode mode = m_WrapMode != WrapMode.Default ? m_WrapMode : m_Owner.wrapMode;
				bool once = mode == WrapMode.Default || mode == WrapMode.Once;
				if (once && ((m_Speed > 0f && m_Time >= length) || (m_Speed < 0f && m_Time <= 0f)))
				{
					m_Enabled = false;
					m_Time = 0f;
				}
			}
			m_TimeAt = now;
		}
	}
}
