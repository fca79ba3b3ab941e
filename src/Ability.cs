using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the unit and boss abilities (LineAbility, RadialAbility, RocketAbility): owner, attack
/// type, the reticule that shows where the ability lands, and splash damage. The subclasses
/// declare their own private Awake, so no lifecycle method is declared here.
/// </summary>
public abstract class Ability : MonoBehaviour
{
	/// <summary>The reticule's child object inside the ability prefab; targets and end points hang under it.</summary>
	[SerializeField]
	protected GameObject m_Reticule;

	/// <summary>Alpha of the reticule's materials once ghosted (aim locked while the ability runs).</summary>
	[SerializeField]
	private float m_GhostAlpha = 0.5f;

	protected Unit m_Unit;

	/// <summary>The owner's faction.</summary>
	protected Unit.EFaction m_Faction;

	protected bool m_IsExecuting;

	private GameData.EAttackType m_AttackType;

	public bool IsExecuting
	{
		get { return m_IsExecuting; }
	}

	public GameData.EAttackType AttackType
	{
		get { return m_AttackType; }
	}

	public virtual void Init(Unit a_Unit, float a_UnitDPS, GameData.EAttackType a_AttackType)
	{
		m_Unit = a_Unit;
		m_Faction = a_Unit.Faction;
		m_AttackType = a_AttackType;
		HideReticule();
	}

	/// <summary>Starts the ability from a_Origin, aimed at the reticule; the subclass clears IsExecuting when done.</summary>
	public virtual void Execute(Vector3 a_Origin)
	{
		m_IsExecuting = true;
	}

	public void ShowReticule()
	{
		SetReticuleAlpha(1f);
		m_Reticule.SetActive(true);
	}

	public void HideReticule()
	{
		m_Reticule.SetActive(false);
	}

	/// <summary>Keeps the reticule shown but faded: the aim is taken and can no longer change.</summary>
	public void GhostReticule()
	{
		SetReticuleAlpha(m_GhostAlpha);
	}

	public void SetReticulePosition(Vector3 a_Position)
	{
		m_Reticule.transform.position = a_Position;
	}

	/// <summary>Deals a_Damage, of this ability's attack type, once to every unit with a collider on a_LayerMask within a_Area of a_Position.</summary>
	protected void DamageNearbyUnits(int a_Damage, Vector3 a_Position, float a_Area, int a_LayerMask)
	{
		Collider[] hitColliders = Physics.OverlapSphere(a_Position, a_Area, a_LayerMask);
		List<UnitShielding> damaged = new List<UnitShielding>();
		for (int i = 0; i < hitColliders.Length; ++i)
		{
			UnitShielding shielding = hitColliders[i].GetUnitShielding();
			if (shielding != null && !damaged.Contains(shielding))
			{
				damaged.Add(shielding);
				shielding.ReceiveDamage(a_Damage, m_AttackType);
			}
		}
	}

	private void SetReticuleAlpha(float a_Alpha)
	{
		foreach (Renderer reticuleRenderer in m_Reticule.GetComponentsInChildren<Renderer>(true))
		{
			Color color = reticuleRenderer.material.color;
			color.a = a_Alpha;
			reticuleRenderer.material.color = color;
		}
	}
}
