using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Singleton created on first GetInstance() call; it survives scene loads and caches loaded assets
/// keyed by resource path or container path.
/// </summary>
public class AssetManager : MonoBehaviour
{
	private static readonly bool m_Verbose           = true;
	private static readonly bool ms_DisableDLC       = false;
	
	
    // ------ INITIALIZATION ------------
	private static AssetManager m_Instance;
	
	/// <summary>
	/// Lazily creates the hidden GameObject; after OnDestroy clears the instance, the next call
	/// builds a fresh manager with empty caches.
	/// </summary>
	public static AssetManager GetInstance()
	{
		if (m_Instance == null) CreateInstance();
		return m_Instance;
	}
	
    private static void CreateInstance()
    {
        if (m_Instance != null)
        {
            Debug.LogError("AssetManager.CreateInstance(): Singleton is already created");
            return;
        }

        m_Instance = new GameObject( "AssetManager", typeof( AssetManager ) ).GetComponent<AssetManager>();
        m_Instance.Init();
    }
	
    private void Init()
    {
        // Detaching from any parent is required because DontDestroyOnLoad only applies to root
        // objects.
        transform.parent = null;
        DontDestroyOnLoad( gameObject );
		
        m_LoadedAssetHash = new Dictionary<string, CachedAsset>();
        m_AssetAsyncRequests = new Dictionary<string, AssetAsyncRequests>();
    }
	
	// ----------------------------------
	
	
	private void OnDestroy()
	{
		// Clearing the static reference lets GetInstance() recreate the manager instead of
		// returning a destroyed object.
		m_Instance = null;
	}
	
	
	private Dictionary<string, CachedAsset> m_LoadedAssetHash;
	private Dictionary<string, AssetAsyncRequests> m_AssetAsyncRequests;
	
	
	public void EvictAllAssetsExcept(LoadLevelUtil.EGamePhase a_GamePhase)
	{
		// Loaded assets are evicted first; pending DLC requests are then answered with null and
		// dropped, so their completion callbacks no longer remove entries from the new map.
		EvictLoadedAssetsExcept(a_GamePhase);
		EvictAssetRequests();
	}
	
	/// <summary>
	/// Pending requests are dropped without being dispatched, so their callbacks are never called;
	/// in-flight DLC loads will still add to the new cache when they finish.
	/// </summary>
	public void EvictAll()
	{
		m_LoadedAssetHash = new Dictionary<string, CachedAsset>();
		m_AssetAsyncRequests = new Dictionary<string, AssetAsyncRequests>();
	}
	
	
	/**
	 * @brief Loads an asset using a coroutine.
	 * @param a_AssetName Path to the asset to load, relative to the resources folder.
	 * @param a_Loader This will be the 'AssetLoader' which can be used to
	 *                 retrieve the result when the loading is done.
	 * @param a_KeepForGamePhase the asset will be cached for a particular game phase,
	 *                           unless it's loaded again in a sequent game phase.
	 * @return Pointer to the parent coroutine object.
	 */
	public Coroutine LoadAsset<T>(string a_AssetName, out AssetLoader<T> a_Loader, LoadLevelUtil.EGamePhase a_KeepForGamePhase = LoadLevelUtil.EGamePhase.None) where T : UnityEngine.Object
	{
		return LoadAsset (string.Empty, a_AssetName, out a_Loader, a_KeepForGamePhase);
	}
	
	/**
	 * @brief Loads an asset, the callback is called when the asset is ready for use.
	 * @param a_AssetName Path to the asset to load, relative to the resources folder.
	 * @param a_Callback This method will be called when the asset is loaded.
	 * @param a_KeepForGamePhase the asset will be cached for a particular game phase,
	 *                           unless it's loaded again in a sequent game phase.
	 */
	public void LoadAsset<T>(string a_AssetName, Action<T> a_Callback, LoadLevelUtil.EGamePhase a_KeepForGamePhase = LoadLevelUtil.EGamePhase.None) where T : UnityEngine.Object
	{
		LoadAsset (string.Empty, a_AssetName, a_Callback, a_KeepForGamePhase);
	}
	
	/**
	 * @brief Loads an asset from an AssetContainer, using a coroutine.
	 * @param a_AssetContainerName Path to the asset container to load, relative to the resources folder.
	 * @param a_AssetName Path to the asset, relative to the specified container.
	 * @param a_Loader This will be the 'AssetLoader' which can be used to
	 *                 retrieve the result when the loading is done.
	 * @param a_KeepForGamePhase the asset will be cached for a particular game phase,
	 *                           unless it's loaded again in a sequent game phase.
	 * @return Pointer to the parent coroutine object.
	 */
	public Coroutine LoadContainedAsset<T>(string a_AssetContainerName, string a_AssetName, out AssetLoader<T> a_Loader, LoadLevelUtil.EGamePhase a_KeepForGamePhase = LoadLevelUtil.EGamePhase.None) where T : UnityEngine.Object
	{
		// An empty container name would fall through to a plain asset load, so it is rejected here
		// with a null loader and null coroutine.
		if (string.IsNullOrEmpty (a_AssetContainerName))
        {
			Debug.LogError("AssetManager.LoadContainedAsset(): Specified an empty or null container name");
			a_Loader = null;
			return null;
		}
		return LoadAsset (a_AssetContainerName, a_AssetName, out a_Loader, a_KeepForGamePhase);
	}
	
	/**
	 * @brief Loads an asset from an AssetContainer, using a callback.
	 * @param a_AssetContainerName Path to the asset container to load, relative to the resources folder.
	 * @param a_AssetName Path to the asset, relative to the specified container.
	 * @param a_Callback This method will be called when the asset is loaded.
	 * @param a_KeepForGamePhase the asset will be cached for a particular game phase,
	 *                           unless it's loaded again in a sequent game phase.
	 */
	public void LoadContainedAsset<T>(string a_AssetContainerName, string a_AssetName, Action<T> a_Callback, LoadLevelUtil.EGamePhase a_KeepForGamePhase = LoadLevelUtil.EGamePhase.None) where T : UnityEngine.Object
	{
		if (string.IsNullOrEmpty (a_AssetContainerName))
        {
			Debug.LogError("AssetManager.LoadContainedAsset(): Specified an empty or null container name");
            // The callback still fires with null so callers waiting on it are not left hanging.
            if (a_Callback != null) a_Callback(null);
			return;
		}
		LoadAsset (a_AssetContainerName, a_AssetName, a_Callback, a_KeepForGamePhase);
	}
	
	
	private Coroutine LoadAsset<T>(string a_AssetContainerName, string a_AssetName, out AssetLoader<T> a_Loader, LoadLevelUtil.EGamePhase a_KeepForGamePhase) where T : UnityEngine.Object
	{
		// The caller polls Result on this loader after yielding on the returned coroutine.
		a_Loader = new AssetLoader<T>();
		return StartCoroutine (a_Loader.LoadAsset (a_AssetContainerName, a_AssetName, a_KeepForGamePhase));
	}
	
	/**
	 * This function performs the actual loading of the asset.
	 * All of the other public functions call this function.
	 */
	private void LoadAsset<T>(string a_AssetContainerName, string a_AssetName, Action<T> a_Callback, LoadLevelUtil.EGamePhase a_KeepForGamePhase) where T : UnityEngine.Object
	{
		// Please note that if we specified a container to load from, we must search for the container in
		// our hashmap and loaded assets, otherwise we search for the actual asset.
		
		Type typeToLoad = typeof( T );
        string assetNameToLoad = a_AssetName;
		bool loadFromContainer = false;
		if (!string.IsNullOrEmpty (a_AssetContainerName))
		{
			// For container loads the cache key, DLC lookup and Resources path all use the
			// container, not the asset; the asset is picked out of the container afterwards by
			// file name only, so "Foo/Bar/Icon" inside a container resolves to "Icon".
			typeToLoad = typeof(ObjectContainer);
            assetNameToLoad = a_AssetContainerName;
			loadFromContainer = true;
		}
		
		// First of all look for the asset in the already loaded hashmap.
		CachedAsset cachedAsset = null;
		if ( m_LoadedAssetHash.TryGetValue( assetNameToLoad, out cachedAsset ) )
		{
			T asset = (cachedAsset.Asset as T);
			if (loadFromContainer)
			{
				// A cache hit on a container re-reads the requested entry each time, so different
				// assets from the same container share one cache entry.
				asset = TryLoadFromObjectContainer(cachedAsset.Asset as ObjectContainer, Path.GetFileName(a_AssetName)) as T;
			}
			
			if (asset == null)
            {
				Debug.LogError("AssetManager: Already loaded asset is null or of incorrect type");
			}
			
			if (a_Callback != null) a_Callback( asset );
			return;
		}
		
		// Not loaded yet, check if the asset is in one of the DLCs.
		// The following bool will be set to true if the asset is found in one of the DLC packages.
		bool loadStarted = false;
		if ( !ms_DisableDLC )
		{
            // DLC packages are looked up by file name only, so two resource paths ending in the
            // same file name map to the same DLC asset and the same pending-request entry.
            string DLCAssetName = Path.GetFileName(assetNameToLoad);
            DLCManager dlcManager = DLCManager.GetInstance();
            if (dlcManager.HasDLCAsset(DLCAssetName))
            {
            	loadStarted = true;
                
                AssetAsyncRequests requests;
                // Only the first request for a DLC asset starts a load; later callers are queued
                // and answered by the same dispatch.
                if ( !m_AssetAsyncRequests.TryGetValue( DLCAssetName, out requests ) )
                {
                    requests = new AssetAsyncRequests();
                    requests.AddRequest(a_Callback);
                    m_AssetAsyncRequests.Add( DLCAssetName, requests );
                        
                    dlcManager.LoadAsset(
                        DLCAssetName,
                        delegate(AssetBundle a_Bundle)
                        {
                            UnityEngine.Object loadedAsset = a_Bundle.mainAsset;
                            if (loadedAsset != null)
                            {
                                // Component types are stored in bundles as GameObjects, so the
                                // component is fetched from the root object; a missing component
                                // yields null.
                                if (typeToLoad.IsSubclassOf(typeof(Component)) && (loadedAsset is GameObject))
                                {
                                    loadedAsset = (loadedAsset as GameObject).GetComponent(typeToLoad);
                                }
                                
                                // The indexer replaces an entry cached meanwhile, for example by a
                                // parallel load through a different path sharing this file name.
                                m_LoadedAssetHash[assetNameToLoad] = new CachedAsset(loadedAsset, a_KeepForGamePhase);
                                
                                if (loadFromContainer) {
                                    loadedAsset = TryLoadFromObjectContainer(loadedAsset as ObjectContainer, Path.GetFileName(a_AssetName));
                                }
                                
                                if (loadedAsset == null) {
                                    Debug.LogError("AssetManager: Unable to load file '" + a_AssetName + "'");
                                }
                                
                                // Queued callers are answered only after dependencies are
                                // processed, and the bundle is unloaded with false so the loaded
                                // objects stay alive.
                                StartCoroutine(DependencyTrackingUtils.ProcessDependencies(loadedAsset, a_Bundle, this, delegate
                                {
                                    requests.Dispatch(loadedAsset);
                                    // Removal happens after dispatch, so a request added from
                                    // inside a callback starts a new load rather than joining this
                                    // finished one.
                                    m_AssetAsyncRequests.Remove(DLCAssetName);
                                    
                                    a_Bundle.Unload(false);
                                }));
                            }
                            else
                            {
                                requests.Dispatch(loadedAsset);
                                m_AssetAsyncRequests.Remove(DLCAssetName);
                                
                                a_Bundle.Unload(false);
                            }
                        }
                    );
                }
                else if (loadFromContainer)
                {
                	// Each queued container caller picks its own entry from the cached container.
                	requests.AddRequest<UnityEngine.Object>(delegate(UnityEngine.Object a_Asset)
                	{
                		CachedAsset container;
                		T entry = null;
                		if (m_LoadedAssetHash.TryGetValue(assetNameToLoad, out container))
                		{
                			entry = TryLoadFromObjectContainer(container.Asset as ObjectContainer, Path.GetFileName(a_AssetName)) as T;
                		}
                		if (a_Callback != null) a_Callback(entry);
                	});
                }
                else
                {
                	requests.AddRequest(a_Callback);
                }
            }
        }
        
        if ( !loadStarted )
        {
            UnityEngine.Object asset = null;
            if ( TryLoadFromResources(assetNameToLoad, typeToLoad, out asset) )
            {
                // The raw Resources object (possibly the container) is what gets cached, so later
                // container hits can extract other entries.
                m_LoadedAssetHash.Add( assetNameToLoad, new CachedAsset(asset, a_KeepForGamePhase) );
				
				if (loadFromContainer) {
                    asset = TryLoadFromObjectContainer(asset as ObjectContainer, Path.GetFileName(a_AssetName));
				}
				
                if (asset == null) {
                    Debug.LogError("AssetManager: Unable to load file '" + a_AssetName + "'");
				}
				
                // Resources loads complete synchronously, so the callback runs before LoadAsset
                // returns.
                if (a_Callback != null) a_Callback( asset as T );
            }
            else
            {
                if (m_Verbose) Debug.Log("AssetManager: Asset not found at path '" + a_AssetName + "' in DLC or resources");

                if (a_Callback != null) a_Callback(null);
            }
        }
    }
	
	private bool TryLoadFromResources(string a_AssetName, Type a_TypeToLoad, out UnityEngine.Object a_Asset)
	{
		// Resources.Load returns null when the path is missing or the stored object is not of the
		// requested type.
		a_Asset = Resources.Load(a_AssetName, a_TypeToLoad);
		return a_Asset != null;
	}
	
	private UnityEngine.Object TryLoadFromObjectContainer(ObjectContainer a_ObjectContainer, string a_AssetName)
	{
		UnityEngine.Object loadedObject = null;
		
		if (a_ObjectContainer == null) {
			Debug.LogError("AssetManager.TryLoadFromObjectContainer(): The ObjectContainer is null! Are you naming your assets after reserved container names?");
		}
		else {
			loadedObject = a_ObjectContainer.Get(Path.GetFileName(a_AssetName));
		}
		
		return loadedObject;
	}
	
	private void EvictLoadedAssetsExcept(LoadLevelUtil.EGamePhase a_GamePhase)
	{
		List<string> keysToRemove = new List<string>();
		
		// Keys are collected first because removing from a Dictionary while enumerating it throws.
		foreach (var keyValuePair in m_LoadedAssetHash)
		{
			if ( !keyValuePair.Value.ShouldKeepForGamePhase(a_GamePhase) )
			{
				keysToRemove.Add (keyValuePair.Key);
			}
		}
		
		foreach (string key in keysToRemove)
		{
			m_LoadedAssetHash.Remove( key );
		}
	}
	
	private void EvictAssetRequests()
	{
		foreach (var keyValuePair in m_AssetAsyncRequests)
		{
			AssetAsyncRequests requests = keyValuePair.Value;
			if (m_Verbose && requests.HasRequests) Debug.Log("AssetManager.EvictAssetRequests(): Asset '" + keyValuePair.Key + "' still has pending requests");
			// Waiting loaders receive null so AssetLoader coroutines can finish instead of
			// spinning forever.
			requests.Dispatch(null);  // Dispatch an empty result to the requests that are still listening
		}
		
		m_AssetAsyncRequests.Clear();
	}
	
	
	/// <summary>
	/// Coroutine wrapper around the callback API; when the load resolves synchronously m_Done is
	/// already true and the loop never yields.
	/// </summary>
	public class AssetLoader<T> where T: UnityEngine.Object
	{
		private bool m_Done = false;
		
		public T Result {get; private set;}
		
		public IEnumerator LoadAsset(string a_AssetContainerName, string a_FileName, LoadLevelUtil.EGamePhase a_KeepForGamePhase)
		{
			AssetManager.GetInstance().LoadAsset<T> (a_AssetContainerName, a_FileName, delegate(T a_Asset) {
				m_Done = true;
				Result = a_Asset;
			}, a_KeepForGamePhase);
			
			while (!m_Done) {
				yield return null;
			}
		}
	}
    
    private sealed class AssetAsyncRequests
    {
        private event Action<UnityEngine.Object> Requests;
        
        public bool HasRequests { get { return Requests != null; } }
        
        public void AddRequest<T>(Action<T> a_Request) where T: UnityEngine.Object
        {
            // Each request is wrapped so it gets its own cast; a wrong type arrives as null rather
            // than throwing.
            Requests += (a_Asset) => a_Request(a_Asset as T);
        }
        
        public void Dispatch(UnityEngine.Object a_Asset)
        {
            Action<UnityEngine.Object> requests = Requests;
            Requests = null;
            if (requests != null) requests(a_Asset);
        }
    }
    
    private sealed class CachedAsset
    {
    	private readonly UnityEngine.Object m_Asset;
        private readonly LoadLevelUtil.EGamePhase m_KeepForGamePhase;
		
		public CachedAsset(UnityEngine.Object a_Asset, LoadLevelUtil.EGamePhase a_KeepForGamePhase)
		{
			m_Asset = a_Asset;
			m_KeepForGamePhase = a_KeepForGamePhase;
		}
		
		public UnityEngine.Object Asset { get { return m_Asset; } }
		
		/// <summary>
		/// Phases are treated as bit flags: an asset kept for Menu|Game (binary 011) survives
		/// eviction for Game (010), since 011 &amp; 010 = 010. An asset kept for None (0) is
		/// evicted on every phase change.
		/// </summary>
		public bool ShouldKeepForGamePhase(LoadLevelUtil.EGamePhase a_GamePhase)
		{
			return (m_KeepForGamePhase & a_GamePhase) != 0;
		}
    }
}
