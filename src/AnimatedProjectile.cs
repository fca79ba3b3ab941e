/*
 * Plays one looping clip from the required Animation component each time the object is enabled.
 * Awake gathers every clip's state into an array set to additive, looping, full weight on layer 0;
 * OnEnable picks one state, in order or at random, and PlayAnimation starts it.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public sealed class AnimatedProjectile : MonoBehaviour
{
	public enum EPlayMode
	{
		Sequence,
		Random
	}

	public float m_FadeInTime;

	public EPlayMode m_PlayMode = EPlayMode.Random;

	public float m_AnimationSpeed = 1f;

	/// <summary>
	/// Next index for Sequence mode; it is kept across disable and enable, so each re-enable moves
	/// on by one clip and wraps to 0 after the last.
	/// </summary>
	private int m_CurrentAnimation;

	private AnimationState[] m_AnimationStates;

	private Animation m_Animation;

	private void Awake()
	{
		m_Animation = GetComponent<Animation>();
		m_AnimationStates = new AnimationState[m_Animation.GetClipCount()];
		int stateIndex = 0;
		foreach (AnimationState state in m_Animation)
		{
			state.blendMode = AnimationBlendMode.Additive;
			state.speed = m_AnimationSpeed;
			state.wrapMode = WrapMode.Loop;
			state.weight = 1f;
			state.layer = 0;
			m_AnimationStates[stateIndex] = state;
			stateIndex++;
		}
	}

	private void OnEnable()
	{
		m_Animation.playAutomatically = false;
		m_Animation.animatePhysics = false;
		m_Animation.wrapMode = WrapMode.Loop;
		AnimationState animationState = null;
		// Both branches index into m_AnimationStates, so the Animation needs at least one clip.
		switch (m_PlayMode)
		{
		case EPlayMode.Sequence:
			animationState = m_AnimationStates[m_CurrentAnimation];
			m_CurrentAnimation++;
			if (m_CurrentAnimation >= m_AnimationStates.Length)
			{
				m_CurrentAnimation = 0;
			}
			break;
		case EPlayMode.Random:
		{
			int randomIndex = Random.Range(0, m_AnimationStates.Length);
			animationState = m_AnimationStates[randomIndex];
			break;
		}
		default:
			Debug.LogError("Unknown state in AnimatedProjectile!", this);
			break;
		}
		PlayAnimation(animationState);
	}

	private void PlayAnimation(AnimationState a_AnimationState)
	{
		// Reapplies the Awake settings, reading m_AnimationSpeed again at each play.
		a_AnimationState.blendMode = AnimationBlendMode.Additive;
		a_AnimationState.speed = m_AnimationSpeed;
		a_AnimationState.wrapMode = WrapMode.Loop;
		a_AnimationState.weight = 1f;
		a_AnimationState.layer = 0;
		// A fade time below float.Epsilon, such as 0, plays the clip at once and stops every other
		// clip; otherwise the clip cross-fades in over m_FadeInTime seconds.
		if (m_FadeInTime < float.Epsilon)
		{
			m_Animation.clip = a_AnimationState.clip;
			m_Animation.Play(PlayMode.StopAll);
		}
		else
		{
			m_Animation.CrossFade(a_AnimationState.name, m_FadeInTime);
		}
	}
}
