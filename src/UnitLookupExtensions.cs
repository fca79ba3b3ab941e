using UnityEngine;

/// <summary>
/// Finds the unit a component (a collider, a transform of a unit's model) belongs to, by walking
/// up its parents.
/// </summary>
public static class UnitLookupExtensions
{
	/// <summary>The Unit on a_Component's object or one of its parents, or null.</summary>
	public static Unit GetUnit(this Component a_Component)
	{
		return a_Component.transform.GetFirstComponentInParents<Unit>();
	}

	/// <summary>The UnitShielding on a_Component's object or one of its parents, or null.</summary>
	public static UnitShielding GetUnitShielding(this Component a_Component)
	{
		return a_Component.transform.GetFirstComponentInParents<UnitShielding>();
	}
}
