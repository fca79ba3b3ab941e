// Stand-in of the Unity engine (see README): the legacy Animation component. It renders nothing; it keeps its
// clips and states by name and lets each played state run through its clip's length in game time (Time.time).
#pragma warning disable 0649 // serialized fields are set from data by the prefab reader
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>How a state behaves at the end of its clip.</summary>
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	/// <summary>Which other states Play stops.</summary>
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	/// <summary>How a state mixes with the others (kept as data).</summary>
	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}

	/// <summary>When an Animation is culled (kept as data).</summary>
	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
		BasedOnClipBounds = 2,
		BasedOnUserBounds = 3
	}

	/// <summary>
	/// Holds clips and their states by name, in the order they were added. Serialized clips (the default
	/// clip and m_Animations) become states on first use.
	/// </summary>
	public class Animation : Behaviour, IEnumerable
	{
		[SerializeField] private AnimationClip m_Animation;
		[SerializeField] private AnimationClip[] m_Animations;
		[SerializeField] private WrapMode m_WrapMode;
		[SerializeField] private bool m_PlayAutomatically = true;
		[SerializeField] private AnimationCullingType m_CullingType;
		[SerializeField] private bool m_AnimatePhysics;

		private List<AnimationState> m_States;

		/// <summary>The default clip, played by Play().</summary>
		public AnimationClip clip
		{
			get { return m_Animation; }
			set { m_Animation = value; }
		}

		/// <summary>The mode of the states whose own mode is Default.</summary>
		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public bool playAutomatically
		{
			get { return m_PlayAutomatically; }
			set { m_PlayAutomatically = value; }
		}

		public AnimationCullingType cullingType
		{
			get { return m_CullingType; }
			set { m_CullingType = value; }
		}

		public bool animatePhysics
		{
			get { return m_AnimatePhysics; }
			set { m_AnimatePhysics = value; }
		}

		/// <summary>True while any state plays.</summary>
		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in States)
				{
					if (state.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>The state of that name, or null.</summary>
		public AnimationState this[string a_Name]
		{
			get { return Find(a_Name); }
		}

		private List<AnimationState> States
		{
			get
			{
				if (m_States == null)
				{
					m_States = new List<AnimationState>();
					if (m_Animations != null)
					{
						foreach (AnimationClip item in m_Animations)
						{
							if (item != null && Find(item.name) == null)
							{
								m_States.Add(new AnimationState(this, item, item.name));
							}
						}
					}
					if (m_Animation != null && Find(m_Animation.name) == null)
					{
						m_States.Add(new AnimationState(this, m_Animation, m_Animation.name));
					}
				}
				return m_States;
			}
		}

		private AnimationState Find(string a_Name)
		{
			foreach (AnimationState state in States)
			{
				if (state.name == a_Name)
				{
					return state;
				}
			}
			return null;
		}

		public bool Play()
		{
			return m_Animation != null && Play(m_Animation.name, PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode a_Mode)
		{
			return m_Animation != null && Play(m_Animation.name, a_Mode);
		}

		public bool Play(string a_Name)
		{
			return Play(a_Name, PlayMode.StopSameLayer);
		}

		/// <summary>Starts the named state (a playing one goes on where it is) and stops the others that
		/// the mode names. False when there is no such clip.</summary>
		public bool Play(string a_Name, PlayMode a_Mode)
		{
			AnimationState played = Find(a_Name);
			if (played == null)
			{
				return false;
			}
			foreach (AnimationState state in States)
			{
				if (state != played && (a_Mode == PlayMode.StopAll || state.layer == played.layer))
				{
					state.Stop();
				}
			}
			played.weight = 1f;
			played.enabled = true;
			return true;
		}

		/// <summary>Nothing is blended here: the state plays at once, as Play with StopSameLayer.</summary>
		public void CrossFade(string a_Name, float a_FadeLength)
		{
			Play(a_Name, PlayMode.StopSameLayer);
		}

		/// <summary>Plays the named state alongside the others.</summary>
		public void Blend(string a_Name)
		{
			AnimationState state = Find(a_Name);
			if (state != null)
			{
				state.enabled = true;
			}
		}

		/// <summary>Stops and rewinds every state.</summary>
		public void Stop()
		{
			foreach (AnimationState state in States)
			{
				state.Stop();
			}
		}

		public void Stop(string a_Name)
		{
			AnimationState state = Find(a_Name);
			if (state != null)
			{
				state.Stop();
			}
		}

		public void Rewind()
		{
			foreach (AnimationState state in States)
			{
				state.time = 0f;
			}
		}

		/// <summary>Applies the current states; nothing is animated here, so there is nothing to apply.</summary>
		public void Sample()
		{
		}

		public bool IsPlaying(string a_Name)
		{
			AnimationState state = Find(a_Name);
			return state != null && state.enabled;
		}

		public void AddClip(AnimationClip a_Clip, string a_NewName)
		{
			AnimationState state = Find(a_NewName);
			if (state != null)
			{
				States.Remove(state);
			}
			States.Add(new AnimationState(this, a_Clip, a_NewName));
		}

		/// <summary>Removes every state that uses the clip.</summary>
		public void RemoveClip(AnimationClip a_Clip)
		{
			States.RemoveAll(delegate(AnimationState a_State) { return a_State.clip == a_Clip; });
		}

		public int GetClipCount()
		{
			return States.Count;
		}

		public AnimationClip GetClip(string a_Name)
		{
			AnimationState state = Find(a_Name);
			return state != null ? state.clip : null;
		}

		/// <summary>Enumerates the AnimationStates in the order they were added.</summary>
		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States).GetEnumerator();
		}
	}
}
