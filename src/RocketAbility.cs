/*
 * Runs a rocket-drone ability. Execute records where every rocket target stands. A single reused
 * drone then rises from the origin to a fire point and launches each sequence's rockets in turn,
 * pausing after each sequence. Every pooled rocket deals splash damage where it lands. After the
 * last sequence the drone spawns an optional explosion and is hidden.
 */
using System.Collections;
using UnityEngine;
 
public sealed class RocketAbility : Ability
{
    [System.Serializable]
    public class RocketSequence
    {
        public Transform[]  m_RocketTargets;
 
        /// <summary>
        /// Since rocket targets can be on mobile units we need to cache their positions at the time of the sequence execution.
        /// </summary>
        [HideInInspector]
        public Vector3[]    m_TargetPositions;
    }
     
    [SerializeField]
    private float               m_DelayBetweenRockets;
    [SerializeField]
    private GameObject          m_DronePrefab;
    [SerializeField]
    private BallisticKinematicProjectile m_RocketProjectile;
    [SerializeField]
    private Effect              m_DroneExplosionEffect;
    [SerializeField]
    private RocketSequence[]    m_RocketSequences;
    [SerializeField]
    private float               m_DamageMultiplier      = 1f;
    [SerializeField]
    private Vector3             m_RocketFireOffset      = new Vector3(0f, 3f, 0f);
    [SerializeField]
    private float               m_DroneRiseSpeed        = 1f;
    [SerializeField]
    private float               m_AreaOfEffect          = 1f;
 
    private int         m_Damage;
    private GameObject  m_DroneInstance;
 
    /// <summary>
    /// Creates the single drone once and sizes each sequence's position cache to its target count;
    /// Execute relies on these arrays matching m_RocketTargets in length.
    /// </summary>
    private void Awake()
    {
        m_DroneInstance = Instantiate(m_DronePrefab) as GameObject;
        m_DroneInstance.transform.parent = transform;
        m_DroneInstance.SetActive(false);
 
        foreach(var sequence in m_RocketSequences)
        {
            sequence.m_TargetPositions = new Vector3[sequence.m_RocketTargets.Length];
        }
    }
 
    public override void Init(Unit a_Unit, float a_UnitDPS, GameData.EAttackType a_AttackType)
    {
        base.Init(a_Unit, a_UnitDPS, a_AttackType);
        m_Damage = Mathf.RoundToInt(m_DamageMultiplier * a_UnitDPS);
    }
 
    public override void Execute(Vector3 a_Origin)
    {
        base.Execute(a_Origin);
 
        foreach (var sequence in m_RocketSequences)
        {
            for (int i = 0, count = sequence.m_RocketTargets.Length; i != count; ++i)
            {
                // Positions are copied now, so rockets fly to where the targets stood at execution
                // even if they move while the drone rises.
                sequence.m_TargetPositions[i] = sequence.m_RocketTargets[i].position;
            }
        }
 
        DeployDrone(a_Origin, m_AreaOfEffect);
    }
 
    private void DeployDrone(Vector3 a_Origin, float a_Area)
    {
        m_DroneInstance.SetActive(true);
        m_DroneInstance.transform.position = a_Origin;
        // The fire point is the origin plus m_RocketFireOffset; it is both where the drone stops
        // and where every rocket starts.
        StartCoroutine(RiseThenFire(m_DroneInstance.transform, a_Origin + m_RocketFireOffset, a_Area));
    }
 
    private IEnumerator RiseThenFire(Transform a_DroneObject, Vector3 a_DroneTargetPosition, float a_Area)
    {
        Vector3     toTargetPos     = a_DroneTargetPosition - a_DroneObject.position;
        float       sqrMag          = toTargetPos.sqrMagnitude;
 
        // After waiting a frame, moves the drone m_DroneRiseSpeed units per second and snaps it
        // onto the fire point once a step would reach it. Example: height 3, speed 1 and deltaTime
        // 0.5 give steps of 0.5; when 0.5 remains, the step equals it and the drone snaps.
        while (true)
        {
            yield return null;
 
            float moveDelta = Time.deltaTime * m_DroneRiseSpeed;
 
            if (moveDelta * moveDelta < sqrMag)
            {
                a_DroneObject.position += toTargetPos.normalized * moveDelta;
            }
            else
            {
                a_DroneObject.position  = a_DroneTargetPosition;
                break;
            }
 
            toTargetPos     = a_DroneTargetPosition - a_DroneObject.position;
            sqrMag          = toTargetPos.sqrMagnitude;
        }
 
        GameObject rocketPrefabObject = m_RocketProjectile.gameObject;
 
        // All rockets of a sequence fire in the same frame. The wait follows every sequence,
        // including the last, so the drone lingers for m_DelayBetweenRockets before exploding.
        for (int i = 0; i != m_RocketSequences.Length; ++i)
        {
            foreach (Vector3 targetLocation in m_RocketSequences[i].m_TargetPositions)
            {
                FireRocket(rocketPrefabObject, a_DroneTargetPosition, targetLocation, a_Area);
            }
             
            yield return new WaitForSeconds(m_DelayBetweenRockets);
        }
 
        VGPoolableObject explodeEffect  = null;
 
        // The explosion effect is optional: a null reference skips it, and the drone is hidden
        // either way.
        if (m_DroneExplosionEffect != null
            && ObjectPoolManager.GetObject(m_DroneExplosionEffect.gameObject, out explodeEffect))
        {
            explodeEffect.Transform.position    = a_DroneTargetPosition;
            explodeEffect.Transform.rotation    = a_DroneObject.rotation;
            explodeEffect.Enable();
        }
 
        a_DroneObject.gameObject.SetActive(false);
    }
 
    private void FireRocket(GameObject a_RocketPrefab, Vector3 a_Origin, Vector3 a_TargetLocation, float a_Area)
    {
        VGPoolableObject rocket = null;
 
        if (ObjectPoolManager.GetObject(a_RocketPrefab, out rocket))
        {
            // The layer mask is read at launch and captured by the impact handler.
            int damageLayers                    = Layers.GetSplashDamageLayers(m_Faction);
            BallisticKinematicProjectile projectile     = rocket as BallisticKinematicProjectile;
            projectile.GameObject.layer                 = Layers.GetDroneCollisionLayer(m_Faction);
            projectile.TargetPosition                   = a_TargetLocation;
            projectile.Transform.position               = a_Origin;
            // On impact each rocket hides the reticule and damages units within a_Area of where it
            // landed.
            projectile.ImpactEvent += (a_ImpactPosition) =>
                {
                    HideReticule();
                    DamageNearbyUnits(m_Damage, a_ImpactPosition, a_Area, damageLayers);
                };
            projectile.Enable();
        }
         
        // Runs for every rocket requested, whether or not the pool supplied one.
        m_IsExecuting = false;
         
    }
}
