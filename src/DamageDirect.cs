/*
 * Applies a fixed health damage to whatever was hit, either directly or as splash. If the target's
 * transform yields a UnitShielding, only that unit takes damage and supplies the surface type.
 * Otherwise the target's Surface, if present, supplies the surface type, and every shielded
 * collider on the splash layers within the splash radius takes the same damage. The return value
 * tells whether any unit was damaged.
 */
using UnityEngine;

public sealed class DamageDirect : MonoBehaviour
{
	Transform m_Transform;

	[SerializeField] float m_SplashRadius;

	LayerMask m_SplashLayerMask;

	public float SplashRadius
	{
		get{ return m_SplashRadius; }
		set{ m_SplashRadius = value; }
	}

	public LayerMask SplashLayerMask
	{
		get { return m_SplashLayerMask; }
		set { m_SplashLayerMask = value; }
	}

	void Awake ()
	{
		m_Transform = transform;
	}

	public bool DealDamage( GameObject a_Target, Vector3 a_ContactPoint, int a_HealthDamage, bool a_AlwaysOverrideParticle, out Surface.ESurfaceType a_SurfaceType )
	{
		bool damageDealt = false;

		// Set first so the out value is defined on every path, including a null target or one with
		// no Surface.
		a_SurfaceType = Surface.ESurfaceType.UNDEFINED;

		// First, the owner of the colliding object.
		UnitShielding shielding = null;
		if( a_Target != null )
		{
			shielding = a_Target.transform.GetUnitShielding();
		}
		
		if( shielding != null )
		{
			// On a direct hit the surface type comes from the damaged unit, and no splash is
			// applied.
			a_SurfaceType = shielding.ReceiveDamage( a_HealthDamage, false );
			damageDealt = true;
		}
		else
		{
			// The owner is not damaged. Try to find a surface component and damage nearby owners.
			Surface surface = null;
			if( a_Target != null )
			{
				surface = a_Target.GetComponent<Surface>();
			}
			if( surface != null )
			{
				a_SurfaceType = surface.SurfaceType;
			}

			// Splash damage?
			if( m_SplashRadius > float.Epsilon && m_SplashLayerMask.value != 0 )
			{
				// This runs only when the radius exceeds float.Epsilon and the mask has a layer
				// set, and the sphere is centred on this object, not on a_ContactPoint.
				Collider[] hitColliders = Physics.OverlapSphere( m_Transform.position, m_SplashRadius, m_SplashLayerMask.value );

				for( int i = 0; i < hitColliders.Length; ++i )
				{
					shielding = hitColliders[i].gameObject.transform.GetUnitShielding();

					if( shielding != null )
					{
						// Splash hits do not change a_SurfaceType, which stays the target's
						// surface type.
						shielding.ReceiveDamage( a_HealthDamage, false );
						damageDealt = true;
					}
				}
			}
		}
		return damageDealt;
	}
}
