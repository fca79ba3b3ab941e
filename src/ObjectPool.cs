/*
 * Keeps a fixed set of pre-made VGPoolableObject instances for one prefab and hands them out and
 * takes them back. Awake creates the queue of free objects and the list of used objects, then
 * registers the pool with ObjectPoolManager. All serialized objects start in the used list, so
 * they become free only through ReturnToPool. PreloadForPhase warms up free objects when its phase
 * flags overlap the pool's m_PreloadPhase. GetFirstAvailableObject takes from the free queue first
 * and, when the queue is empty, tries to reclaim an object that is still in use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectPool : MonoBehaviour
{
    [SerializeField] private GameObject m_ObjectPrefab = null;
    /// <summary>
    /// Used only as the starting capacity of the queue and list; it does not limit how many objects
    /// the pool holds.
    /// </summary>
    [SerializeField] private int m_PoolSize = 0;
    [SerializeField] private LoadLevelUtil.EGamePhase m_PreloadPhase = LoadLevelUtil.EGamePhase.None;

    /// <summary>
    /// Every object the pool owns, whether free or in use; DisableAllObjects goes through all of
    /// them.
    /// </summary>
    [SerializeField, HideInInspector] private VGPoolableObject[] m_PoolObjects;

    /// <summary>
    /// Free objects, handed out in the order they were returned.
    /// </summary>
    private Queue<VGPoolableObject> m_ObjectQueue;
    /// <summary>
    /// Objects currently handed out, including all serialized objects until they are first
    /// returned.
    /// </summary>
    private List<VGPoolableObject> m_UsedObjects;

    /// <summary>
    /// Makes Initialize idempotent, because both Awake and ReturnToPool call it.
    /// </summary>
    private bool m_Initialized = false;
    private bool m_PoolableObjectsInitialized = false;
    private bool m_Preloaded = false;
    private bool m_Preloading = false;

    private Transform m_CachedTransform;

    public bool ArePoolableObjectsInitialized { get { return m_PoolableObjectsInitialized; } }
    public GameObject PoolablePrefab { get { return m_ObjectPrefab; } set { m_ObjectPrefab = value; } }
    public int PoolSize { get { return m_PoolSize; } set { m_PoolSize = value; } }
    public List<VGPoolableObject> UsedObjects { get { return m_UsedObjects; } }

    public Transform CachedTransform
    {
        get
        {
            if (m_CachedTransform == null)
            {
                m_CachedTransform = gameObject.transform;
            }

            return m_CachedTransform;
        }
    }

    public bool HasValidPrefabObject()
	{
		return m_ObjectPrefab != null && m_ObjectPrefab.GetComponent(typeof(VGPoolableObject)) != null;
	}

    void Awake()
    {
        Initialize();

        // Registration comes after Initialize, so the queue and list exist before the manager can
        // reach this pool.
        ObjectPoolManager.RegisterPool(this);
    }

    void Initialize()
    {
        if (!m_Initialized)
        {
            m_ObjectQueue = new Queue<VGPoolableObject>(m_PoolSize);
            m_UsedObjects = new List<VGPoolableObject>(m_PoolSize);
            m_UsedObjects.AddRange(m_PoolObjects);
            m_Initialized = true;
        }
    }

    public IEnumerator PreloadForPhase(LoadLevelUtil.EGamePhase a_PreloadPhase, YieldPolicy a_YieldPolicy)
    {
        // Runs at most once per pool. m_Preloading stops a second coroutine from starting while
        // one is still yielding. Only objects already in the free queue are preloaded.
        if (WantPreloadForPhase(a_PreloadPhase) && !m_Preloaded && !m_Preloading)
        {
            m_Preloading = true;
            foreach(VGPoolableObject obj in m_ObjectQueue)
            {
                obj.PreLoad();
                if (a_YieldPolicy.ShouldYield())
                {
                    yield return null;
                }
            }
            m_Preloading = false;
            m_Preloaded = true;
        }
    }


    private bool WantPreloadForPhase(LoadLevelUtil.EGamePhase a_PreloadPhase)
    {
        // Phases are flags, so any shared bit is a match. With m_PreloadPhase Base (1|4 = 5), a
        // PvP request (4) gives 5 & 4 = 4 and preloads, while Campaign (2) gives 0 and skips. None
        // never matches.
        return (a_PreloadPhase & m_PreloadPhase) != LoadLevelUtil.EGamePhase.None;
    }

	public void DisableAllObjects(bool a_ReturnToPool = true)
	{
		foreach(VGPoolableObject obj in m_PoolObjects)
		{
			obj.Disable(a_ReturnToPool);
		}
	}

    private static List<GameObject> GetChildren(GameObject a_GameObject)
    {
        List<GameObject> children = new List<GameObject>(a_GameObject.transform.childCount);
        foreach (Transform child in a_GameObject.transform)
        {
            children.Add(child.gameObject);
        }
        return children;
    }

    public VGPoolableObject GetFirstAvailableObject()
    {
        VGPoolableObject returnObject = null;
        Queue<VGPoolableObject> currentPool = m_ObjectQueue;
        if (currentPool.Count > 0)
        {
            returnObject = currentPool.Dequeue();  // Reuse object
            returnObject.IsInPool = false;
            m_UsedObjects.Add(returnObject);
        }
        else
        {
            // With no free object, takes the first used object whose TryReleaseObject callback
            // agrees. It is disabled without being returned to the pool, so it stays in the used
            // list. The method returns null if no object agrees.
            for (int i = 0; i < m_UsedObjects.Count; i++)
            {
                VGPoolableObject t = m_UsedObjects[i];
                if (t.TryReleaseObject != null && t.TryReleaseObject(t))
                {
                    t.Disable(false);
                    returnObject = t;
                    break;
                }
            }
        }

        return returnObject;
    }

    public void ReturnToPool(VGPoolableObject a_Object)
    {
        // Ensures the queue and list exist even if this runs before Awake.
        Initialize();

        m_UsedObjects.Remove(a_Object);
        m_ObjectQueue.Enqueue(a_Object);
        a_Object.IsInPool = true;

        // Becomes true the first time every object has been returned, and stays true afterwards
        // because of the |=.
        m_PoolableObjectsInitialized |= m_UsedObjects.Count == 0;
    }
}
