/*
 * Runs a drone strike ability. On Execute each drone launches from the origin, flies level to one
 * of the pattern end points, and then sweeps a downward laser that damages opposing units beneath
 * it before the drone explodes. Awake builds the drones once and Init fixes the damage per drone.
 * Execute starts a chain of coroutines for each drone: FlyDroneToReticule, then PatternExecution,
 * which ends in DestroyDrone. OnDisable stops every running coroutine and clears the executing
 * flag.
 */
using System.Collections;
using UnityEngine;
 
public sealed class LineAbility : Ability
{
    /// <summary>
    /// Holds the objects built for one drone, plus the shielding its beam last damaged, so that one
    /// unit is not hit again on every raycast.
    /// </summary>
    private class Drone
    {
        public GameObject   m_DroneInstance;
        public Animation    m_DroneAnimNode;
        public GameObject   m_LaserBeamInstance;
        public GameObject   m_LaserImpactInstance;
        public UnitShielding m_HitUnitShielding;
    }
     
    [SerializeField]
    private int                 m_NumberOfDrones        = 1;
    [SerializeField]
    private AnimationClip       m_DeploymentAnimation;
    [SerializeField]
    private AnimationClip       m_PatternAnimation;
    [SerializeField]
    private AnimationClip       m_TravelingAnimation;
    [SerializeField]
    private GameObject          m_DronePrefab;
    [SerializeField]
    private GameObject          m_LaserImpactPrefab;
    [SerializeField]
    private string              m_LaserImpactLoopEndAudioName;
    [SerializeField]
    private GameObject          m_LaserBeamPrefab;
    [SerializeField]
    private Effect              m_DroneExplosionEffect;
    [SerializeField]
    private Effect              m_UnitHitEffect;
    [SerializeField]
    private Transform[]         m_PatternEndPoints;
    [SerializeField]
    private float               m_FlyingSpeed                   = 1f;
    [SerializeField]
    private float               m_PatternSpeed                  = 1f;
    [SerializeField]
    private float               m_PatternDurationMultiplier     = 1f;
    [SerializeField]
    private float               m_RaycastsPerSecond             = 1f;
    [SerializeField]
    private float               m_DamageMultiplier              = 1f;
 
    private Drone[] m_Drones;
    private int     m_Damage;
 
    /// <summary>
    /// Builds the hierarchy drone root, animated node, laser beam, laser impact, so the beam
    /// follows the animation and the impact follows the beam. The three clips are registered by
    /// name because later Play calls look them up that way. Drones start inactive until Execute.
    /// </summary>
    private void Awake()
    {
        m_Drones = new Drone[m_NumberOfDrones];
        for (int i = 0; i != m_NumberOfDrones; ++i)
        {
            Drone drone         = new Drone();
            drone.m_DroneInstance       = Instantiate(m_DronePrefab) as GameObject;
            drone.m_DroneInstance.transform.parent = transform;
            drone.m_DroneAnimNode       = drone.m_DroneInstance.GetComponentInChildren<Animation>();
            drone.m_DroneAnimNode.AddClip(m_DeploymentAnimation, m_DeploymentAnimation.name);
            drone.m_DroneAnimNode.AddClip(m_PatternAnimation, m_PatternAnimation.name);
            drone.m_DroneAnimNode.AddClip(m_TravelingAnimation, m_TravelingAnimation.name);
            drone.m_LaserBeamInstance   = Instantiate(m_LaserBeamPrefab) as GameObject;
            drone.m_LaserBeamInstance.transform.parent = drone.m_DroneAnimNode.transform;
            drone.m_LaserImpactInstance = Instantiate(m_LaserImpactPrefab) as GameObject;
            drone.m_LaserImpactInstance.transform.parent = drone.m_LaserBeamInstance.transform;
 
            drone.m_DroneInstance.SetActive(false);
             
            m_Drones[i] = drone;
        }
    }
 
    public override void Init(Unit a_Unit, float a_UnitDPS, GameData.EAttackType a_AttackType)
    {
        base.Init(a_Unit, a_UnitDPS, a_AttackType);
        // Unit DPS is split across the drones. Example: multiplier 2, DPS 15 and 2 drones give
        // round(15) = 15 damage per hit.
        m_Damage = Mathf.RoundToInt(m_DamageMultiplier * a_UnitDPS / m_NumberOfDrones);
    }
     
    public override void Execute(Vector3 a_Origin)
    {
        base.Execute(a_Origin);
         
        // endpoints refers to the m_PatternEndPoints array itself, so the swap below reorders the
        // field. At least two end points are needed, and at least one for each drone.
        var endpoints = m_PatternEndPoints;
 
        {
            Vector3 unitPos = m_Unit.transform.position;
             
            // Puts the end point nearer the unit at index 0, so drone 0 heads to the closer one; a
            // tie leaves the order unchanged.
            if (endpoints[1].position.SqrDistance(unitPos) < endpoints[0].position.SqrDistance(unitPos))
            {
                var temp = endpoints[1];
                endpoints[1] = endpoints[0];
                endpoints[0] = temp;
            }
        }
 
        for (int i = 0; i != m_Drones.Length; ++i)
        {
            // Clears the last-hit record, so a unit hit in the previous execution can be damaged
            // again.
            m_Drones[i].m_HitUnitShielding = null;
            DeployDrone(m_Drones[i], a_Origin, endpoints[i]);
        }
    }
 
    private void DeployDrone(Drone a_Drone, Vector3 a_Origin, Transform a_Destination)
    {
        a_Drone.m_DroneInstance.SetActive(true);
        a_Drone.m_LaserBeamInstance.SetActive(false);
 
        a_Drone.m_DroneInstance.transform.position  = a_Origin;
        // The drone faces its destination from launch. The deployment clip then plays, and
        // FlyDroneToReticule waits for the clip's length before moving the drone.
        a_Drone.m_DroneInstance.transform.rotation  = Quaternion.LookRotation(a_Destination.position - a_Origin);
         
        a_Drone.m_DroneAnimNode.Play(m_DeploymentAnimation.name);
 
        StartCoroutine(FlyDroneToReticule(a_Drone, a_Destination, m_DeploymentAnimation.length));
    }
 
    private IEnumerator FlyDroneToReticule(Drone a_Drone, Transform a_Destination, float a_DeploymentTime)
    {
        Transform   droneTransform = a_Drone.m_DroneInstance.transform;
 
        yield return new WaitForSeconds(a_DeploymentTime);
 
        //Keep drone in position and continue the animation
        droneTransform.position  = a_Drone.m_DroneAnimNode.transform.position;
        // Together with the line above, this moves the root to where the deployment clip left the
        // animated node, so that rewinding the clip next does not snap the drone back.
        a_Drone.m_DroneAnimNode.transform.localPosition = Vector3.zero;
 
        //Reset drone to beginning
        a_Drone.m_DroneAnimNode.Rewind();
        a_Drone.m_DroneAnimNode.Stop();
 
        //Start next animation
        a_Drone.m_DroneAnimNode.Play(m_TravelingAnimation.name);
 
        Vector3     droneDestination    = a_Destination.position;
        // Flight stays level: the destination takes the drone's current height, so only x and z
        // change.
        droneDestination.y = droneTransform.position.y;
        Vector3     toTargetPos         = droneDestination - droneTransform.position;
        float       sqrMag              = toTargetPos.sqrMagnitude;
 
        // Each frame moves the drone m_FlyingSpeed units per second toward the destination and
        // snaps it there once a step would reach or pass it. Example: 3 units away, speed 10 and
        // deltaTime 0.1 give steps of 1. The third step equals the remaining distance, so the
        // drone snaps and the loop ends.
        while (true)
        {
            yield return null;
            float moveDelta = Time.deltaTime * m_FlyingSpeed;
            if (moveDelta * moveDelta < sqrMag)
            {
                droneTransform.position += toTargetPos.normalized * moveDelta;
            }
            else
            {
                droneTransform.position = droneDestination;
                break;
            }
             
            toTargetPos         = droneDestination - droneTransform.position;
            sqrMag              = toTargetPos.sqrMagnitude;
        }
         
         
        droneTransform.rotation     = a_Destination.rotation;
         
        // Pattern speed scales the clip, so it really runs for length / m_PatternSpeed. Example: a
        // 4 s clip at speed 2 runs 2 s, which is the value handed to PatternExecution.
        a_Drone.m_DroneAnimNode.animation[m_PatternAnimation.name].speed = m_PatternSpeed;
         
        a_Drone.m_DroneAnimNode.Play(m_PatternAnimation.name);
 
        HideReticule();
 
        StartCoroutine(PatternExecution(a_Drone, m_PatternAnimation.length / m_PatternSpeed));
    }
 
    private IEnumerator PatternExecution(Drone a_Drone, float a_PatternDuration)
    {
        Transform   laserBeamTransform      = a_Drone.m_LaserBeamInstance.transform;
        Transform   laserImpactTransform    = a_Drone.m_LaserImpactInstance.transform;
        Transform   animationNodeTransform  = a_Drone.m_DroneAnimNode.transform;
         
        float       initialTime         = Time.time;
        float       lastRaycastTime     = Time.time;
         
        laserBeamTransform.position         = animationNodeTransform.position;
         
        // The first ray fires at once, before the beam is shown; later rays follow the interval
        // check below.
        ShootRay(a_Drone, laserImpactTransform);
         
        a_Drone.m_LaserBeamInstance.SetActive(true);
         
        // Beam time is the scaled clip length times m_PatternDurationMultiplier, so the beam can
        // outlast the pattern clip or stop before it ends.
        float duration                      = a_PatternDuration * m_PatternDurationMultiplier;
         
        while (Time.time - initialTime < duration)
        {
            // A ray fires once more than 1 / m_RaycastsPerSecond seconds have passed; at 4 per
            // second that is the first frame after 0.25 s. Because the check runs once per frame,
            // the rate cannot exceed the frame rate.
            if (Time.time - lastRaycastTime > 1f / m_RaycastsPerSecond)
            {
                lastRaycastTime = Time.time;
                ShootRay(a_Drone, laserImpactTransform);
            }
 
            yield return null;
        }
 
        a_Drone.m_LaserBeamInstance.SetActive(false);
         
        AudioObject audioObject = AudioController.Play(m_LaserImpactLoopEndAudioName);
         
        if (audioObject != null)
        {
            audioObject.transform.position  = a_Drone.m_DroneInstance.transform.position;
        }
 
        DestroyDrone(a_Drone.m_DroneInstance, animationNodeTransform.position);
 
        m_IsExecuting = false;
    }
 
    private void ShootRay(Drone a_Drone, Transform a_ImpactTransform)
    {
        RaycastHit  hit;
        // Casts 100 units straight down from the animated node against the layers this faction's
        // drone laser may hit. A miss leaves the last-hit record unchanged.
        if(Physics.Raycast(a_Drone.m_DroneAnimNode.transform.position, Vector3.down, out hit, 100f, Layers.GetDroneLaserLayers(m_Faction)))
        {
            // Only the impact's height changes: it is pinned to y = 0 and keeps its own x and z.
            a_ImpactTransform.position  = new Vector3(a_ImpactTransform.position.x, 0f, a_ImpactTransform.position.z);
             
            Layers.LayerName    layerName   = m_Faction == Unit.EFaction.PLAYER ? Layers.LayerName.enemyTouchCollision : Layers.LayerName.playerTouchCollision;
            if(hit.collider.gameObject.layer == Layers.GetLayer(layerName))
            {
                var shielding = hit.collider.GetUnitShielding();
                // Damage is dealt once per contact. While consecutive rays hit the same shielding,
                // nothing more happens. Hitting another layer, or a collider without shielding,
                // resets the record, so returning to the unit counts as a new hit.
                if (shielding != null && shielding != a_Drone.m_HitUnitShielding)
                {
                    VGPoolableObject hitEffect;
                    // The hit effect is shown only if the pool supplies one; the damage is applied
                    // either way.
                    if (ObjectPoolManager.GetObject(m_UnitHitEffect.gameObject, out hitEffect))
                    {
                        hitEffect.Transform.position = a_ImpactTransform.position;
                        hitEffect.Enable();
                    }
 
                    shielding.ReceiveDamage(m_Damage, AttackType);
                }
 
                a_Drone.m_HitUnitShielding = shielding;
            }
            else 
            {
                a_Drone.m_HitUnitShielding = null;
            }
        }
    }
 
    /// <summary>
    /// Hides the drone and spawns a pooled explosion at the given point; the drone object is kept
    /// for the next Execute.
    /// </summary>
    private void DestroyDrone(GameObject a_DroneInstance, Vector3 a_ExplosionLocation)
    {
        a_DroneInstance.SetActive(false);
 
        VGPoolableObject explodeEffect;
        if (ObjectPoolManager.GetObject(m_DroneExplosionEffect.gameObject, out explodeEffect))
        {
            explodeEffect.Transform.position = a_ExplosionLocation;
            explodeEffect.Enable();
        }
         
        m_IsExecuting = false;
    }
 
    private void OnDisable()
    {
        m_IsExecuting = false;
        StopAllCoroutines();
    }
}
