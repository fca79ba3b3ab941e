/*
 * Moves the object across a horizontal plane under the mouse while a drag is active, and raises
 * events when a drag starts, is released or is cancelled. OnDragStarted fixes the plane and starts
 * a per-frame coroutine; release or cancel clear the shared flag so that loop ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public sealed class DraggableObject : MonoBehaviour
{
    public event Action OnDrag;
    public event Action OnDragRelease;
    public event Action OnDragCancel;

    Transform m_Transform;

    bool m_Dragging;
    /// <summary>
    /// Set at drag start through the object's position with an upward normal, so height stays
    /// fixed: starting at y = 2, the object slides along y = 2.
    /// </summary>
    Plane m_DragPlane;

    void Awake()
    {
        // Cache transform
        this.m_Transform = this.transform;
    }

    IEnumerator DoDrag()
    {
        while (this.m_Dragging)
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            var distance = 0.0f;
            // Raycast fails if the ray is parallel to the plane or the plane lies behind the
            // camera; the object then stays put that frame.
            if (this.m_DragPlane.Raycast(ray, out distance))
            {
                this.m_Transform.position = ray.GetPoint(distance);
            }

            yield return null;
        }
    }

    public void OnDragStarted()
    {
        // Ignoring a repeat start keeps a second coroutine from also writing the position.
        if (this.m_Dragging)
        {
            return;
        }

        this.m_Dragging = true;

        this.m_DragPlane = new Plane(Vector3.up, this.m_Transform.position);

        if (this.OnDrag != null)
        {
            this.OnDrag();
        }

        this.StartCoroutine(this.DoDrag());
    }

    public void OnDragReleased()
    {
        if (!this.m_Dragging)
        {
            return;
        }

        this.m_Dragging = false;

        if (this.OnDragRelease != null)
        {
            this.OnDragRelease();
        }
    }

    public void OnDragCancelled()
    {
        if (!this.m_Dragging)
        {
            return;
        }

        this.m_Dragging = false;

        if (this.OnDragCancel != null)
        {
            this.OnDragCancel();
        }
    }

    void OnDisable()
    {
        // An active drag ends as a cancel, so OnDragCancel listeners still hear that it ended.
        if (this.m_Dragging)
        {
            this.OnDragCancelled();
        }

        this.StopAllCoroutines();
    }
}
