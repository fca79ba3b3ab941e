/*
 * Runs a bomb-drop ability. Execute fires a pooled ballistic projectile from the origin plus
 * m_FireOffset toward the reticule. When the projectile raises its impact event, a gas effect
 * appears, and after m_ExplosionDelay an explosion deals splash damage. The gas and explosion pair
 * used is the configured entry whose area best matches the scaled area of effect.
 */
using System.Collections;
using UnityEngine;
 
public sealed class RadialAbility : Ability
{
    /// <summary>
    /// One gas and explosion pair sized for a given area; several entries let the visuals match
    /// different scales.
    /// </summary>
    [System.Serializable]
    private class MoabEffect
    {
        public float    m_AreaInUnits;
        public Effect   m_ExplosionEffect;
        public Effect   m_GasEffect;
    }
     
    [SerializeField]
    private float           m_ExplosionDelay       = 1f;
    [SerializeField]
    private BallisticKinematicProjectile m_DroneProjectile;
    [SerializeField]
    private MoabEffect[]    m_Effects;
    [SerializeField]
    private float           m_DamageMultiplier      = 1f;
    [SerializeField]
    private float           m_ScaleMultiplier       = 1f;
    [SerializeField]
    private float           m_AreaOfEffect          = 1f;
    [SerializeField]
    private Vector3         m_FireOffset            = new Vector3(0f, 5f, 0f);
 
    private int m_Damage;
 
    public override void Init(Unit a_Unit, float a_UnitDPS, GameData.EAttackType a_AttackType)
    {
        base.Init(a_Unit, a_UnitDPS, a_AttackType);
        m_Damage = Mathf.RoundToInt(m_DamageMultiplier * a_UnitDPS);
        // Scales the reticule by multiplying its current local scale, so each Init call applies
        // the factor again.
        m_Reticule.transform.localScale     *= m_ScaleMultiplier;
    }
 
    public override void Execute(Vector3 a_Origin)
    {
        base.Execute(a_Origin);
 
        // The area passed on is m_AreaOfEffect * m_ScaleMultiplier, which matches the scaled
        // reticule. Example: 2 and 1.5 give 3.
        CreateProjectile(a_Origin + m_FireOffset, m_Reticule.transform.position, m_AreaOfEffect * m_ScaleMultiplier);
    }
 
    private void CreateProjectile(Vector3 a_Origin, Vector3 a_Target, float a_Area)
    {
        VGPoolableObject rPoolable = m_DroneProjectile;
         
        // The out parameter replaces rPoolable's initial value, and nothing is fired if the pool
        // returns false.
        if (ObjectPoolManager.GetObject(m_DroneProjectile.gameObject, out rPoolable))
        {
            BallisticKinematicProjectile projectile     = rPoolable as BallisticKinematicProjectile;
            projectile.gameObject.layer                 = Layers.GetDroneCollisionLayer(m_Faction);
            projectile.TargetPosition                   = a_Target;
            projectile.Transform.position               = a_Origin;
            // The handler captures a_Area, so the impact uses the area fixed at launch.
            projectile.ImpactEvent                      += (a_ImpactPosition) => OnDroneImpact(a_ImpactPosition, a_Area);
            projectile.Enable();
        }
    }
 
    private void OnDroneImpact(Vector3 a_ImpactPosition, float a_Area)
    {
        MoabEffect  moabEffect  = PickClosestEffect(a_Area);
        // The effect is chosen at impact time; PopSmoke then spaces the gas and the explosion
        // m_ExplosionDelay seconds apart.
        StartCoroutine(PopSmoke(a_ImpactPosition, a_Area, moabEffect));
    }
 
    private IEnumerator PopSmoke(Vector3 a_ImpactPosition, float a_Area, MoabEffect a_Effect)
    {
        VGPoolableObject    gasEffectObject = null;
 
        GameObject          gasEffect       = a_Effect.m_GasEffect.GameObject;
        if (ObjectPoolManager.GetObject(gasEffect, out gasEffectObject))
        {
            gasEffectObject.Transform.position = a_ImpactPosition;
            gasEffectObject.Enable();
        }
 
        yield return new WaitForSeconds(m_ExplosionDelay);
 
        HideReticule();
 
        Ignite(a_ImpactPosition, a_Area, a_Effect);
    }
 
    private void Ignite(Vector3 a_ImpactPosition, float a_Area, MoabEffect a_Effect)
    {
        VGPoolableObject    explodeEffectObject = null;
 
        GameObject          explodeEffect       = a_Effect.m_ExplosionEffect.GameObject;
        if (ObjectPoolManager.GetObject(explodeEffect, out explodeEffectObject))
        {
            explodeEffectObject.Transform.position = a_ImpactPosition;
            explodeEffectObject.Enable();
        }
         
        // Damage lands in the same step as the explosion effect and hits this faction's
        // splash-damage layers; execution is marked finished afterwards.
        DamageNearbyUnits(m_Damage, a_ImpactPosition, a_Area, Layers.GetSplashDamageLayers(m_Faction));
 
        m_IsExecuting = false;
    }
 
    /// <summary>
    /// Returns the effect with the smallest difference between m_AreaInUnits and a_Area. Ties keep
    /// the earlier entry, and an empty array gives null. Example: areas 2, 5 and 10 with a_Area 6
    /// give differences 4, 1 and 4, so the entry for 5 wins.
    /// </summary>
    private MoabEffect PickClosestEffect(float a_Area)
    {
        MoabEffect  pickedEffect    = null;
        float       minAreaDiff     = float.MaxValue;
 
        foreach (var effect in m_Effects)
        {
            float areaDiff = Mathf.Abs(effect.m_AreaInUnits - a_Area);
 
            if (areaDiff < minAreaDiff)
            {
                pickedEffect    = effect;
                minAreaDiff     = areaDiff;
            }
        }
 
        return pickedEffect;
    }
}
