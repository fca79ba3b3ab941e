/*
 * Orders candidates as targetable first, then higher ThreatLevel, then visible first, then puts
 * the current target ahead of anything it is compared with. If the current target's threat level
 * is at least the pair's shared level, other pairs compare equal. Otherwise the nearer unit wins.
 */
using UnityEngine;

public sealed class EngageFirstTargetBehaviour : TargetingBehaviour
{
	public EngageFirstTargetBehaviour( ETargetRequirement a_TargetRequirement ) : base( a_TargetRequirement ) 
	{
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

		// Reaching here means both units have the same threat level and are both visible, so
		// threatLevelA stands for both.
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
			
			// Returning 0 means distance is ignored among units that are no more threatening than
			// the current target.
			if( a_CurrentTarget.Unit.ThreatLevel >= threatLevelA )
			{
				return 0;
			}
		}

		// prioritize closest
		float sqrDistanceA = ( a_UnitA.ColliderTransform.position - a_AITransform.position ).sqrMagnitude;
		float sqrDistanceB = ( a_UnitB.ColliderTransform.position - a_AITransform.position ).sqrMagnitude;

		if( sqrDistanceA < sqrDistanceB )
		{
			return -1;
		}
		
		if( sqrDistanceA > sqrDistanceB )
		{
			return 1;
		}
		
		return 0;
	}
}
