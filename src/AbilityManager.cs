using System;
using UnityEngine;

/// <summary>
/// A squad unit's ability and shield (on the "Units/Player" prefab). One energy charge, 0 to 1,
/// fills over time and pays for either the ability (aimed with the reticule, then executed from the
/// unit) or the shield (which then drains; what is left of it comes back as energy). Drives the
/// unit's AbilityButton on the HUD.
/// </summary>
public class AbilityManager : MonoBehaviour
{
	/// <summary>Seconds an empty charge takes to fill at the default regeneration speed.</summary>
	[SerializeField]
	private float m_RechargeTime = 10f;

	/// <summary>Raised when the shield takes the charge, so the ability cannot be aimed any more.</summary>
	public event Action<AbilityManager> UnavailableEvent;

	public event Action<AbilityManager> ExecuteEvent;

	private Unit m_Unit;
	private Ability m_Ability;
	private Shield m_Shield;
	private AbilityButton m_Button;
	private float m_Energy;
	private float m_RegenerationMultiplier = 1f;
	private bool m_IsTargeting;
	private Vector3 m_TargetPosition;

	/// <summary>Full charge, alive, and no shield up.</summary>
	public bool IsAbilityAvailable
	{
		get { return m_Ability != null && m_Energy >= 1f && !IsShielded && !IsDead; }
	}

	public bool IsTargeting
	{
		get { return m_IsTargeting; }
	}

	public bool IsShielded
	{
		get { return m_Shield != null && m_Shield.IsActive; }
	}

	/// <summary>Where the ability is aimed; moves the reticule while targeting.</summary>
	public Vector3 TargetPosition
	{
		set
		{
			m_TargetPosition = value;
			if (m_IsTargeting)
			{
				m_Ability.SetReticulePosition(m_TargetPosition);
			}
		}
	}

	/// <summary>The charge, 0 to 1.</summary>
	public float CurrentEnergy
	{
		get { return m_Energy; }
	}

	private bool IsDead
	{
		get { return m_Unit == null || m_Unit.UnitShielding.IsDead; }
	}

	/// <summary>Instantiates the unit's ability and shield under the unit and hooks up its HUD button.</summary>
	public void InitAbility(GameObject a_AbilityPrefab, GameObject a_ShieldPrefab, AvailableUnit a_Unit)
	{
		m_Unit = GetComponent<Unit>();
		m_Unit.UnitShielding.EventUnitDied += OnUnitDied;

		if (a_AbilityPrefab != null)
		{
			m_Ability = ((GameObject)Instantiate(a_AbilityPrefab)).GetComponent<Ability>();
			AttachToUnit(m_Ability.transform);
			m_Ability.Init(m_Unit, a_Unit.DPS, a_Unit.m_UnitDefinition.m_AbilityDefinition.m_AttackType);
		}
		else
		{
			Debug.LogError("AbilityManager.InitAbility(): no ability prefab for " + name, this);
		}

		if (a_ShieldPrefab != null)
		{
			m_Shield = ((GameObject)Instantiate(a_ShieldPrefab)).GetComponent<Shield>();
			AttachToUnit(m_Shield.transform);
			m_Shield.Init(m_Unit);
			m_Shield.EventShieldDisabled += OnShieldDisabled;
		}
		else
		{
			Debug.LogError("AbilityManager.InitAbility(): no shield prefab for " + name, this);
		}

		m_Button = FindButton(a_Unit);
		if (m_Button != null)
		{
			m_Button.Init(a_Unit.m_UnitDefinition.m_AbilityDefinition.m_Name);
			m_Button.AbilityUnavailable();
		}
		SetEnergy(0f);
	}

	/// <summary>Shows the reticule, first on the unit; the button turns selected.</summary>
	public void StartAbilityTargeting()
	{
		if (!m_IsTargeting && IsAbilityAvailable)
		{
			m_IsTargeting = true;
			m_TargetPosition = m_Unit.Transform.position;
			m_Ability.SetReticulePosition(m_TargetPosition);
			m_Ability.ShowReticule();
			if (m_Button != null)
			{
				m_Button.AbilitySelected();
			}
		}
	}

	public void AbortAbilityTargeting()
	{
		if (m_IsTargeting)
		{
			m_IsTargeting = false;
			m_Ability.HideReticule();
			if (m_Button != null)
			{
				m_Button.AbilityUnselected();
			}
		}
	}

	/// <summary>Fires the aimed ability from the unit's position and spends the charge.</summary>
	public void ExecuteAbility()
	{
		if (!m_IsTargeting)
		{
			return;
		}
		m_IsTargeting = false;
		if (!IsAbilityAvailable)
		{
			m_Ability.HideReticule();
			return;
		}

		m_Ability.GhostReticule();
		m_Ability.Execute(m_Unit.Transform.position);
		if (m_Button != null)
		{
			m_Button.AbilityUnavailable();
		}
		SetEnergy(0f);

		if (ExecuteEvent != null)
		{
			ExecuteEvent(this);
		}
	}

	/// <summary>Raises the shield with the full charge (only when charged), or takes it down.</summary>
	public void SetShieldEnabled(bool a_Enabled)
	{
		if (m_Shield == null)
		{
			return;
		}
		if (a_Enabled)
		{
			if (!IsShielded && !IsDead && m_Energy >= 1f)
			{
				AbortAbilityTargeting();
				m_Shield.EnableShield(1f);
				m_Energy = 0f;
				if (UnavailableEvent != null)
				{
					UnavailableEvent(this);
				}
			}
		}
		else if (IsShielded)
		{
			m_Shield.DisableShield();
		}
	}

	/// <summary>Charges a_Multiplier times faster (the speed-up button).</summary>
	public void SpeedUpRegeneration(float a_Multiplier)
	{
		m_RegenerationMultiplier = a_Multiplier;
	}

	public void SetDefaultRegeneration()
	{
		m_RegenerationMultiplier = 1f;
	}

	public void TutorialSetFullCharge()
	{
		if (!IsShielded && !IsDead)
		{
			SetEnergy(1f);
		}
	}

	private void Update()
	{
		if (IsDead || m_Ability == null)
		{
			return;
		}
		if (IsShielded)
		{
			if (m_Button != null)
			{
				m_Button.Discharge(m_Shield.NormalizedShieldValue);
			}
		}
		else if (m_Energy < 1f)
		{
			SetEnergy(m_Energy + Time.deltaTime * m_RegenerationMultiplier / m_RechargeTime);
		}
	}

	/// <summary>Sets the charge (clamped to 0..1), keeps the idle shield's value equal to it and updates the button.</summary>
	private void SetEnergy(float a_Energy)
	{
		bool wasFull = m_Energy >= 1f;
		m_Energy = Mathf.Clamp01(a_Energy);
		if (m_Shield != null && !m_Shield.IsActive)
		{
			m_Shield.NormalizedShieldValue = m_Energy;
		}
		if (m_Button != null)
		{
			m_Button.Charge(m_Energy);
			if (m_Energy >= 1f && !wasFull)
			{
				m_Button.AbilityRecharged();
			}
		}
	}

	/// <summary>What the shield did not use comes back as charge; a used-up shield plays the depleted look.</summary>
	private void OnShieldDisabled()
	{
		float remaining = m_Shield.NormalizedShieldValue;
		if (m_Button != null && !IsDead)
		{
			if (remaining <= 0f)
			{
				m_Button.AbilityDepleted();
			}
			else
			{
				m_Button.AbilityUnavailable();
			}
		}
		m_Energy = 0f;
		if (!IsDead)
		{
			SetEnergy(remaining);
		}
	}

	private void OnUnitDied(UnitShielding a_UnitShielding)
	{
		AbortAbilityTargeting();
		SetShieldEnabled(false);
		if (m_Button != null)
		{
			m_Button.AbilityDisabled();
		}
	}

	private void AttachToUnit(Transform a_Child)
	{
		a_Child.parent = m_Unit.Transform;
		a_Child.localPosition = Vector3.zero;
		a_Child.localRotation = Quaternion.identity;
	}

	/// <summary>The HUD's button in this unit's squad position (HudScreen lists one per squad unit, in squad order).</summary>
	private static AbilityButton FindButton(AvailableUnit a_Unit)
	{
		HudScreen hud = (HudScreen)FindObjectOfType(typeof(HudScreen));
		PlayableMission mission = MissionLoader.CurrentMission;
		if (hud == null || hud.AbilityButtons == null || mission == null || mission.SquadUnits == null)
		{
			return null;
		}
		int index = Array.IndexOf(mission.SquadUnits, a_Unit);
		return index >= 0 && index < hud.AbilityButtons.Length ? hud.AbilityButtons[index] : null;
	}
}
