/*
 * Drives a vehicle's base, highlight and attack-multiplier hint clips on its Animation, with
 * matching hint clips on a separate health bar Animation. Awake registers the body clips and
 * starts idle; idle and movement sit on layer 0, highlight on layer 1 and hint clips on layer 2.
 * Init subscribes to speed changes to switch between idle and movement. SetHealthBarAnimation must
 * run before hints play, since the hint and stop methods use the health bar Animation whenever its
 * hint clips are assigned. The tutorial methods freeze and restart the base clips while leaving
 * hint clips running.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class VehicleAnimations : MonoBehaviour
{
	private const float m_HighTreshold = 1.25f;

	private const float m_MediumTreshold = 0.75f;

	[SerializeField]
	private AnimationClip m_IdleAnimation;

	[SerializeField]
	private AnimationClip m_MovementAnimation;

	[SerializeField]
	private AnimationClip m_HighlightAnimation;

	[SerializeField]
	private AnimationClip m_RPS_MediumAnimation_Body;

	[SerializeField]
	private AnimationClip m_RPS_HighAnimation_Body;

	[SerializeField]
	private AnimationClip m_RPS_MediumAnimation_HPBar;

	[SerializeField]
	private AnimationClip m_RPS_HighAnimation_HPBar;

	[SerializeField]
	private Animation m_BodyAnimation;

	private AudioPlayer m_AudioPlayer;

	private Animation m_CachedAnimation;

	private Animation m_CachedAnimation_HPBar;

	private AnimationState m_RPS_MediumAnimationState_Body;

	private AnimationState m_RPS_HighAnimationState_Body;

	private AnimationState m_CurrentRPSAnimationState_Body;

	private AnimationState m_RPS_MediumAnimationState_HPBar;

	private AnimationState m_RPS_HighAnimationState_HPBar;

	private AnimationState m_CurrentRPSAnimationState_HPBar;

	public Animation BodyAnimation
	{
		get
		{
			return m_BodyAnimation;
		}
	}

	private void Awake()
	{
		m_AudioPlayer = GetComponent<AudioPlayer>();
		m_CachedAnimation = GetComponent<Animation>();
		if (m_IdleAnimation != null)
		{
			m_CachedAnimation.AddClip(m_IdleAnimation, m_IdleAnimation.name);
			m_CachedAnimation.clip = m_IdleAnimation;
			m_CachedAnimation.Play();
		}
		if (m_MovementAnimation != null)
		{
			m_CachedAnimation.AddClip(m_MovementAnimation, m_MovementAnimation.name);
		}
		// The highlight clip is registered only in the base editor phase.
		if (m_HighlightAnimation != null && LoadLevelUtil.GetGamePhase() == LoadLevelUtil.EGamePhase.BaseEditor)
		{
			m_CachedAnimation.AddClip(m_HighlightAnimation, m_HighlightAnimation.name);
			m_CachedAnimation[m_HighlightAnimation.name].layer = 1;
		}
		if (m_RPS_MediumAnimation_Body != null)
		{
			m_CachedAnimation.AddClip(m_RPS_MediumAnimation_Body, m_RPS_MediumAnimation_Body.name);
			m_RPS_MediumAnimationState_Body = m_CachedAnimation[m_RPS_MediumAnimation_Body.name];
			// Medium and high hint clips share layer 2, and Play's default mode stops clips on the
			// same layer, so starting one stops the other.
			m_RPS_MediumAnimationState_Body.layer = 2;
		}
		if (m_RPS_HighAnimation_Body != null)
		{
			m_CachedAnimation.AddClip(m_RPS_HighAnimation_Body, m_RPS_HighAnimation_Body.name);
			m_RPS_HighAnimationState_Body = m_CachedAnimation[m_RPS_HighAnimation_Body.name];
			m_RPS_HighAnimationState_Body.layer = 2;
		}
		// AlwaysAnimate keeps clips running even when the renderers are off screen.
		m_CachedAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
	}

	public void Init(ISpeedChanger a_SpeedChanger)
	{
		a_SpeedChanger.OnSpeedChanged += OnSpeedChanged;
	}

	public void SetHealthBarAnimation(Animation a_HPBarAnimation)
	{
		m_CachedAnimation_HPBar = a_HPBarAnimation;
		if (m_RPS_MediumAnimation_HPBar != null)
		{
			m_CachedAnimation_HPBar.AddClip(m_RPS_MediumAnimation_HPBar, m_RPS_MediumAnimation_HPBar.name);
			m_RPS_MediumAnimationState_HPBar = m_CachedAnimation_HPBar[m_RPS_MediumAnimation_HPBar.name];
		}
		if (m_RPS_HighAnimation_HPBar != null)
		{
			m_CachedAnimation_HPBar.AddClip(m_RPS_HighAnimation_HPBar, m_RPS_HighAnimation_HPBar.name);
			m_RPS_HighAnimationState_HPBar = m_CachedAnimation_HPBar[m_RPS_HighAnimation_HPBar.name];
		}
		// Health bar hint clips are left on the layer they already have.
		m_CachedAnimation_HPBar.cullingType = AnimationCullingType.AlwaysAnimate;
	}

	private void OnSpeedChanged(float a_Speed)
	{
		if (a_Speed > 0f)
		{
			m_CachedAnimation.clip = m_MovementAnimation;
			m_CachedAnimation.Play();
			foreach (AnimationState state in m_CachedAnimation)
			{
				// Every registered state, hint and highlight clips included, takes the movement
				// speed as its playback speed.
				state.speed = a_Speed;
			}
		}
		else if (m_IdleAnimation != null)
		{
			m_CachedAnimation.clip = m_IdleAnimation;
			m_CachedAnimation.Play();
			foreach (AnimationState state in m_CachedAnimation)
			{
				state.speed = 1f;
			}
		}
		else
		{
			m_CachedAnimation.Stop();
		}
	}

	public void PlayHighlightAnimation()
	{
		if (m_HighlightAnimation != null)
		{
			// On layer 1, the highlight plays over the layer 0 base clip without stopping it.
			m_CachedAnimation.Play(m_HighlightAnimation.name);
			if (m_AudioPlayer != null)
			{
				m_AudioPlayer.Play();
			}
		}
	}

	public void StopAttackMultiplierHintAnimation()
	{
		if (m_CurrentRPSAnimationState_Body != null)
		{
			// Rewinding to 0 and sampling applies the clip's first-frame pose before the state is
			// disabled, so the vehicle does not stay at the pose it had reached.
			m_CurrentRPSAnimationState_Body.time = 0f;
			m_CachedAnimation.Sample();
			m_CurrentRPSAnimationState_Body.enabled = false;
			m_CurrentRPSAnimationState_Body = null;
		}
		if (m_CurrentRPSAnimationState_HPBar != null)
		{
			m_CurrentRPSAnimationState_HPBar.time = 0f;
			m_CachedAnimation_HPBar.Sample();
			m_CurrentRPSAnimationState_HPBar.enabled = false;
			m_CurrentRPSAnimationState_HPBar = null;
		}
	}

	public void PlayAttackMultiplierHintAnimation(float a_AttackMultiplication)
	{
		// Multipliers of 1.25 or more play the high hint, 0.75 up to 1.25 the medium one, and
		// below 0.75 nothing new starts: 1.0 plays medium, 0.5 leaves any current hint as it is.
		if (a_AttackMultiplication >= m_HighTreshold)
		{
			PlayHighAnimation();
		}
		else if (a_AttackMultiplication >= m_MediumTreshold)
		{
			PlayMediumAnimation();
		}
		if (m_CurrentRPSAnimationState_Body != null && m_CurrentRPSAnimationState_HPBar != null)
		{
			// Keeps the health bar hint at the same point in its clip as the body hint.
			m_CurrentRPSAnimationState_HPBar.time = m_CurrentRPSAnimationState_Body.time;
		}
	}

	private void PlayMediumAnimation()
	{
		if (m_RPS_MediumAnimation_Body != null)
		{
			m_CachedAnimation.Play(m_RPS_MediumAnimation_Body.name);
			m_CurrentRPSAnimationState_Body = m_RPS_MediumAnimationState_Body;
		}
		if (m_RPS_MediumAnimation_HPBar != null)
		{
			m_CachedAnimation_HPBar.Play(m_RPS_MediumAnimation_HPBar.name);
			m_CurrentRPSAnimationState_HPBar = m_RPS_MediumAnimationState_HPBar;
		}
	}

	private void PlayHighAnimation()
	{
		if (m_RPS_HighAnimation_Body != null)
		{
			m_CachedAnimation.Play(m_RPS_HighAnimation_Body.name);
			m_CurrentRPSAnimationState_Body = m_RPS_HighAnimationState_Body;
		}
		if (m_RPS_HighAnimation_HPBar != null)
		{
			m_CachedAnimation_HPBar.Play(m_RPS_HighAnimation_HPBar.name);
			m_CurrentRPSAnimationState_HPBar = m_RPS_HighAnimationState_HPBar;
		}
	}

	public void TutorialPauseCurrentAnimation()
	{
		foreach (AnimationState item in m_CachedAnimation)
		{
			// Hint states are excluded, so the multiplier hint keeps animating while the base
			// clips freeze.
			if (item != m_RPS_HighAnimationState_Body && item != m_RPS_MediumAnimationState_Body && item != m_RPS_HighAnimationState_HPBar && item != m_RPS_MediumAnimationState_HPBar)
			{
				item.speed = 0f;
			}
		}
	}

	public void TutorialResumeCurrentAnimation()
	{
		foreach (AnimationState item in m_CachedAnimation)
		{
			if (item != m_RPS_HighAnimationState_Body && item != m_RPS_MediumAnimationState_Body && item != m_RPS_HighAnimationState_HPBar && item != m_RPS_MediumAnimationState_HPBar)
			{
				item.speed = 1f;
			}
		}
	}
}
