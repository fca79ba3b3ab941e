/*
 * Plays the foundry steel clips on this context UI and restores them across disable/enable.
 * OnFoundryEmptied writes the collected amount into the label before playing the collect clip.
 * OnSteelAvailable plays its clip only while the object is active in the hierarchy; otherwise it
 * sets a flag that OnEnable consumes.
 */
using UnityEngine;

// Handles the contextual UI when steel is available to be collected from the foundry
public class ContextUICollect : ContextUI
{
	[SerializeField]
	private Animation m_Animation;
	[SerializeField]
	private AnimationClip m_CollectClip;
	[SerializeField]
	private AnimationClip m_SteelAvailableClip;

	[SerializeField]
	private UILabel m_SteelLabel;

	private AnimationState m_CollectAnimation;
	private AnimationState m_SteelAvailableAnimation;

	private AnimationState m_UnfinishedAnimation;
	private bool m_PlaySteelAvailableOnEnable;

	public override void Awake()
	{
		base.Awake();

		// The states are looked up once by clip name so that OnDisable can read their weights.
		m_CollectAnimation = m_Animation[m_CollectClip.name];
		m_SteelAvailableAnimation = m_Animation[m_SteelAvailableClip.name];
	}

	public void OnFoundryEmptied(int a_CreditsCollected)
	{
		m_SteelLabel.localize.ReplacekeyWithString("Replace_Value", a_CreditsCollected.ToString());

		if (CachedGameObject.activeInHierarchy)
		{
			m_Animation.Play(m_CollectClip.name);
		}
	}

	public void OnSteelAvailable()
	{
		if (CachedGameObject.activeInHierarchy)
		{
			m_Animation.Play(m_SteelAvailableClip.name);
		}
		else
		{
			m_PlaySteelAvailableOnEnable = true;
		}
	}

	void OnDisable()
	{
		// Cleared here so that only requests arriving while the object is disabled cause a replay
		// on the next enable.
		m_PlaySteelAvailableOnEnable = false;

		// The collect clip is checked first, so if both clips have nonzero weight, the collect
		// clip is the one restored.
		if (m_CollectAnimation != null && m_CollectAnimation.weight != 0.0f)
		{
			m_UnfinishedAnimation = m_CollectAnimation;
		}
		else if (m_SteelAvailableAnimation != null && m_SteelAvailableAnimation.weight != 0.0f)
		{
			m_UnfinishedAnimation = m_SteelAvailableAnimation;
		}
		else
		{
			m_UnfinishedAnimation = null;
		}
	}

	void OnEnable()
	{
		if (m_UnfinishedAnimation == m_CollectAnimation)
		{
			m_Animation.Play(m_CollectClip.name);

			// Sample and stop when the game object is disabled so that the animation is stopped mid-animation
			// and not snap back to the start.
			m_CollectAnimation.time = m_CollectAnimation.length;
			m_Animation.Sample();
			m_Animation.Stop();
		}
		if (m_PlaySteelAvailableOnEnable || m_UnfinishedAnimation == m_SteelAvailableAnimation)
		{
			OnSteelAvailable();
		}
	}
}
