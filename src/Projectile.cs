/*
 * A pooled projectile base: once fired it runs a lifetime timer, and when a subclass reports an
 * impact through OnHit it deals damage via a DamageDirect component, spawns an effect chosen by
 * the surface hit and disables itself. Enabling with auto-fire calls Fire, which resets per-shot
 * state, lets an optional ProjectileBehaviour react, keeps only the yaw of the rotation and starts
 * TimeToLive. Expiry, a propagated impact and leaving view each end in KillProjectile. OnDisable
 * calls OnKilled, which raises DestroyedProjectileEvent and clears damage, the impact callback and
 * the timers so the instance can be reused.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// All projectiles should inherit from this class
/// When the projectile hits an object the Projectile
/// calls OnHit() for costum behaviour and checks
/// if something has been hit.
/// If an object has been hit
/// and that object implements IDamageable,
/// it applies damage
/// </summary>
public abstract class Projectile : VGPoolableObject
{
	/// <summary>
	/// Raised from OnKilled on every disable, carrying true only if DealDamage reported success
	/// during the shot that just ended.
	/// </summary>
	public event DestroyedProjectileEventHandler DestroyedProjectileEvent;
	public delegate void DestroyedProjectileEventHandler(bool a_DealtDamage);
	/// <summary>
	/// Invoked with the impact point on a propagated hit; OnKilled sets it to null, so subscribers
	/// must attach again each time the projectile is taken from the pool.
	/// </summary>
	public Action<Vector3> ImpactEvent;
	#region Inspector variables
	[SerializeField] protected GameObject m_LifetimeExpiredParticle;
	[SerializeField] protected bool m_StopUnitEffects = false;
	/// <summary>
	/// SpawnParticles picks one of these four by the surface type DealDamage reports; a null slot
	/// spawns nothing for that surface.
	/// </summary>
	[SerializeField] protected VGPoolableObject standardEffect;
	[SerializeField] protected VGPoolableObject fleshSurfaceEffect;
	[SerializeField] protected VGPoolableObject hardSurfaceEffect;
	[SerializeField] protected VGPoolableObject shieldSurfaceEffect;
	[SerializeField] protected bool m_OnlyYRotation = true;
	[SerializeField] protected bool m_AutoFire = true;
	[SerializeField] protected bool killOutsideScreen = true;
	/// <summary>
	/// Awake passes this field as the out argument of the socket lookup, so its value can be
	/// replaced by whatever name that call returns.
	/// </summary>
	[SerializeField] protected string m_ExplosionSocketName = "socket_impact";
	/// <summary>
	/// Seconds until TimeToLive expires the shot; RaycastProjectile also uses speed × timeToLive as
	/// its maximum range.
	/// </summary>
	[SerializeField] protected float timeToLive = 4f;
	#endregion
	
	#region Private variables
	/// <summary>
	/// -1 means no damage has been assigned; OnKilled restores -1 so a reused instance never
	/// carries the previous shot's value.
	/// </summary>
	private int m_Damage = -1;
	protected float m_Speed = 100f;
	protected bool isFired = false;
	protected Transform m_SocketTransform;
	private ProjectileBehaviour m_ProjectileBehaviour;
	private Vector3 impactPosition;
	private Vector3 impactNormal;
	private bool m_DealtDamage = false;
	#endregion

	#region References
	private DamageDirect m_DamageComponent;
	#endregion
	/*-------------------------------*\
	 * 			Properties			 *
	\*-------------------------------*/
	#region
	private bool m_IsKilled = false;
	#endregion

	#region
	public int Damage
	{
		get {
			return m_Damage;
		}
		
		set {
			m_Damage = value;
		}
	}
	#endregion

	#region
	public float ProjectileSpeed
	{
		get {
			return m_Speed;
		}
		
		set {
			// Zero or negative input is rejected with an error and the previous speed stays in
			// place.
			if(value > 0f)
			{
				m_Speed = value;
			}
			else
			{
				Debug.LogError("Cannot set 0 or negative projectile speed!",this);
			}
		}
	}

	public DamageDirect DamageComponent
	{
		get
		{
			return m_DamageComponent;
		}
	}
	#endregion

	#region
	/// <summary>
	/// Starts true, so a newly created projectile counts as paused until SetPaused(false) or its
	/// first OnDisable, which sets it false.
	/// </summary>
	private bool m_IsPaused = true;

	/// <summary>
	/// OnSetPaused runs only on an actual change; repeating the current value does nothing.
	/// </summary>
	public void SetPaused(bool a_IsPaused)
	{
		if(m_IsPaused != a_IsPaused)
		{
			m_IsPaused = a_IsPaused;
			OnSetPaused(a_IsPaused);
		}
	}

	public bool IsPaused
	{
		get
		{
			return m_IsPaused;
		}
	}

	protected virtual void OnSetPaused(bool a_Paused)
	{

	}
	#endregion

	/*-------------------------------*\
	 *			Functions			 *
	\*-------------------------------*/
	#region
	protected override void Awake()
	{
		base.Awake();
		
		m_DamageComponent = GameObject.GetComponent<DamageDirect>();
		isFired = false;
		if(m_SocketTransform == null)
		{
			// Only looked up when no socket is set yet; with no socket the spawn helpers fall back
			// to the projectile's own transform.
			m_SocketTransform = AttachObject.GetSocketTransform(Transform,m_ExplosionSocketName,out m_ExplosionSocketName);
		}
		
		if(killOutsideScreen)
		{
			CheckFrustum checkFrustum = Transform.GetComponentInChildren<CheckFrustum>();
			if(checkFrustum != null)
			{
				checkFrustum.VisibilityChangedEvent += OnVisibilityChanged;
			}
			else
			{
				Debug.LogError("Cannot kill projectile outside screen if no CheckFrustum component is attached!",this);
			}
		}
		m_ProjectileBehaviour = GetComponent<ProjectileBehaviour>();
	}

	/// <summary>
	/// Only a fired projectile is killed, so visibility changes while it sits idle are ignored.
	/// </summary>
	private void OnVisibilityChanged(bool a_Visible)
	{
		if(!a_Visible)
		{
			if(isFired)
			{
				KillProjectile();
			}
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();

		m_IsKilled = false;
		// The isFired check keeps Fire from running twice when Fire itself triggered the enable.
		if(m_AutoFire)
		{
			if(!isFired)
				Fire();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Every disable, not just KillProjectile, raises the destroyed event and resets per-shot
		// state.
		OnKilled();

		m_IsPaused = false;
	}
	#endregion
	
	#region
	private Vector3 GetParticleSpawnPosition()
	{
		Vector3 spawnPosition = Transform.position;
		if(m_SocketTransform != null)
		{
			spawnPosition = m_SocketTransform.position;
		}
		
		return spawnPosition;
	}
	
	private Quaternion GetParticleSpawnRotation()
	{
		Quaternion spawnRotation = Transform.rotation;
		if(m_SocketTransform != null)
		{
			spawnRotation = m_SocketTransform.rotation;
		}
		
		return spawnRotation;
	}
	
	private Vector3 m_ParticlePosition;
	private Quaternion m_ParticleRotation;
	/// <summary>
	/// Waits timeToLive seconds; if paused at that moment it waits for the unpause and then a full
	/// period again. With 4 s and a pause from 2 s to 5 s, expiry is at 9 s; a pause that ends
	/// before 4 s has no effect.
	/// </summary>
	private IEnumerator TimeToLive()
	{
		yield return new WaitForSeconds(timeToLive);

		// Wait as long as the projectile is paused externally and restart the timer afterwards
		bool wasPaused = false;
		while(m_IsPaused)
		{
			wasPaused = true;
			yield return null;
		}
		if(wasPaused)
		{
			yield return new WaitForSeconds(timeToLive);
		}

		if(m_LifetimeExpiredParticle != null)
		{
			m_ParticlePosition = GetParticleSpawnPosition();
			m_ParticleRotation = GetParticleSpawnRotation();
			SpawnEffect(m_LifetimeExpiredParticle,m_ParticlePosition,m_ParticleRotation);
		}
		
		KillProjectile();
	}
	#endregion
	
	#region
	protected virtual void Fire()
	{
		// Set before Enable below, so OnEnable sees an already fired projectile and does not call
		// Fire again.
		isFired = true;
		m_IsKilled = false;

		if(m_ProjectileBehaviour != null)
		{
			m_ProjectileBehaviour.OnFire(this);
		}

		if(m_OnlyYRotation)
		{
			Quaternion rotation = Transform.rotation;
			rotation.eulerAngles = new Vector3(0f,rotation.eulerAngles.y,0f);
			Transform.rotation = rotation;
		}
		
		if(!Enabled)
			Enable();
		
		// The lifetime timer starts only after the projectile has been enabled.
		StartCoroutine(TimeToLive());
	}

	// this is called when the projectile is disabled as well,
	// so it needs to cover all cases.
	protected void OnKilled()
	{
		// The event goes out before m_DealtDamage is reset, so listeners get the result of the
		// shot that just ended.
		SendProjectileDestroyedEvent();

		ImpactEvent = null;
		// Stops TimeToLive so a pooled instance cannot expire later while serving another shot.
		StopAllCoroutines();

		m_IsKilled = true;
		isFired = false;
		m_DealtDamage = false;
		m_Damage = -1;
	}
	
	/// <summary>
	/// Diable the Projectile
	/// </summary>
	public virtual void KillProjectile()
	{
		Disable(true);
	}

	private bool IsKilled()
	{
		return m_IsKilled;
	}
	#endregion

	#region
	/// <summary>
	/// When a hit occurs use this function to check if something was hit
	/// and if it's damageable
	/// </summary>
	protected void OnHit(Vector3 a_ImpactPoint, Vector3 a_ImpactNormal, GameObject a_HitObject)
	{
		// The lifetime timer is stopped first; if the behaviour below returns false nothing else
		// happens here, and the projectile lives on until another path kills it.
		StopAllCoroutines();

		impactPosition = a_ImpactPoint;
		impactNormal = a_ImpactNormal;
		m_DealtDamage = false;

		bool propagateDamage = true;
		if(m_ProjectileBehaviour != null)
		{
			propagateDamage = m_ProjectileBehaviour.OnImpact(this,a_HitObject,impactPosition,impactNormal);
		}

		if(propagateDamage)
		{
			// Stays UNDEFINED when there is no damage component, which selects the standard
			// effect.
			Surface.ESurfaceType surfaceType = Surface.ESurfaceType.UNDEFINED;
			if(m_DamageComponent != null)
			{
				m_DealtDamage = m_DamageComponent.DealDamage(a_HitObject, impactPosition, m_Damage, m_StopUnitEffects, out surfaceType);
			}

			// The projectile is moved to the impact point before the effects spawn and ImpactEvent
			// fires.
			Transform.position = impactPosition;

			Quaternion rotation = Quaternion.AngleAxis(0f,impactNormal);

			SpawnParticles(impactPosition, rotation, surfaceType);
		
			if(ImpactEvent != null)
			{
				ImpactEvent(impactPosition);
			}
		
			KillProjectile();
		}
	}
	#endregion

	#region Spawn Effect
	private void SpawnEffect(GameObject a_Effect, Vector3 a_Position, Quaternion a_Rotation)
	{
		VGPoolableObject effect = null;

		// Callers null-check the effect first; if the pool hands back nothing, no effect spawns.
		if(ObjectPoolManager.GetObject(a_Effect.gameObject, out effect, true))
		{
			effect.Transform.position = a_Position;
			effect.Transform.rotation = a_Rotation;
			effect.Enable();
		}
	}

	public void SpawnParticles(Vector3 a_Position, Quaternion a_Rotation, Surface.ESurfaceType a_SurfaceType)
	{
		switch(a_SurfaceType)
		{
		case Surface.ESurfaceType.UNDEFINED:
			if(standardEffect != null)
			{
				SpawnEffect(standardEffect.gameObject,a_Position,a_Rotation);
			}
			break;

		case Surface.ESurfaceType.FLESH:
			if(fleshSurfaceEffect != null)
			{
				SpawnEffect(fleshSurfaceEffect.gameObject,a_Position,a_Rotation);
			}
			break;

		case Surface.ESurfaceType.HARD:
			if(hardSurfaceEffect != null)
			{
				SpawnEffect(hardSurfaceEffect.gameObject,a_Position,a_Rotation);
			}
			break;

		case Surface.ESurfaceType.SHIELD:
			if(shieldSurfaceEffect != null)
			{
				SpawnEffect(shieldSurfaceEffect.gameObject,a_Position,a_Rotation);
			}
			break;

		// Surface types without their own slot fall back to the standard effect, as UNDEFINED
		// does.
		default:
			if(standardEffect != null)
			{
				SpawnEffect(standardEffect.gameObject,a_Position,a_Rotation);
			}
			break;
		}
	}

	#region Send Events

	private void SendProjectileDestroyedEvent()
	{
		if(DestroyedProjectileEvent != null)
		{
			DestroyedProjectileEvent.Invoke(m_DealtDamage);
		}
	}
	#endregion

	#endregion
}
