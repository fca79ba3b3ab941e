/*
 * A unit slot that always reports being in a standoff.
 */
using UnityEngine;

public class EnemyStandoffSlot : UnitSlot 
{
    public const int StandoffsUnitSlotOffset = 1000;

    public override bool IsInStandoff { get { return true; } }
}
