/*
 * Raises events when colliders enter or leave a trigger sphere whose radius is the detection
 * range. Listeners receive the other collider's transform.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class RangeChecker : MonoBehaviour
{
    public delegate void Trigger(Transform a_Unit);

    [SerializeField]
    private SphereCollider m_Collider;

    public event Trigger enterTriggerEvent;

    public event Trigger exitTriggerEvent;

    public float Range { get { return m_Collider.radius; } set { m_Collider.radius = value; } }

    /// <summary>
    /// Fetches the sphere and marks it as a trigger, which Unity requires before it calls
    /// OnTriggerEnter and OnTriggerExit.
    /// </summary>
    public void Init()
    {
        m_Collider = GetComponent<SphereCollider>();
        m_Collider.isTrigger = true;
    }

    void OnTriggerEnter(Collider a_Collider)
    {
        if (enterTriggerEvent != null)
        {
            enterTriggerEvent(a_Collider.transform);
        }
    }

    void OnTriggerExit(Collider a_Collider)
    {
        if (exitTriggerEvent != null)
        {
            exitTriggerEvent(a_Collider.transform);
        }
    }

    /// <summary>
    /// Disabling drops every subscriber, so listeners must subscribe again after the object is
    /// re-enabled.
    /// </summary>
    void OnDisable()
    {
        enterTriggerEvent = null;
        exitTriggerEvent = null;
    }
}
