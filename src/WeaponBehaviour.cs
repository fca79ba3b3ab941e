/*
 * Abstract base for weapon firing patterns; subclasses spawn projectiles through the delegate and
 * may read IsPaused.
 */
using UnityEngine;

public abstract class WeaponBehaviour : MonoBehaviour
{
	public delegate Projectile SpawnProjectileMethod(Transform a_Origin);

	private bool m_IsPaused;

	public bool IsPaused
	{
		get
		{
			return m_IsPaused;
		}
		set
		{
			m_IsPaused = value;
		}
	}

	public abstract void Fire(SpawnProjectileMethod a_ProjectileSpawner, Transform a_Origin);
}
