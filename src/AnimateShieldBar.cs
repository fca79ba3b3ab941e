/*
 * While the game is paused, flips the health bar's tutorial shield display on and off every half
 * second of real time; Destroy switches it off and removes the component.
 */
using UnityEngine;

public class AnimateShieldBar : IgnoreTimeScale
{
	private const float m_SwitchTime = 0.5f;
	
	void Awake()
	{
		m_HealthBar = GetComponent<HealthBar>();
		m_Timer = 0f;
		m_ShieldBarActive = false;
	}
	
	void Update()
	{
		if ((m_HealthBar != null) && PauseManager.IsPaused())
		{
			float realTimeDelta = UpdateRealTimeDelta();
			m_Timer += realTimeDelta;
			if (m_Timer >= m_SwitchTime)
			{
				m_ShieldBarActive = !m_ShieldBarActive;
				m_HealthBar.TutorialSetShieldBar(m_ShieldBarActive);
				// Subtracting rather than zeroing keeps overshoot, so a timer reaching 0.6
				// restarts at 0.1.
				m_Timer -= m_SwitchTime;
			}
		}
	}
	
	public void Destroy()
	{
		m_HealthBar.TutorialSetShieldBar(false);
		Destroy(this);
	}
	
	private HealthBar m_HealthBar;
	private float m_Timer;
	private bool m_ShieldBarActive;
}
