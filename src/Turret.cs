/*
 * Turns a turret socket about its vertical axis toward a target position and fires volleys of
 * pooled projectiles from muzzle sockets found beneath it. Init must run first: it stores the rest
 * rotation and builds muzzle groups from child transforms whose names contain m_MuzzleSocketName,
 * numbered by the rest of the name and sorted ascending. TargetAt switches to TARGETING, after
 * which Update turns toward a yaw-only look rotation at TargetingSpeed degrees per second;
 * StopTargeting returns to the rest rotation. Fire runs the FireVolley coroutine, which fires each
 * group in turn and sets up each projectile's speed, damage, layers and ballistic aim through
 * GetProjectile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class Turret : MonoBehaviour
{
	/// <summary>
	/// Muzzles that share a number fire together in one pass of FireVolley.
	/// </summary>
	private class MuzzleGroup
	{
		public int m_Number;
		public List<Transform> m_Muzzles = new List<Transform>();
	}
	
	public enum ETurretMode
	{
		IDLE,
		TARGETING
	}
	
	#region Inspector variables
	[SerializeField] private GameObject m_MuzzleFlashPrefab;
	[SerializeField] private Projectile m_Projectile;
	
	[Tooltip("The time (in seconds) between each muzzlegroup volley")]
	[SerializeField] private float m_DelayBetweenMuzzleGroups;
	[SerializeField] private float m_ProjectileSplashRadius;
	[Tooltip("The time (in seconds) between each turret volley")]
	[SerializeField] private float m_DelayBetweenTurrets;
	
	// socket settings
	[SerializeField] private string m_TurretSocketFallbackName;
	[SerializeField] private string m_MuzzleSocketName;
	#endregion
	#region Remote
	private Transform m_Transform;
	#endregion
	
	#region Private variables
	#region Parameters
	/// <summary>
	/// Cosine threshold for IsAlignedToTarget; 0.99 accepts about 8 degrees of horizontal error.
	/// </summary>
	[SerializeField] private float m_SightEpsilon = 0.99f;
	/// <summary>
	/// A negative value leaves projectiles at damage -1 (see GetProjectile).
	/// </summary>
	private float m_BaseDamage = -1.0f;
	private float m_ProjectileSpeed = 1.0f;
	private float m_TargetingSpeed = 1f;
	private float m_DamageMultiplier = 1f;
	#endregion
	
	private Transform m_TurretSocket;
	
	private int m_CurrentMuzzleGroupIndex = 0;
	private int m_CurrentMuzzleIndex = 0;
	private List<MuzzleGroup> m_MuzzleGroups;
	/// <summary>
	/// Base damage is divided by this, so one full volley deals BaseDamage × DamageMultiplier in
	/// total.
	/// </summary>
	private int m_TotalNrOfMuzzles = 0;
	private ETurretMode m_TurretMode = ETurretMode.IDLE;

	private Quaternion m_RestRotation;
	private WeaponBehaviour m_WeaponBehaviour;
	private Quaternion m_TargetQuaternion = new Quaternion();
	private Unit.EFaction m_Faction;
	private Vector3 m_TargetVelocity;
	private Vector3 m_TargetPosition;
	private bool m_FiringVolley = false;
	/// <summary>
	/// Set when Fire is called during a running volley, instead of starting a second coroutine.
	/// </summary>
	private bool m_ResetVolley = false;
	#endregion
	
	/*-------------------------------*\
	 * 			Properties			 *
	\*-------------------------------*/
	#region
	private Transform CurrentMuzzle
	{
		get
		{
			return CurrentMuzzleGroup.m_Muzzles[m_CurrentMuzzleIndex];
		}
	}
	
	private MuzzleGroup CurrentMuzzleGroup
	{
		get
		{
			return m_MuzzleGroups[m_CurrentMuzzleGroupIndex];
		}
	}

	public string TurretSocketName
	{
		get
		{
			return m_TurretSocketFallbackName;
		}
	}

	public float DelayBetweenTurrets
	{
		get
		{
			return m_DelayBetweenTurrets;
		}
	}

	public Unit.EFaction Faction
	{
		get
		{
			return m_Faction;
		}

		set
		{
			m_Faction = value;
		}
	}

	public Transform Transform
	{
		get
		{
			return m_Transform;
		}
	}

	public Transform TurretSocket
	{
		get
		{
			return m_TurretSocket;
		}
	}

	public float TargetingSpeed
	{
		get
		{
			return m_TargetingSpeed;
		}
		set
		{
			m_TargetingSpeed = value;
		}
	}

	public float BaseDamage
	{
		get
		{
			return m_BaseDamage;
		}
		
		set
		{
			m_BaseDamage = value;
		}
	}

	public float ProjectileSpeed
	{
		get {
			return m_ProjectileSpeed;
		}
		
		set {
			if(value > 0f)
			{
				m_ProjectileSpeed = value;
			}
			else
			{
				Debug.LogError("Cannot set 0 or negative projectile speed!",this);
			}
		}
	}

	public float ProjectileSplashRadius
	{
		get
		{
			return m_ProjectileSplashRadius;
		}
		set
		{
			m_ProjectileSplashRadius = value;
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
		}
	}

	public bool IsPlayerOwned
	{
		get
		{
			return (m_Faction == Unit.EFaction.PLAYER);
		}
	}
	#endregion

	#region
	private bool m_IsPaused;

	public bool IsPaused
	{
		get
		{
			return m_IsPaused;
		}
		
		// Forwarded to the weapon behaviour so both pause together.
		set
		{
			m_IsPaused = value;
			if(m_WeaponBehaviour != null)
			{
				m_WeaponBehaviour.IsPaused = value;
			}
		}
	}
	#endregion
	/*-------------------------------*\
	 *			Functions			 *
	\*-------------------------------*/
	
	#region
	private void Awake()
	{
		m_Transform = transform;

		m_WeaponBehaviour = GetComponent<WeaponBehaviour>();
		// A disabled WeaponBehaviour counts as absent, so DefaultFire is used.
		if(m_WeaponBehaviour != null && !m_WeaponBehaviour.enabled)
		{
			m_WeaponBehaviour = null;
		}

		// Uses the first VehicleAnimations found in the scene, or null; its body animation plays
		// on each muzzle shot.
		m_VehicleAnimations = FindObjectOfType(typeof(VehicleAnimations)) as VehicleAnimations;
	}

	public void Init(Transform a_TurretSocket, float a_RateOfFire)
	{
		m_TurretSocket = a_TurretSocket;
		m_RestRotation = m_TurretSocket.localRotation;
		m_TargetQuaternion = m_RestRotation;
		SetupSocketsAndMuzzleGroups(a_RateOfFire);
	}
	
	private void OnEnable()
	{
		m_TurretMode = ETurretMode.IDLE;
	}
	
	private void OnDisable()
	{
		StopAllCoroutines();
		m_FiringVolley = false;
		m_ResetVolley = false;

		m_TurretMode = ETurretMode.IDLE;
	}
	
	private void Update()
	{
		if(m_TurretSocket != null)
		{
			if(m_TurretMode == ETurretMode.TARGETING)
			{
				// The direction is converted into the parent's local space because the result is
				// assigned to localRotation; pitch and roll are then dropped.
				m_TargetQuaternion.SetLookRotation(
					m_TurretSocket.parent.worldToLocalMatrix.MultiplyVector(m_TargetPosition - m_TurretSocket.position));
				
				m_TargetQuaternion.eulerAngles = new Vector3(
					0f,m_TargetQuaternion.eulerAngles.y,0f);
			}
			
			// While paused the target rotation still updates, but the socket does not turn.
			if(IsPaused)
			{
				return;
			}
			
			float timeStep = Time.deltaTime;
			if(timeStep > 0f)
			{
				m_TurretSocket.localRotation = Quaternion.RotateTowards(
					m_TurretSocket.localRotation,m_TargetQuaternion, m_TargetingSpeed * Time.deltaTime);
			}
		}
	}
	#endregion
	
	#region Turret handling
	public void TargetAt(Vector3 a_TargetPosition, Vector3 a_TargetVelocity)
	{
		this.m_TargetPosition = a_TargetPosition;
		this.m_TargetVelocity = a_TargetVelocity;
		
		m_TurretMode = ETurretMode.TARGETING;
	}
	
	public void StopTargeting()
	{
		m_TargetQuaternion = m_RestRotation;
		m_TurretMode = ETurretMode.IDLE;
	}
	
	public bool IsAlignedToTarget()
	{
		// Compares only horizontal directions; for example a dot product of 0.995 against 0.99
		// counts as aligned.
		Vector3 turretVector = m_TurretSocket.forward;
		Vector3 targetVector = (m_TargetPosition-m_TurretSocket.position);


		turretVector.y = 0f;
		targetVector.y = 0f;
		turretVector.Normalize();
		targetVector.Normalize();
		
		float dotProduct = Vector3.Dot(turretVector,targetVector);

		return dotProduct >= m_SightEpsilon;
	}

	
	public void Fire()
	{
		if(m_FiringVolley)
		{
			m_ResetVolley = true;
		}
		else
		{
			StartCoroutine(FireVolley());
		}
	}

	private Projectile GetProjectile(Transform a_Origin)
	{
		VGPoolableObject poolObject;
		Projectile projectile = null;
		if(ObjectPoolManager.GetObject(m_Projectile.gameObject, out poolObject, true))
		{
			projectile = (Projectile)poolObject;
			projectile.ProjectileSpeed = m_ProjectileSpeed;
			projectile.DamageComponent.SplashRadius = m_ProjectileSplashRadius;
			RaycastProjectile raycastProjectile = null;
			if(projectile is RaycastProjectile)
			{
				raycastProjectile = (RaycastProjectile)projectile;
				raycastProjectile.m_CollisionLayerMask = (LayerMask)Layers.GetRaycastProjectileCollisionLayers(Faction);
			}
			else
			{
				projectile.gameObject.layer = Layers.GetProjectileCollisionLayer(m_Faction);
			}

			if(projectile.DamageComponent.SplashRadius > 0f)
			{
				projectile.DamageComponent.SplashLayerMask = (LayerMask)Layers.GetSplashDamageLayers(Faction);
			}
			
			// Example: base 30, multiplier 2 and 4 muzzles give 60 / 4 = 15 per projectile; 10
			// over 3 muzzles rounds to 3. A base of 0 stays 0 and a negative base gives -1.
			float baseDamage = -1;
			if(m_BaseDamage >= 0)
			{
				baseDamage = m_BaseDamage * m_DamageMultiplier;
			}

			if(baseDamage > 0)
			{
				baseDamage /= m_TotalNrOfMuzzles;
			}
			int damage = Mathf.RoundToInt(baseDamage);
			
			projectile.Damage = damage;
			
			Transform projectileTransform = projectile.Transform;
			projectileTransform.position = a_Origin.position;
			// Every projectile first looks straight at the target; ballistic ones also get a
			// predicted aim point.
			projectileTransform.rotation = Quaternion.LookRotation((m_TargetPosition - projectileTransform.position));
			
			if(projectile is BallisticKinematicProjectile)
			{
				BallisticKinematicProjectile kinematicProjectile = (BallisticKinematicProjectile)projectile;
				Vector3 predictedTargetLocation = PredictUnitLocation(m_TargetPosition,a_Origin.position,m_TargetVelocity,kinematicProjectile);
				
				kinematicProjectile.TargetPosition = predictedTargetLocation;
			}
		}

		// Null when the pool supplies nothing; DefaultFire skips that case.
		return projectile;
	}

	private IEnumerator FireVolley()
	{
		m_FiringVolley = true;
		FireMethodSignature FireMethod;

		if(m_WeaponBehaviour != null)
		{
			// The fire method is chosen once per volley, so toggling the behaviour mid-volley has
			// no effect until the next one.
			FireMethod = new FireMethodSignature(m_WeaponBehaviour.Fire);
		}
		else
		{
			FireMethod = new FireMethodSignature(DefaultFire);
		}

		int muzzleGroupsCount = m_MuzzleGroups.Count;
		m_CurrentMuzzleGroupIndex = 0;
		while(m_CurrentMuzzleGroupIndex < muzzleGroupsCount)
		{
			if(!m_FiringVolley)
				break;

			// Pausing holds the volley at the start of each group.
			while(IsPaused)
			{
				yield return null;
			}

			int muzzleCount = CurrentMuzzleGroup.m_Muzzles.Count;
			m_CurrentMuzzleIndex = 0;
			while(m_CurrentMuzzleIndex < muzzleCount)
			{
				VGPoolableObject newPoolable;
				if(ObjectPoolManager.GetObject(m_MuzzleFlashPrefab, out newPoolable, true))
				{
					newPoolable.ParentByFollowing(CurrentMuzzle);
					newPoolable.Transform.position = CurrentMuzzle.position;
					newPoolable.Transform.rotation = CurrentMuzzle.rotation;
					newPoolable.Enable();
				}

				// The barrel animation is looked up on the muzzle's parent, then on its
				// grandparent.
				Animation barrelAnim = CurrentMuzzle.parent.GetComponent<Animation>();
				if(barrelAnim == null)
				{
					barrelAnim = CurrentMuzzle.parent.parent.GetComponent<Animation>();
				}
				if(barrelAnim != null)
				{
					barrelAnim.Play();
				}

				if(m_VehicleAnimations != null && m_VehicleAnimations.BodyAnimation != null)
					m_VehicleAnimations.BodyAnimation.Play();
				// GetProjectile is handed over so a weapon behaviour decides how the projectile is
				// spawned; DefaultFire just enables it.
				FireMethod(GetProjectile,CurrentMuzzle);
				
				m_CurrentMuzzleIndex++;
			}
			m_CurrentMuzzleIndex = 0;

			// should have a delay between the groups
			if(m_CurrentMuzzleGroupIndex < muzzleGroupsCount-1)
			{
				float timeTaken = 0f;
				// Pausing stops this timer; leaving TARGETING or a pending Fire call ends the
				// delay early.
				while(m_TurretMode == ETurretMode.TARGETING && !m_ResetVolley && timeTaken < m_DelayBetweenMuzzleGroups)
				{
					if(!IsPaused)
					{
						timeTaken += Time.deltaTime;
					}
					yield return null;
				}
			}
			
			if(m_ResetVolley)
			{
				m_CurrentMuzzleIndex = 0;
				m_CurrentMuzzleGroupIndex = 0;
				m_ResetVolley = false;
			}

			// StopTargeting, OnEnable or OnDisable set IDLE, which abandons the rest of the
			// volley.
			if(m_TurretMode == ETurretMode.IDLE) //someone changed the mode !
				break;
			
			m_CurrentMuzzleGroupIndex++;
		}

		m_CurrentMuzzleIndex = 0;
		m_CurrentMuzzleGroupIndex = 0;
		m_FiringVolley = false;
	}

	private void DefaultFire(WeaponBehaviour.SpawnProjectileMethod a_GetProjectile, Transform a_Origin)
	{
		Projectile projectile = a_GetProjectile(a_Origin);
		if(projectile != null)
		{
			projectile.Enable();
		}
	}
	
	/// <summary>
	/// Returns the targeting position of a moving enemy. 
	/// It takes into account the speed and direction of
	/// the enemy as well as how far the projectile has to travel
	/// </summary>
	/// <returns>The predicted position of the enemy when the projectile reaches the same x/z value</returns>
	private Vector3 PredictUnitLocation(Vector3 a_TargetPosition, Vector3 a_FromPosition, Vector3 a_TargetVelocity, BallisticKinematicProjectile a_Projectile)
	{
		if(a_TargetVelocity == Vector3.zero)
		{
			return a_TargetPosition;
		}

		Vector3 target = a_TargetPosition;
		target.y = 0f;
		a_FromPosition.y = 0f;
		
		float horizontalDistance = Vector3.Distance(target, a_FromPosition);
		// Example: minimal air time 0.5 s plus 0.1 s per metre over 20 m gives 2.5 s; a velocity
		// of (2,0,0) moves the aim 5 units along x. Only the distance ignores height; the
		// velocity's y part is applied.
		float totalTravelTime = a_Projectile.m_MinimalAirTime;
		totalTravelTime += a_Projectile.m_ExtraAirTimePerHorizontalMeter * horizontalDistance;
		
		Vector3 predictedLocation = a_TargetPosition + (a_TargetVelocity * totalTravelTime);
		return predictedLocation;
	}
	#endregion
	
	/*-------------------------------*\
	 *		Private methods			 *
	\*-------------------------------*/
	#region
	private void SetupSocketsAndMuzzleGroups(float a_RateOfFire)
	{
		m_Transform = transform;
		
		if((m_TurretSocket != null))
		{
			foreach(Transform child in m_TurretSocket.GetComponentsInChildren<Transform>())
			{
				// GetComponentsInChildren includes the passed socket itself; the first transform
				// with this name becomes the socket, otherwise the passed one stays.
				if(child.name == m_TurretSocketFallbackName)
				{
					m_TurretSocket = child;
					break;
				}
			}
			
			m_MuzzleGroups = new List<MuzzleGroup>();
			Transform[] socketTransforms = m_TurretSocket.GetComponentsInChildren<Transform>();
			foreach(Transform socket in socketTransforms)
			{
				if(socket.name.Contains(m_MuzzleSocketName))
				{
					int groupNumber = 0;
					// The text left after removing the socket name is the group number; text that
					// does not parse gives group 0.
					int.TryParse(socket.name.Replace(m_MuzzleSocketName,string.Empty), out groupNumber);
					
					MuzzleGroup muzzleGroup = m_MuzzleGroups.Find((MuzzleGroup a) => { return a.m_Number == groupNumber; });
					if(muzzleGroup == null)
					{
						muzzleGroup = new MuzzleGroup();
						m_MuzzleGroups.Add(muzzleGroup);
						muzzleGroup.m_Number = groupNumber;
					}
					m_TotalNrOfMuzzles++;
					muzzleGroup.m_Muzzles.Add(socket);
				}
			}
			
			if(m_MuzzleGroups.Count == 0)
			{
				Debug.LogWarning("No muzzle socket named '"+m_MuzzleSocketName+"' could be found! Using default transform");
				MuzzleGroup muzzleGroup = new MuzzleGroup();
				m_MuzzleGroups.Add(muzzleGroup);
				// With no matching children the socket itself acts as one muzzle.
				muzzleGroup.m_Muzzles.Add(m_TurretSocket);
				m_TotalNrOfMuzzles++;
			}
			else
			{
				m_MuzzleGroups.Sort(delegate(MuzzleGroup left, MuzzleGroup right)
				                    {
					return left.m_Number-right.m_Number;
				});
			}
			
			m_CurrentMuzzleIndex = 0;
			m_CurrentMuzzleGroupIndex = 0;

			// Example: a rate of 2 gives 0.5 s; 3 groups with a 0.3 s delay need 0.6 s, so the
			// delay is set to 0 and all groups fire together.
			float nextVolleyTime = 1f/a_RateOfFire;
			if((m_DelayBetweenMuzzleGroups*(m_MuzzleGroups.Count-1)) > nextVolleyTime)
			{
				m_DelayBetweenMuzzleGroups = 0;
				Debug.LogWarning("The total delay between volleys exceeds the rate of fire!" +
				                      "Setting them to fire at the same time");
			}
		}
	}
	#endregion
	#region
	private VehicleAnimations m_VehicleAnimations;

	/// <summary>
	/// Signature shared by WeaponBehaviour.Fire and DefaultFire, so FireVolley can call either.
	/// </summary>
	private delegate void FireMethodSignature(WeaponBehaviour.SpawnProjectileMethod a_GetProjectile, Transform a_Origin);
	#endregion
}
