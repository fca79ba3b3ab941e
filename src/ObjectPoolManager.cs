using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every ObjectPool (loaded with the "object_pools" scene and kept across levels) and hands
/// out pooled objects by prefab.
/// </summary>
public static class ObjectPoolManager
{
	private static readonly List<ObjectPool> s_Pools = new List<ObjectPool>();
	private static readonly Dictionary<GameObject, ObjectPool> s_PoolsByPrefab = new Dictionary<GameObject, ObjectPool>();
	private static bool s_PoolsSceneLoadStarted;
	private static AsyncOperation s_PoolsSceneLoad;

	/// <summary>
	/// True while the pools scene loads or a pool still waits for some of its objects to return.
	/// </summary>
	public static bool IsInitialising
	{
		get
		{
			if (s_PoolsSceneLoad != null && !s_PoolsSceneLoad.isDone)
			{
				return true;
			}
			foreach (ObjectPool pool in s_Pools)
			{
				if (pool != null && !pool.ArePoolableObjectsInitialized)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>The pools whose prefab is a Projectile.</summary>
	public static IEnumerable<ObjectPool> ProjectilePools
	{
		get
		{
			foreach (ObjectPool pool in s_Pools)
			{
				if (pool != null && pool.PoolablePrefab != null && pool.PoolablePrefab.GetComponent<Projectile>() != null)
				{
					yield return pool;
				}
			}
		}
	}

	/// <summary>Called by each pool in its Awake; the pool's root object is kept across levels.</summary>
	public static void RegisterPool(ObjectPool a_Pool)
	{
		s_Pools.RemoveAll(pool => pool == null);
		s_Pools.Add(a_Pool);
		Object.DontDestroyOnLoad(a_Pool.transform.root.gameObject);

		if (a_Pool.HasValidPrefabObject())
		{
			s_PoolsByPrefab[a_Pool.PoolablePrefab] = a_Pool;
		}
		else
		{
			Debug.LogWarning("ObjectPoolManager: pool '" + a_Pool.name + "' has no poolable prefab");
		}
	}

	public static bool WasPoolsSceneLoadStarted()
	{
		return s_PoolsSceneLoadStarted;
	}

	/// <summary>Loads the pools scene additively; yield on the result to wait for it.</summary>
	public static AsyncOperation LoadPoolsScene()
	{
		if (!s_PoolsSceneLoadStarted)
		{
			s_PoolsSceneLoadStarted = true;
			s_PoolsSceneLoad = Application.LoadLevelAdditiveAsync(LoadLevelUtil.ObjectPoolsSceneName);
		}
		return s_PoolsSceneLoad;
	}

	/// <summary>Disables every pooled object and returns it to its pool.</summary>
	public static void DisablePools()
	{
		foreach (ObjectPool pool in s_Pools)
		{
			if (pool != null)
			{
				pool.DisableAllObjects();
			}
		}
	}

	/// <summary>Runs the preload of each pool for a_GamePhase in turn.</summary>
	public static IEnumerator PreloadForPhase(LoadLevelUtil.EGamePhase a_GamePhase, YieldPolicy a_YieldPolicy)
	{
		foreach (ObjectPool pool in s_Pools.ToArray())
		{
			if (pool != null)
			{
				yield return pool.PreloadForPhase(a_GamePhase, a_YieldPolicy);
			}
		}
	}

	/// <summary>
	/// Takes a free object from the pool of a_Prefab (disabled; the caller enables it). False when
	/// there is no such pool or nothing is free; a_LogIfUnavailable logs that case.
	/// </summary>
	public static bool GetObject(GameObject a_Prefab, out VGPoolableObject a_Object, bool a_LogIfUnavailable = false)
	{
		a_Object = null;
		ObjectPool pool;
		if (a_Prefab != null && s_PoolsByPrefab.TryGetValue(a_Prefab, out pool) && pool != null)
		{
			a_Object = pool.GetFirstAvailableObject();
		}

		if (a_Object == null && a_LogIfUnavailable)
		{
			Debug.LogWarning("ObjectPoolManager: no pooled object available for '" + (a_Prefab != null ? a_Prefab.name : "null") + "'");
		}
		return a_Object != null;
	}
}
