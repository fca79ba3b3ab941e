/*
 * Fires m_NumberOfShots projectiles one after another across m_SpreadInDegrees, with the slice
 * order shuffled. Fire starts the StartBurst coroutine, which uses the index arrays sized in
 * Awake, waits out any pause and the delay between shots, and splits the damage among the shots.
 */
using System.Collections;
using UnityEngine;

public sealed class MachinegunWeaponBehaviour : WeaponBehaviour
{
	[SerializeField]
	private float m_SpreadInDegrees = 40f;

	[SerializeField]
	private int m_NumberOfShots = 3;

	[SerializeField]
	private float m_DelayBetweenShots = 0.1f;

	private int[] m_SliceIndices;

	private int[] m_ShuffledSliceIndices;

	private void Awake()
	{
		m_SliceIndices = new int[m_NumberOfShots];
		m_ShuffledSliceIndices = new int[m_NumberOfShots];
	}

	public override void Fire(SpawnProjectileMethod a_ProjectileSpawner, Transform a_Origin)
	{
		if (m_NumberOfShots <= 1)
		{
			Debug.LogError("Makes little sense to use SpreadWeaponBehaviour with less than 2 projectiles");
		}
		else
		{
			StartCoroutine(StartBurst(a_ProjectileSpawner, m_DelayBetweenShots, a_Origin));
		}
	}

	/// <summary>
	/// Places each source element at a random slot below i and moves that slot's previous value up
	/// to i; at i = 0, Random.Range(0, 0) gives 0.
	/// </summary>
	private static void Shuffle(int[] a_Source, int[] a_ShuffledResult)
	{
		for (int i = 0; i < a_Source.Length; i++)
		{
			int swapIndex = Random.Range(0, i);
			a_ShuffledResult[i] = a_ShuffledResult[swapIndex];
			a_ShuffledResult[swapIndex] = a_Source[i];
		}
	}

	private IEnumerator StartBurst(SpawnProjectileMethod a_ProjectileSpawner, float a_DelayBetweenShots, Transform a_Origin)
	{
		float sliceAngle = m_SpreadInDegrees / (m_NumberOfShots - 1);
		float startAngle = (0f - m_SpreadInDegrees) / 2f;
		for (int i = 0; i < m_NumberOfShots; i++)
		{
			m_SliceIndices[i] = i;
			m_ShuffledSliceIndices[i] = i;
		}
		Shuffle(m_SliceIndices, m_ShuffledSliceIndices);
		for (int i = 0; i < m_NumberOfShots; i++)
		{
			// Checked before each shot, so a pause holds the burst a frame at a time.
			while (base.IsPaused)
			{
				yield return null;
			}
			Projectile projectile = a_ProjectileSpawner(a_Origin);
			if (projectile)
			{
				Vector3 euler = projectile.Transform.rotation.eulerAngles;
				euler.y += startAngle + sliceAngle * m_ShuffledSliceIndices[i];
				projectile.Transform.rotation = Quaternion.Euler(euler);
				// Damage per shot is the spawned damage over the shot count, rounded up: 10 damage
				// over 3 shots gives 4 each.
				projectile.Damage = Mathf.CeilToInt((float)projectile.Damage / m_NumberOfShots);
				projectile.Enable();
			}
			// A shot whose spawner returned nothing still takes its delay.
			yield return new WaitForSeconds(a_DelayBetweenShots);
		}
	}
}
