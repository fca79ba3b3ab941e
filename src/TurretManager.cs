using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// A manager for a collection of turrets which have the same stats
/// </summary>
public sealed class TurretManager : MonoBehaviour {
    #region Delegates
    public delegate void TurretRangeChanged(float a_NewMinRange, float a_NewMaxRange);
    #endregion
    /// <summary>
    /// The turret's damage and ROF
    /// </summary>
    [Serializable]
    public class TurretsDefinition {
        /// <summary>
        /// Turret's Dps
        /// </summary>
        public float m_DPS;
        /// <summary>
        /// Amount of bullets per second the turrets can fire
        /// </summary>
        public float m_RateOfFire;
        /// <summary>
        /// Maximum turn speed used to aim at the target
        /// </summary>
        public float m_TargetingSpeed;
        /// <summary>
        /// Velocity of the projectile
        /// </summary>
        public float m_ProjectileSpeed;
        /// <summary>
        /// Radius of the AOE
        /// </summary>
        public float m_ProjectileSplashRadius;
        /// <summary>
        /// Min range of the turret in world units.
        /// </summary>
        public float m_MinRange;
        /// <summary>
        /// Max range of the turret in world units.
        /// </summary>
        public float m_MaxRange;
    }

    #region Accessors
    public bool IsPaused { 
        get { 
            return m_IsPaused; 
        }
        set { 
            m_IsPaused = value;
            foreach(var turret in m_Turrets) turret.IsPaused = value;
        }
    }
    public float RateOfFire { 
        get { 
            return m_TurretsDefinition.m_RateOfFire; 
        }
        // Turrets are not updated here. Only the manager's volley interval reads the new value.
        set {
            m_TurretsDefinition.m_RateOfFire = value;
        }
    }
    public float DamageMultiplier
    {
        get
        {
            return m_DamageMultiplier;
        }
        set
        {
            m_DamageMultiplier = value;
            foreach (Turret turret in m_Turrets)
            {
                turret.DamageMultiplier = m_DamageMultiplier;
            }
        }
    }
    public float MinRange
    {
        get
        {
            return m_TurretsDefinition.m_MinRange;
        }
        set
        {
            if (m_HasMinRange)
            {
                // Min must stay strictly below max, and max strictly above min. Equal values are
                // refused.
                if (value < m_TurretsDefinition.m_MaxRange)
                {
                    m_TurretsDefinition.m_MinRange = value;
                    if (TurretRangeChangedEvent != null)
                    {
                        TurretRangeChangedEvent(m_TurretsDefinition.m_MinRange, m_TurretsDefinition.m_MaxRange);
                    }
                }
                else
                {
                    Debug.LogError("Tried to set minrange larger than maxrange", this);
                }
            }
            else
            {
                Debug.LogError("Tried to set minrange on a turret without a minrange!", this);
            }
        }
    }
    public float MaxRange
    {
        get
        {
            return m_TurretsDefinition.m_MaxRange;
        }
        set
        {
            if (value > m_TurretsDefinition.m_MinRange)
            {
                m_TurretsDefinition.m_MaxRange = value;
                if (TurretRangeChangedEvent != null)
                    TurretRangeChangedEvent(m_TurretsDefinition.m_MinRange, m_TurretsDefinition.m_MaxRange);
            }
            else
            {
                Debug.LogError("Tried to set maxrange to value smaller than minrange!", this);
            }
        }
    }
    public float TargetingSpeed
    {
        get
        {
            return m_TurretsDefinition.m_TargetingSpeed;
        }
        set
        {
            m_TurretsDefinition.m_TargetingSpeed = value;
            foreach (Turret turret in m_Turrets)
            {
                turret.TargetingSpeed = m_TurretsDefinition.m_TargetingSpeed;
            }
        }
    }
    public Unit.EFaction Faction { 
        get{ return m_Faction; }
        set {
            m_Faction = value;
            foreach (var turret in m_Turrets) turret.Faction = m_Faction;
        }
    }
    public AIController.TargetableUnit Target { set {
            // Assigning the same target does nothing. Turrets stop targeting only when a previous
            // target existed.
            if (value != m_Target) {
                if (m_Target != null) {
                    foreach (var turret in m_Turrets)
                    {
                        turret.StopTargeting();
                    }
                }
                m_Target = value;
            }
        }
    }
    #endregion

    #region Private Functions
    private float TimeBetweenVolleys { get { return 1f / RateOfFire; } }
    #endregion

    #region Events
    /// <summary>
    /// Event invoked when the range of the turret changes, passes new max and min range.
    /// </summary>
    public event TurretRangeChanged TurretRangeChangedEvent;
    #endregion

    #region Public Functions
    /// <summary>
    /// Initialize the TurretManager with a model and the prefab for a Turret.
    /// </summary>
    /// <param name="a_UnitModel">The unit model on which we will search for tagged turret sockets</param>
    /// <param name="a_TurretPrefab">The turret prefab to instantiate at each socket</param>
    /// <param name="a_TurretsDefinition">Values for turret's Damage and ROF</param>
    /// <param name="a_Faction">Which faction does this unit belong to</param>
    public void Init(Transform a_UnitModel, Turret a_TurretPrefab, TurretsDefinition a_TurretsDefinition, Unit.EFaction a_Faction) {
        // The definition is kept by reference, so the range and rate setters also change the
        // object the caller passed in.
        m_TurretsDefinition = a_TurretsDefinition;
        m_DelayBetweenTurrets = a_TurretPrefab.DelayBetweenTurrets;
        // This is the only place where a min range is enabled. Without a positive min range here,
        // the MinRange setter always refuses later changes.
        if(MinRange > 0)
            m_HasMinRange = true;
        // Assigning through MaxRange raises TurretRangeChangedEvent with the starting range. If
        // the definition is inconsistent, max becomes min + 1 so that max stays above min.
        if (a_TurretsDefinition.m_MinRange < a_TurretsDefinition.m_MaxRange) 
            MaxRange = a_TurretsDefinition.m_MaxRange;
        else {
            MaxRange = MinRange + 1;
            Debug.LogError("Tried to set max range to a value smaller than min range!", this);
        }
        var turretSocketName = a_TurretPrefab.TurretSocketName;
        if (a_UnitModel != null) {
            m_Turrets = new List<Turret>();
            var turretSockets = Array.FindAll(a_UnitModel.GetComponentsInChildren<Transform>(), a => (a.name.IndexOf(turretSocketName, StringComparison.OrdinalIgnoreCase) >= 0));
            
            foreach (var turretSocket in turretSockets) {
                var newTurret = CreateTurret(a_TurretPrefab, turretSocket);
                // Splits the damage of one volley across all sockets. With DPS 30, rate of fire 2
                // and 3 sockets, each shot does 30 / 2 = 15 per volley, and each turret does 15 /
                // 3 = 5.
                newTurret.BaseDamage /= turretSockets.Length;
                m_Turrets.Add(newTurret);
            }

            // Orders turrets by the number left after removing the socket name from their names,
            // which come from their sockets, so volleys run in socket-number order. For example,
            // "Turret3" sorts as 3. A name that doesn't parse counts as 0.
            m_Turrets.Sort(delegate(Turret a_Left, Turret a_Right) { 
                int numLeft = 0; 
                int numRight = 0;
                int.TryParse(a_Left.name.Replace(turretSocketName, string.Empty), out numLeft);
                int.TryParse(a_Right.name.Replace(turretSocketName, string.Empty), out numRight);
                return numLeft.CompareTo(numRight);
            });
        }
        
        // Set after the turrets are created so the setter passes the faction to each of them.
        Faction = a_Faction;
    }
    #endregion

    #region Unity Functions and Co.
    void Update() {
        // Turrets are aimed every frame, even when not firing, so they are already close to
        // aligned when firing starts.
        if (m_Target != null) {
            foreach (var turret in m_Turrets) {
                turret.TargetAt(m_Target.Unit.CenterOfObject, m_Target.Unit.Velocity);
            }
        }
        if (m_FireDelayCounter > 0)
            m_FireDelayCounter -= Time.deltaTime;
        if (m_DelayBetweenTurretsCounter > 0)
            m_DelayBetweenTurretsCounter -= Time.deltaTime;
    }

	/// <summary>
	/// Multiplies the current BaseDamage, so calls stack. Two calls with 2 give 4x. This is
	/// separate from DamageMultiplier.
	/// </summary>
	public void ApplyDPSMultiplier(float a_DPSMultiplier)
	{
		foreach(Turret turret in m_Turrets)
		{
			turret.BaseDamage *= a_DPSMultiplier;
		}
	}

    /// <summary>
    /// If a target is set, make the turrets fire.
    /// </summary>
    public void StartFiring() {
        // Guards against a second coroutine running while one is already active.
        if (!m_IsFiring) {
            m_IsFiring = true;
            StartCoroutine(FiringMechanic());
        }
    }

    /// <summary>
    /// Stop the turret from firing.
    /// </summary>
    public void StopFiring() {
        m_IsFiring = false;
    }

    
    /// <summary>
    /// Turrets will fire on their target when the timeBetweenVolleys has passed.
    /// </summary>
    IEnumerator FiringMechanic() {
        while (m_IsFiring) {
            if (m_Target == null) {
                Debug.LogError("TurretManager.FiringMechanic(): Tried to fire with no target set!");
                yield break;
            }
            int numAlignedTurrets = 0;
            // A volley starts only when every turret reports alignment in the same frame. With no
            // turrets this passes at once.
            while (numAlignedTurrets != m_Turrets.Count) {
                // Stopping or clearing the target during any wait ends the coroutine. StartFiring
                // must then be called again.
                if (!m_IsFiring || m_Target == null) yield break;
                numAlignedTurrets = 0;
                foreach (var turret in m_Turrets) {
                    turret.TargetAt(m_Target.Unit.CenterOfObject, m_Target.Unit.Velocity);
                    if (turret.IsAlignedToTarget())
                        numAlignedTurrets++;
                }
                if (numAlignedTurrets != m_Turrets.Count)
                    yield return null;
            }

            while (m_FireDelayCounter > 0) {
                if (!m_IsFiring || m_Target == null) yield break;
                yield return null;
            }
            
            // Restarted before the staggered shots, so the per-turret delays count toward the
            // volley interval. A rate of fire of 2 gives a volley every 0.5 s.
            m_FireDelayCounter = TimeBetweenVolleys;

            // Zero so that the first turret in order fires with no wait. Each later turret waits
            // m_DelayBetweenTurrets, and Update counts that down.
            m_DelayBetweenTurretsCounter = 0.0f;

            
            foreach (var turret in m_Turrets) {
                while (m_DelayBetweenTurretsCounter > 0) {
                    if (!m_IsFiring || m_Target == null) yield break;
                    yield return null;
                }
                m_DelayBetweenTurretsCounter = m_DelayBetweenTurrets;
                turret.Fire();
            }
        }
        yield break;
    }

    /// <summary>
    /// Creates a turret from a prefab and model.
    /// </summary>
    /// <param name="a_Prefab">The turret prefab to instantiate.</param>
    /// <param name="a_TurretSocket">We will spawn the barrel inside this object.</param>
    /// <returns>Return the newly created turret.</returns>
    private Turret CreateTurret(Turret a_Prefab, Transform a_TurretSocket) {
        GameObject newTurret = (GameObject)Instantiate(a_Prefab.gameObject);
        Turret turret = newTurret.GetComponent<Turret>();
        // The sort in Init parses this name, so it must match the socket's name.
        turret.name = a_TurretSocket.name;
        turret.Init(a_TurretSocket, RateOfFire);
        // Damage per shot, so that RateOfFire shots per second give m_DPS.
        turret.BaseDamage = m_TurretsDefinition.m_DPS / m_TurretsDefinition.m_RateOfFire;
        turret.TargetingSpeed = m_TurretsDefinition.m_TargetingSpeed;
        turret.ProjectileSpeed = m_TurretsDefinition.m_ProjectileSpeed;
        turret.ProjectileSplashRadius = m_TurretsDefinition.m_ProjectileSplashRadius;
        // The turret sits at the manager's origin. Its socket is only handed to Turret.Init.
        turret.transform.parent = transform;
        turret.transform.localPosition = Vector3.zero;
        turret.transform.localRotation = Quaternion.identity;
        return turret;
    }
    #endregion


    #region Variables
    /// <summary>
    /// Holds this manager's tower's damage and ROF values
    /// </summary>
    private TurretsDefinition m_TurretsDefinition;
    /// <summary>
    /// List of turrets
    /// </summary>
    List<Turret> m_Turrets = new List<Turret>();
    /// <summary>
    /// Faction of the unit this turret is attached to.
    /// </summary>
    Unit.EFaction m_Faction;
    /// <summary>
    /// Does it have a minimum range?
    /// </summary>
    bool m_HasMinRange = false;
    /// <summary>
    /// The target to aimed at.
    /// </summary>
    AIController.TargetableUnit m_Target;

    float m_DelayBetweenTurrets;
    float m_FireDelayCounter = 0f;
    float m_DelayBetweenTurretsCounter = 0f;

    bool m_IsFiring = false;
    bool m_IsPaused = false;

    float m_DamageMultiplier = 1f;
    #endregion
}
