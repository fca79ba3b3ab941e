using UnityEngine;

/// <summary>
/// A pooled one-shot effect: plays its animations and particle systems when enabled and returns
/// itself to its pool once m_Lifetime has passed and no animation plays any more.
/// </summary>
public class Effect : VGPoolableObject
{
	/// <summary>Seconds the effect lasts at least (its particles' lifetime).</summary>
	[SerializeField] private float m_Lifetime = 1f;

	private Animation[] m_Animations;
	private ParticleSystem[] m_ParticleSystems;
	private float m_StartTime;

	protected override void Awake()
	{
		base.Awake();
		m_Animations = GetComponentsInChildren<Animation>(true);
		m_ParticleSystems = GetComponentsInChildren<ParticleSystem>(true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		m_StartTime = Time.time;
		foreach (Animation anim in m_Animations)
		{
			anim.Play();
		}
		foreach (ParticleSystem particles in m_ParticleSystems)
		{
			particles.Play();
		}
	}

	protected override void OnDisable()
	{
		foreach (Animation anim in m_Animations)
		{
			anim.Stop();
		}
		foreach (ParticleSystem particles in m_ParticleSystems)
		{
			particles.Stop();
		}
		base.OnDisable();
	}

	private void Update()
	{
		if (Time.time - m_StartTime < m_Lifetime)
		{
			return;
		}
		foreach (Animation anim in m_Animations)
		{
			if (anim.isPlaying)
			{
				return;
			}
		}
		Disable(true);
	}
}
