/*
 * Caches the ParticleSystems on this same object, not its children, and clears their particles
 * when the object is disabled, so a re-enabled object starts with no particles left from before.
 */
using UnityEngine;

public class ResetParticleSystems : MonoBehaviour
{
	private ParticleSystem[] m_ParticleSystems;

	
	// Use this for initialization
	void Awake ()
	{
		m_ParticleSystems = GetComponents<ParticleSystem>();
	}
	
	void OnDisable()
	{
		foreach(ParticleSystem particleSystem in m_ParticleSystems)
		{
			particleSystem.Clear();
		}
	}
}
