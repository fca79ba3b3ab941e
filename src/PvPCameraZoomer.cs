/*
 * Controls the clips of its Animation: Init samples every state at time 0 and stops, leaving the
 * start pose shown; Play runs them and SetSpeed sets each state's speed.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class PvPCameraZoomer : MonoBehaviour
{
	[SerializeField] Animation m_Animation;

	public void Init()
	{
		m_Animation.Play();

		foreach (AnimationState animationState in m_Animation)
		{
			animationState.normalizedTime = 0f;
		}

		m_Animation.Sample();
		m_Animation.Stop();
	}
	
	public void Play()
	{
		m_Animation.Play();
	}

	public void SetSpeed(float a_Speed)
	{
		foreach (AnimationState animationState in m_Animation)
		{
			animationState.speed = a_Speed;
		}
	}
}
