/*
 * Shows or clears a hint on an enemy vehicle giving how strongly a player unit's attack type hits
 * that enemy's shielding type. Play restarts the hint with the multiplier from
 * GameData.GetDamageMultiplier, and Stop only clears it. Both do nothing when the unit has no
 * VehicleAnimations among its children.
 */
using UnityEngine;
using static GameData;

public static class AttackMultiplierAnimationFunctions 
{
    public static void Play(Unit a_PlayerUnit, Unit a_EnemyUnit)
    {
        VehicleAnimations animations = a_EnemyUnit.gameObject.GetComponentInChildren<VehicleAnimations>();
        if (animations != null)
        {
            animations.StopAttackMultiplierHintAnimation();

            EAttackType attackType = a_PlayerUnit.AvailableUnit.m_UnitDefinition.m_AbilityDefinition.m_AttackType;
            EShieldingType shieldingType = a_EnemyUnit.AvailableUnit.m_UnitDefinition.m_Class.m_ShieldingType;

            float multiplier = GameData.GetDamageMultiplier(attackType, shieldingType);

            animations.PlayAttackMultiplierHintAnimation(multiplier);
        }
    }

    public static void Stop(Unit a_Unit)
    {
        VehicleAnimations animations = a_Unit.gameObject.GetComponentInChildren<VehicleAnimations>();
        if (animations != null)
        {
            animations.StopAttackMultiplierHintAnimation();
        }
    }
}
