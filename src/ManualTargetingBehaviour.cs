/*
 * Ranks an explicit list of units ahead of everything else and falls back to an optional automatic
 * behaviour for units outside the list. Listed units are targetable whatever the fallback says,
 * and they use this behaviour's own target requirement. Unlisted units take the fallback's
 * requirement. Targets must be set before use, because every method reads it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public sealed class ManualTargetingBehaviour : TargetingBehaviour
{
	private TargetingBehaviour m_AutoTargetingBehaviour = null;
	private List<Unit> m_Targets = null;

	public ManualTargetingBehaviour( ETargetRequirement a_TargetRequirement, TargetingBehaviour a_AutoTargetingBehaviour = null ) : base( a_TargetRequirement ) 
	{
		m_AutoTargetingBehaviour = a_AutoTargetingBehaviour;
	}

	public TargetingBehaviour AutoTargetingBehaviour
	{
		set { m_AutoTargetingBehaviour = value; }
	}

	public List<Unit> Targets
	{
		set { m_Targets = value; }
	}
		
	public override ETargetRequirement GetTargetRequirement( Unit a_Unit )
	{
		if( m_Targets.IndexOf( a_Unit ) < 0 && m_AutoTargetingBehaviour != null )
		{
			return m_AutoTargetingBehaviour.GetTargetRequirement( a_Unit );
		}

		return base.GetTargetRequirement( a_Unit );
	}

	public override int Evaluate( Transform a_AITransform, AIController.TargetableUnit a_CurrentTarget, AIController.TargetableUnit a_UnitA, AIController.TargetableUnit a_UnitB )
    {
		// With an empty list the fallback alone decides. If there is no fallback either, every
		// pair is equal.
		if( m_Targets.Count > 0 )
		{
			Unit unitA = a_UnitA.Unit;
			Unit unitB = a_UnitB.Unit;
			bool unitATargetable = IsUnitTargetable( unitA );
			bool unitBTargetable = IsUnitTargetable( unitB );

			if( unitATargetable && !unitBTargetable )
			{
				return -1;
			}
			
			if( !unitATargetable && unitBTargetable )
			{
				return 1;
			}
			
			if( !unitATargetable && !unitBTargetable )
			{
				return 0;
			}

			int indexA = m_Targets.IndexOf( a_UnitA.Unit );
			int indexB = m_Targets.IndexOf( a_UnitB.Unit );
			
			if( indexA >= 0 && indexB >= 0 )
			{
				// Listed units keep their list order. With Targets [X, Y], X has index 0 and Y
				// index 1, so X against Y gives -1 and X sorts first.
				return indexA - indexB;
			}
			
			if( indexB >= 0 )
			{
				return 1;
			}
			
			if( indexA >= 0 )
			{
				return -1;
			}
		}

		return m_AutoTargetingBehaviour != null ? m_AutoTargetingBehaviour.Evaluate( a_AITransform, a_CurrentTarget, a_UnitA, a_UnitB ) : 0;
	}

	protected override bool IsUnitTargetableInternal( Unit a_Unit )
	{
		bool targetable = m_Targets.IndexOf( a_Unit ) >= 0;

		if( m_AutoTargetingBehaviour != null )
		{
			targetable |= m_AutoTargetingBehaviour.IsUnitTargetable( a_Unit );
		}

		return targetable;
	}
}
