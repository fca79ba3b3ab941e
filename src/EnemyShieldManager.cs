using UnityEngine;

/// <summary>
/// Raises an enemy's or boss's shield (the Shield on the same prefab) when its health falls below a
/// share of its maximum, then lets the shield cool down before it can come up again. Shield is the
/// player's counterpart, toggled by hand.
/// </summary>
public class EnemyShieldManager : MonoBehaviour
{
	/// <summary>Health share (0 to 1) below which the shield comes up.</summary>
	[SerializeField]
	private float m_MaxHealthPercentageThreshold = 0.5f;

	/// <summary>Seconds after a shield ends before the next one may come up.</summary>
	[SerializeField]
	private float m_CooldownTime = 10f;

	private Unit m_Unit;
	private Shield m_Shield;
	private bool m_Enabled = true;
	private float m_CooldownEndTime;

	public float MaxHealthPercentageThreshold
	{
		set { m_MaxHealthPercentageThreshold = value; }
	}

	public float CooldownTime
	{
		set { m_CooldownTime = value; }
	}

	public void Init(Unit a_Unit)
	{
		m_Unit = a_Unit;
		m_Shield = GetComponent<Shield>();
		m_Shield.Init(a_Unit);
		m_Shield.EventShieldDisabled += OnShieldDisabled;
		m_Unit.UnitShielding.EventHealthChanged += OnHealthChanged;
	}

	/// <summary>Allows or stops the shield; stopping also takes a raised shield down.</summary>
	public void SetEnabled(bool a_Enabled)
	{
		m_Enabled = a_Enabled;
		if (!a_Enabled && m_Shield != null && m_Shield.IsActive)
		{
			m_Shield.DisableShield();
		}
	}

	private void OnHealthChanged(int a_OldHealth, int a_NewHealth)
	{
		UnitShielding shielding = m_Unit.UnitShielding;
		if (!m_Enabled || m_Shield.IsActive || shielding.IsDead || Time.time < m_CooldownEndTime)
		{
			return;
		}
		if (a_NewHealth < shielding.MaxHealth * m_MaxHealthPercentageThreshold)
		{
			m_Shield.EnableShield(1f);
		}
	}

	private void OnShieldDisabled()
	{
		m_CooldownEndTime = Time.time + m_CooldownTime;
	}
}
