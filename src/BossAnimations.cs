/*
 * Exposes a serialized death Animation and sets each of its states to ClampForever on Awake, so it
 * holds its last frame.
 */
using UnityEngine;

public class BossAnimations : MonoBehaviour
{
	[SerializeField]
	private Animation m_DeathAnimation;

	public Animation DeathAnimation
	{
		get
		{
			return m_DeathAnimation;
		}
	}

	private void Awake()
	{
		if (m_DeathAnimation != null)
		{
			foreach (AnimationState item in m_DeathAnimation)
			{
				item.wrapMode = WrapMode.ClampForever;
			}
		}
	}
}
