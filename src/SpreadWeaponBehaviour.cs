/*
 * Fires m_NumberOfShots projectiles in one call, fanned evenly across m_SpreadInDegrees around
 * each projectile's spawned yaw, with damage left as spawned.
 */
using UnityEngine;

public sealed class SpreadWeaponBehaviour : WeaponBehaviour
{
	[SerializeField]
	private float m_SpreadInDegrees = 40f;

	[SerializeField]
	private int m_NumberOfShots = 3;

	public override void Fire(SpawnProjectileMethod a_ProjectileSpawner, Transform a_Origin)
	{
		if (m_NumberOfShots <= 1)
		{
			Debug.LogError("Makes little sense to use SpreadWeaponBehaviour with less than 2 projectiles");
			return;
		}
		// With 40 degrees and 3 shots, the slice is 20 and the start is -20, giving yaw offsets of
		// -20, 0 and 20.
		float sliceAngle = m_SpreadInDegrees / (m_NumberOfShots - 1);
		float startAngle = (0f - m_SpreadInDegrees) / 2f;
		for (int i = 0; i < m_NumberOfShots; i++)
		{
			Projectile projectile = a_ProjectileSpawner(a_Origin);
			if (projectile)
			{
				Vector3 euler = projectile.Transform.rotation.eulerAngles;
				euler.y += startAngle + sliceAngle * i;
				projectile.Transform.rotation = Quaternion.Euler(euler);
				projectile.Enable();
			}
		}
	}
}
