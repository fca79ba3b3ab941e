using UnityEngine;
using Xunit;

/// <summary>
/// The object_pools scene as it holds a pool (an ObjectPool with its pre-instantiated objects), loaded by
/// ObjectPoolManager.LoadPoolsScene, objects handed out by GetObject and taken back by Disable(true).
/// </summary>
public class PoolingTests : GameTestBase
{
	private const int c_PoolSize = 2;

	/// <summary>The pools scene loads once a run (from the start-up); other tests' start-ups have already asked for it.</summary>
	public PoolingTests()
	{
		SetStatic(typeof(ObjectPoolManager), "s_PoolsSceneLoadStarted", false);
		SetStatic(typeof(ObjectPoolManager), "s_PoolsSceneLoad", null);
	}

	/// <summary>Registers the object_pools builder: one pool of c_PoolSize copies of a poolable prefab.</summary>
	private static GameObject RegisterPoolsScene()
	{
		GameObject prefab = new GameObject("Spark");
		prefab.SetActive(false);
		prefab.AddComponent<VGPoolableObject>();
		// An asset, not an object of any scene.
		Object.DontDestroyOnLoad(prefab);
		Engine.RegisterScene(LoadLevelUtil.ObjectPoolsSceneName, delegate()
		{
			GameObject root = new GameObject("Pools");
			ObjectPool pool = Add<ObjectPool>("SparkPool", root);
			pool.PoolablePrefab = prefab;
			pool.PoolSize = c_PoolSize;
			Set(pool, "m_PreloadPhase", LoadLevelUtil.EGamePhase.GamePlay);
			VGPoolableObject[] objects = new VGPoolableObject[c_PoolSize];
			for (int i = 0; i < c_PoolSize; i++)
			{
				objects[i] = Add<VGPoolableObject>("Spark" + i, pool.gameObject);
			}
			Set(pool, "m_PoolObjects", objects);
		});
		return prefab;
	}

	[Fact]
	public void PooledObjectsAreHandedOutOnceAndComeBackWhenDisabled()
	{
		GameObject prefab = RegisterPoolsScene();
		AsyncOperation load = ObjectPoolManager.LoadPoolsScene();
		RunUntil(() => load.isDone && !ObjectPoolManager.IsInitialising);

		VGPoolableObject first, second, third;
		Assert.True(ObjectPoolManager.GetObject(prefab, out first));
		Assert.True(ObjectPoolManager.GetObject(prefab, out second));
		Assert.NotSame(first, second);
		Assert.False(first.Enabled);
		Assert.False(ObjectPoolManager.GetObject(prefab, out third));

		first.Enable();
		Assert.True(first.Enabled);
		first.Disable(true);
		first.Disable(true);
		Assert.False(first.Enabled);
		Assert.True(ObjectPoolManager.GetObject(prefab, out third));
		Assert.Same(first, third);
		Assert.False(ObjectPoolManager.GetObject(prefab, out third));

		// With nothing queued, a used object that agrees to be released is taken back.
		second.TryReleaseObject = a_Object => true;
		Assert.True(ObjectPoolManager.GetObject(prefab, out third));
		Assert.Same(second, third);

		// A level load disables every pool and returns its objects; the pools survive it.
		ObjectPoolManager.DisablePools();
		Application.LoadLevel("next");
		Assert.True(ObjectPoolManager.GetObject(prefab, out third));
		Assert.True(ObjectPoolManager.GetObject(prefab, out third));
		Assert.False(ObjectPoolManager.GetObject(new GameObject("NotPooled"), out third));
	}
}
