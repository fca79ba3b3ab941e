/*
 * Orders candidates as targetable first, then higher ThreatLevel, then visible before hidden, then
 * by UnitShielding health. Health sorts lowest first in LOWEST mode and highest first in HIGHEST
 * mode. Finally the current target goes ahead of units with equal health. Only the base
 * targetable-state check applies, with no extra filter.
 */
using UnityEngine;

public class HealthBasedTargetingBehaviour : TargetingBehaviour
{
	public enum HealthEngageMode
	{
		HIGHEST = 0,
		LOWEST
	}

	private readonly HealthEngageMode m_HealthEngageMode;
	
	public HealthBasedTargetingBehaviour( HealthEngageMode a_HealthEngageMode, ETargetRequirement a_TargetRequirement ) : base( a_TargetRequirement ) 
	{
		m_HealthEngageMode = a_HealthEngageMode;
	}
	
	public override int Evaluate( Transform a_AITransform, AIController.TargetableUnit a_CurrentTarget, AIController.TargetableUnit a_UnitA, AIController.TargetableUnit a_UnitB )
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

		// prioritize higher value targets
		int threatLevelA = unitA.ThreatLevel;
		int threatLevelB = unitB.ThreatLevel;

		if( threatLevelA < threatLevelB )
		{
			return 1;
		}
		
		if( threatLevelA > threatLevelB )
		{
			return -1;
		}

		// prioritize *attacking* in-view targets over out-of-view ones
		bool unitAVisible = unitA.Visible;
		bool unitBVisible = unitB.Visible;

		if( unitAVisible && !unitBVisible )
		{
			return -1;
		}
		
		if( !unitAVisible && unitBVisible )
		{
			return 1;
		}

		if( !unitAVisible && !unitBVisible )
		{
			return 0;
		}

		// prioritize by health
		if( m_HealthEngageMode == HealthEngageMode.LOWEST )
		{
			if( a_UnitA.UnitShielding.Health < a_UnitB.UnitShielding.Health )
			{
				return -1;
			}

			if( a_UnitA.UnitShielding.Health > a_UnitB.UnitShielding.Health )
			{
				return 1;
			}
		}
		else // HIGHEST
		{
			if( a_UnitA.UnitShielding.Health < a_UnitB.UnitShielding.Health )
			{
				return 1;
			}

			if( a_UnitA.UnitShielding.Health > a_UnitB.UnitShielding.Health )
			{
				return -1;
			}
		}

		// prioritize current target
		if( a_CurrentTarget != null )
		{
			if( a_UnitA == a_CurrentTarget )
			{
				return -1;
			}

			if( a_UnitB == a_CurrentTarget )
			{
				return 1;
			}
		}
		
		return 0;
	}
}
