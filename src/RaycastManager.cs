/*
 * Spreads physics raycasts over frames. Callers queue a RaycastQuery through the Raycast
 * coroutine, and Update performs up to m_AllowedRaycastsPerFrame of them per frame in queue order,
 * writing the hit flag and RaycastHit back into the query. The queue is static, so an instance
 * must have run Awake before any query is queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RaycastManager : MonoBehaviour
{
    public sealed class RaycastQuery
    {
        public bool performed;
        public Ray ray;
        public float distance;
        public LayerMask layerMask;
        public RaycastHit result;
        public bool hit;
    }

    [SerializeField] private int m_AllowedRaycastsPerFrame = 1;

    private const int m_QueueCapacity = 50;
    private static Queue<RaycastQuery> m_RaycastQueue;

    void Awake()
    {
        m_RaycastQueue = new Queue<RaycastQuery>(m_QueueCapacity);
    }

    void Update()
    {
        int raycasksDone = 0;
        RaycastQuery currentQuery = null;
        // With a limit of 1 and three queries queued in the same frame, the third is answered two
        // frames after the first.
        while (m_RaycastQueue.Count > 0 && raycasksDone < m_AllowedRaycastsPerFrame)
        {
            currentQuery = m_RaycastQueue.Dequeue();
            currentQuery.hit = Physics.Raycast(currentQuery.ray, out currentQuery.result, currentQuery.distance, currentQuery.layerMask);
            currentQuery.performed = true;
            ++raycasksDone;
        }
    }

    public static IEnumerator Raycast(RaycastQuery a_RaycastQuery)
    {
        // Clearing performed lets a reused query object wait for a fresh result rather than return
        // at once.
        a_RaycastQuery.performed = false;
        m_RaycastQueue.Enqueue(a_RaycastQuery);
        while (!a_RaycastQuery.performed)
        {
            yield return null;
        }
    }
}
