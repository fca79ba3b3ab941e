/*
 * Orders candidates for target selection by a fixed chain of keys. Targetable units come before
 * untargetable ones, then higher ThreatLevel first, then visible before hidden. Last comes
 * distance: nearest first in CLOSEST mode and farthest first in GREATEST mode. Units on the
 * structures layer are filtered out unless they carry a StructureTurret.
 */
using UnityEngine;

public sealed class DistanceBasedTargetingBehaviour : TargetingBehaviour
{
	public enum DistanceEngageMode
	{
		CLOSEST = 0,
		GREATEST
	}

	private readonly DistanceEngageMode m_DistanceEngageMode;
	
	public DistanceBasedTargetingBehaviour( DistanceEngageMode a_DistanceEngageMode, ETargetRequirement a_TargetRequirement ) : base( a_TargetRequirement ) 
	{
		m_DistanceEngageMode = a_DistanceEngageMode;
	}

	/// <summary>
	/// A unit on the structures layer passes only if it has a StructureTurret. Units on any other
	/// layer always pass this filter.
	/// </summary>
	protected override bool IsUnitTargetableInternal( Unit a_Unit )
	{
		return ( a_Unit.CachedGameObject.layer != Layers.GetLayer( Layers.LayerName.structures ) || 
				a_Unit.GetComponent<StructureTurret>() != null );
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
		
		// Two untargetable units compare equal, and so do two hidden units further down, so later
		// keys are never consulted for them.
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

		// prioritize by distance
		float sqrDistanceA = ( a_UnitA.ColliderTransform.position - a_AITransform.position ).sqrMagnitude;
		float sqrDistanceB = ( a_UnitB.ColliderTransform.position - a_AITransform.position ).sqrMagnitude;

		if( m_DistanceEngageMode == DistanceEngageMode.CLOSEST )
		{
			if( sqrDistanceA < sqrDistanceB )
			{
				return -1;
			}
		
			if( sqrDistanceA > sqrDistanceB )
			{
				return 1;
			}
		}
		else
		{
			if( sqrDistanceA < sqrDistanceB )
			{
				return 1;
			}
		
			if( sqrDistanceA > sqrDistanceB )
			{
				return -1;
			}
		}
		
		return 0;
	}
}
