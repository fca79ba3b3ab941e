/*
 * Base for target ranking. It holds a fixed target requirement, combines a unit's TARGETABLE state
 * with a subclass filter, and declares Evaluate, a comparison where a negative result sorts unit A
 * before unit B.
 */
using UnityEngine;

public abstract class TargetingBehaviour
{
	public enum ETargetRequirement
	{
		None = 0,
		AvoidWorldCollision,
		LineOfSight,
	}

	private readonly ETargetRequirement m_TargetRequirement = ETargetRequirement.None;

	protected TargetingBehaviour( ETargetRequirement a_TargetRequirement )
	{
		m_TargetRequirement = a_TargetRequirement;
	}

	public virtual ETargetRequirement GetTargetRequirement( Unit a_Unit )
	{
		return m_TargetRequirement;
	}

	/// <summary>
	/// The targetable-state check always applies, and overrides of the internal filter cannot skip
	/// it.
	/// </summary>
	public bool IsUnitTargetable( Unit a_Unit )
	{
		return a_Unit.UnitTargetableState == Unit.EUnitTargetableState.TARGETABLE && IsUnitTargetableInternal( a_Unit );
	}

	protected virtual bool IsUnitTargetableInternal( Unit a_Unit )
	{
		return true;
	}
		
	public abstract int Evaluate( Transform a_AITransform, AIController.TargetableUnit a_CurrentTarget, AIController.TargetableUnit a_UnitA, AIController.TargetableUnit a_UnitB );
}
