using UnityEngine;

/// <summary>
/// A projectile moved by code along a ballistic arc from where it is fired to TargetPosition
/// (world space), taking m_MinimalAirTime plus m_ExtraAirTimePerHorizontalMeter per metre of
/// horizontal distance; it hits (OnHit) on arrival. Turret leads moving targets with the same
/// flight time.
/// </summary>
public class BallisticKinematicProjectile : Projectile
{
	public float m_MinimalAirTime = 0.5f;

	public float m_ExtraAirTimePerHorizontalMeter = 0.02f;

	/// <summary>Downward acceleration of the arc.</summary>
	[SerializeField]
	private float m_Gravity = 9.81f;

	private Vector3 m_Target;
	private Vector3 m_StartPosition;
	private Vector3 m_StartVelocity;
	private float m_AirTime;
	private float m_FlightTime;

	/// <summary>Where the projectile lands; set before it is fired.</summary>
	public Vector3 TargetPosition
	{
		set { m_Target = value; }
	}

	protected override void Fire()
	{
		m_StartPosition = Transform.position;
		Vector3 toTarget = m_Target - m_StartPosition;
		Vector3 horizontal = new Vector3(toTarget.x, 0f, toTarget.z);
		m_AirTime = m_MinimalAirTime + m_ExtraAirTimePerHorizontalMeter * horizontal.magnitude;
		m_FlightTime = 0f;
		// Constant horizontal speed; the vertical start speed makes the arc end at the target's
		// height after m_AirTime under m_Gravity.
		m_StartVelocity = Vector3.zero;
		if (m_AirTime > 0f)
		{
			m_StartVelocity = horizontal / m_AirTime;
			m_StartVelocity.y = (toTarget.y + 0.5f * m_Gravity * m_AirTime * m_AirTime) / m_AirTime;
		}
		if (m_StartVelocity != Vector3.zero)
		{
			Transform.rotation = Quaternion.LookRotation(m_StartVelocity);
		}
		base.Fire();
	}

	private void Update()
	{
		if (!isFired || IsPaused)
		{
			return;
		}
		m_FlightTime += Time.deltaTime;
		if (m_FlightTime >= m_AirTime)
		{
			Transform.position = m_Target;
			OnHit(m_Target, Vector3.up, null);
			return;
		}

		float t = m_FlightTime;
		Vector3 position = m_StartPosition + m_StartVelocity * t;
		position.y -= 0.5f * m_Gravity * t * t;
		Vector3 velocity = m_StartVelocity;
		velocity.y -= m_Gravity * t;
		Transform.position = position;
		if (velocity != Vector3.zero)
		{
			Transform.rotation = Quaternion.LookRotation(velocity);
		}
	}
}
