/*
 * Plays every Animation and ParticleSystem under this object after a random delay between the min
 * and max start times. It then destroys the object.
 */
using UnityEngine;
using System.Collections;

public sealed class MenuEffect : MonoBehaviour 
{
    [SerializeField] private float m_StartTimeMin = 0f;
    [SerializeField] private float m_StartTimeMax = 1f;
    [SerializeField] private float m_DestructionTime = 2f;
	
	private float m_StartTime;
	private Animation[] m_Animations;
	private ParticleSystem[] m_ParticleSystems;

    private void Awake()
    {
        m_Animations = GetComponentsInChildren<Animation>();
        m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();

		// The delay is chosen once per instance, so copies of the same effect start out of step.
		m_StartTime = Random.Range(m_StartTimeMin, m_StartTimeMax);

        if(m_DestructionTime > 0)
        {
            // The destruction timer starts at Awake, so the delay is added to keep the visible
            // lifetime at m_DestructionTime. A value of zero or less keeps the object alive.
            Destroy(this.gameObject, m_DestructionTime + m_StartTime);
        }

        StartCoroutine(WaitAndStartEffect());
    }

    private IEnumerator WaitAndStartEffect()
	{
		yield return new WaitForSeconds(m_StartTime);
		PlayEffect();
	}

	private void PlayEffect()
	{
		foreach(Animation animation in m_Animations)
		{
			animation.Play();
		}

		foreach(ParticleSystem particleSystem in m_ParticleSystems)
		{
			particleSystem.Play();
		}
	}
}
