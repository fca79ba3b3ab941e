/*
 * Casts one ray at fire time, up to the distance the projectile can cover in its lifetime, then
 * only moves straight along that ray each frame. When the distance travelled reaches the ray's hit
 * distance it reports the stored hit through OnHit; with no hit it kills itself at the end of its
 * range. KillProjectile clears all ray state so a pooled instance starts fresh.
 */
using UnityEngine;

public class RaycastProjectile : Projectile
{
	#region Inspector variables
	public LayerMask m_CollisionLayerMask;
	#endregion

	#region Remote
	#endregion

	#region Private variables
	private Vector3 m_TargetDirection;
	private float m_TargetDistance;
	private float distanceTravelled = 0f;
	private RaycastHit m_RaycastHit;
	private bool m_RegisteredHit = false;
	[SerializeField] private LayerMask m_OccluderLayer;
	private GameObject m_TargetGameObject = null;
	#endregion
	
	#region
	/*-------------------------------*\
	 *			Functions			 *
	\*-------------------------------*/

	void Update()
	{
		if(isFired)
		{
			if(!IsPaused)
			{
				float timeDelta = m_Speed * Time.deltaTime;
				distanceTravelled += timeDelta;
				Transform.position += m_TargetDirection * timeDelta;
				// The hit point, normal and object come from fire time, so a target that moved
				// since then still receives the stored hit.
				if(distanceTravelled >= m_TargetDistance)
				{
					if(m_RegisteredHit)
					{
						OnHit(m_RaycastHit.point, m_RaycastHit.normal, m_TargetGameObject);
					}
					else
					{
						KillProjectile();
						return;
					}
				}
			}
		}
		
	}
	
	protected override void Fire()
	{
		base.Fire();
		
		Ray ray = new Ray(Transform.position,Transform.forward);
		// Range is speed × lifetime; for example 100 × 4 gives 400 units.
		if(Physics.Raycast(ray,out m_RaycastHit,(m_Speed * timeToLive),m_CollisionLayerMask.value))
		{
			// Turns the hit layer into a one-bit mask, e.g. layer 8 gives 256; if that bit is in
			// m_OccluderLayer the shot ends at once.
			int layer = (1 << m_RaycastHit.collider.gameObject.layer);
			if((layer & m_OccluderLayer.value) == layer)
			{
				KillProjectile();
				return;
			}

			m_RegisteredHit = true;
			m_TargetDistance = m_RaycastHit.distance;
			m_TargetGameObject = m_RaycastHit.collider.gameObject;
		}
		else
		{
			m_RegisteredHit = false;
			m_TargetDistance = m_Speed * timeToLive;
		}
		m_TargetDirection = ray.direction;
	}

	public override void KillProjectile()
	{
		base.KillProjectile();

		m_TargetDirection = Vector3.zero;
		m_TargetDistance = 0f;
		distanceTravelled = 0f;
		m_RaycastHit = new RaycastHit();
		m_RegisteredHit = false;
		m_TargetGameObject = null;
	}

	#endregion

	#region
	#endregion
	
	#region
	#endregion
}
