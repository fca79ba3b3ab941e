/*
 * Used while targeting is disabled: every unit is untargetable and every pair compares equal, so a
 * search pass assigns no target.
 */
using UnityEngine;

public sealed class DisabledTargeting : TargetingBehaviour
{
	public DisabledTargeting() : base( ETargetRequirement.None ) 
	{
	}

	protected override bool IsUnitTargetableInternal( Unit a_Unit )
	{
		return false;
	}
		
	public override int Evaluate( Transform a_AITransform, AIController.TargetableUnit a_CurrentTarget, AIController.TargetableUnit a_UnitA, AIController.TargetableUnit a_UnitB )
	{
		return 0;
	}
}
