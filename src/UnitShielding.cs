using System;
using UnityEngine;

/// <summary>
/// Health of a unit or structure. Damage passes through the unit's shield (OnShieldDamage and
/// AbsorbedDamageMultiplier), is scaled by the attack type against the unit's shielding type, and
/// obeys the damage receive mode; the unit dies once, when its health runs out.
/// </summary>
public class UnitShielding : MonoBehaviour
{
	/// <summary>
	/// DAMAGE takes damage and can die; INVULNERABLE takes damage but keeps at least 1 health;
	/// IMPERVIOUS takes no damage at all.
	/// </summary>
	public enum EDamageReceiveMode
	{
		DAMAGE,
		INVULNERABLE,
		IMPERVIOUS
	}

	/// <summary>Sent with EventHealthDepleted, when a hit takes the health to zero.</summary>
	public class HealthDepletedEventArgs : EventArgs
	{
	}

	/// <summary>Health fraction that TutorialDamageStructure leaves.</summary>
	private const float s_TutorialStructureHealthFraction = 0.1f;

	public event Action<UnitShielding> EventUnitDied;

	/// <summary>Old and new health, on every change that leaves the unit alive.</summary>
	public event Action<int, int> EventHealthChanged;

	/// <summary>Old health, when a hit takes the health to zero (the unit then dies).</summary>
	public event Action<int, HealthDepletedEventArgs> EventHealthDepleted;

	/// <summary>Given the damage aimed at the shield, returns the part that passes through it.</summary>
	public Func<float, float> OnShieldDamage;

	private int m_Health;
	private int m_MaxHealth;
	private bool m_IsDead;
	private EDamageReceiveMode m_DamageReceiveMode = EDamageReceiveMode.DAMAGE;
	private GameData.EShieldingType m_ShieldingType;
	private float m_AbsorbedDamageMultiplier;
	private bool m_IsShielded;
	private HealthBar m_HealthBar;
	private Unit m_Unit;
	private Transform m_Transform;
	private GameObject m_GameObject;

	public int Health
	{
		get { return m_Health; }
		set { SetHealth(value); }
	}

	/// <summary>Setting it keeps the health fraction, e.g. 50 of 100 becomes 20 of 40.</summary>
	public int MaxHealth
	{
		get { return m_MaxHealth; }
		set
		{
			int oldMax = m_MaxHealth;
			m_MaxHealth = Mathf.Max(value, 0);
			if (!m_IsDead && oldMax > 0)
			{
				int newHealth = Mathf.RoundToInt((float)m_Health * m_MaxHealth / oldMax);
				SetHealth(Mathf.Clamp(newHealth, 1, m_MaxHealth));
			}
		}
	}

	public bool IsDead
	{
		get { return m_IsDead; }
	}

	public EDamageReceiveMode DamageReceiveMode
	{
		get { return m_DamageReceiveMode; }
		set { m_DamageReceiveMode = value; }
	}

	/// <summary>The unit class's armour, against which attack types are scaled.</summary>
	public GameData.EShieldingType ShieldingType
	{
		set { m_ShieldingType = value; }
	}

	public HealthBar HealthBar
	{
		get { return m_HealthBar; }
		set { m_HealthBar = value; }
	}

	public Unit Unit
	{
		get
		{
			if (m_Unit == null)
			{
				m_Unit = GetComponent<Unit>();
			}
			return m_Unit;
		}
	}

	public Transform Transform
	{
		get
		{
			if (m_Transform == null)
			{
				m_Transform = transform;
			}
			return m_Transform;
		}
	}

	public GameObject GameObject
	{
		get
		{
			if (m_GameObject == null)
			{
				m_GameObject = gameObject;
			}
			return m_GameObject;
		}
	}

	/// <summary>Share of the damage the shield absorbs that still reaches the health (set by the active shield).</summary>
	public float AbsorbedDamageMultiplier
	{
		set { m_AbsorbedDamageMultiplier = value; }
	}

	/// <summary>True while a shield is up; only then does damage go through OnShieldDamage.</summary>
	public bool IsShielded
	{
		set { m_IsShielded = value; }
	}

	public void SetInitialHealth(int a_Health)
	{
		m_MaxHealth = a_Health;
		SetHealth(a_Health);
	}

	/// <summary>Kills the unit whatever its health; only the first call raises EventUnitDied.</summary>
	public void Die()
	{
		if (m_IsDead)
		{
			return;
		}
		m_IsDead = true;
		m_Health = 0;
		if (EventUnitDied != null)
		{
			EventUnitDied(this);
		}
	}

	/// <summary>
	/// Deals a_Damage; a_BypassShield lets it past an active shield (the road block's hit). Returns
	/// the surface that was hit, for the impact effect.
	/// </summary>
	public Surface.ESurfaceType ReceiveDamage(int a_Damage, bool a_BypassShield)
	{
		bool shieldHit = m_IsShielded && !a_BypassShield;
		if (m_IsDead || m_DamageReceiveMode == EDamageReceiveMode.IMPERVIOUS)
		{
			return GetSurfaceType(shieldHit);
		}

		float healthDamage = a_Damage;
		if (shieldHit && OnShieldDamage != null)
		{
			// The part beyond the shield's strength passes; of the absorbed rest only the absorbed
			// multiplier's share reaches the health.
			float passed = Mathf.Clamp(OnShieldDamage(a_Damage), 0f, a_Damage);
			healthDamage = passed + (a_Damage - passed) * m_AbsorbedDamageMultiplier;
		}

		SetHealth(m_Health - Mathf.RoundToInt(healthDamage));
		return GetSurfaceType(shieldHit);
	}

	/// <summary>Deals a_Damage scaled by the attack type against this unit's shielding type.</summary>
	public Surface.ESurfaceType ReceiveDamage(int a_Damage, GameData.EAttackType a_AttackType)
	{
		float multiplier = GameData.GetDamageMultiplier(a_AttackType, m_ShieldingType);
		return ReceiveDamage(Mathf.RoundToInt(a_Damage * multiplier), false);
	}

	/// <summary>The ability tutorial's squad: back to full health.</summary>
	public void TutorialSetStats()
	{
		Health = m_MaxHealth;
	}

	/// <summary>Takes a_Damage off the health, but leaves at least 1, whatever the mode.</summary>
	public void TutorialDamageUnit(int a_Damage)
	{
		SetHealth(Mathf.Max(m_Health - a_Damage, 1));
	}

	/// <summary>Leaves a tutorial's structure with a tenth of its health, so it falls quickly.</summary>
	public void TutorialDamageStructure()
	{
		SetHealth(Mathf.Clamp(Mathf.RoundToInt(m_MaxHealth * s_TutorialStructureHealthFraction), 1, m_MaxHealth));
	}

	/// <summary>
	/// Sets the health (not above MaxHealth) and raises the events; reaching zero depletes and
	/// kills the unit, unless it is invulnerable, which keeps 1.
	/// </summary>
	private void SetHealth(int a_Health)
	{
		if (m_IsDead)
		{
			return;
		}
		int oldHealth = m_Health;
		int newHealth = Mathf.Min(a_Health, m_MaxHealth);
		if (newHealth <= 0 && m_DamageReceiveMode == EDamageReceiveMode.INVULNERABLE)
		{
			newHealth = Mathf.Min(1, m_MaxHealth);
		}

		if (newHealth <= 0)
		{
			m_Health = 0;
			if (EventHealthDepleted != null)
			{
				EventHealthDepleted(oldHealth, new HealthDepletedEventArgs());
			}
			Die();
			return;
		}

		m_Health = newHealth;
		if (oldHealth != newHealth && EventHealthChanged != null)
		{
			EventHealthChanged(oldHealth, newHealth);
		}
	}

	/// <summary>SHIELD for a hit on the shield, else the type of the unit's Surface (UNDEFINED without one).</summary>
	private Surface.ESurfaceType GetSurfaceType(bool a_ShieldHit)
	{
		if (a_ShieldHit)
		{
			return Surface.ESurfaceType.SHIELD;
		}
		Surface surface = GetComponentInChildren<Surface>();
		return surface != null ? surface.SurfaceType : Surface.ESurfaceType.UNDEFINED;
	}
}
