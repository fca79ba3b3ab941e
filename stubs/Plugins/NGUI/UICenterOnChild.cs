// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scrolls the UIDraggablePanel above it so that one of its own children sits where the panel's view is
/// centred (the panel's unscrolled position), at once or with a spring that raises onFinished when it settles.
/// Children count in the grid's order (by name).
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	/// <summary>Raised when a spring (not an instant move) has reached its child.</summary>
	public OnFinished onFinished;

	[SerializeField] private float m_SpringStrength = 8f;

	private int m_CenteredObjectIndex;
	private bool m_Springing;
	private Vector3 m_Target;
	private UIDraggablePanel m_Drag;

	/// <summary>Index of the child last centred on.</summary>
	public int CenteredObjectIndex
	{
		get { return m_CenteredObjectIndex; }
	}

	/// <summary>Centres on the child nearest the view's centre.</summary>
	public void RecenterOnClosestElement(bool a_Instant)
	{
		if (!FindPanel())
		{
			return;
		}
		List<Transform> children = UIGrid.GetOrderedChildren(transform);
		Vector3 center = ViewCenter();
		int closest = -1;
		float min = float.MaxValue;
		for (int i = 0; i < children.Count; i++)
		{
			float sqrDist = (children[i].position - center).sqrMagnitude;
			if (sqrDist < min)
			{
				min = sqrDist;
				closest = i;
			}
		}
		if (closest >= 0)
		{
			CenterOn(children[closest], closest, a_Instant);
		}
	}

	/// <summary>Centres on the child at a_Index (out of range does nothing).</summary>
	public void RecenterOnElement(bool a_Instant, int a_Index)
	{
		if (!FindPanel())
		{
			return;
		}
		List<Transform> children = UIGrid.GetOrderedChildren(transform);
		if (a_Index >= 0 && a_Index < children.Count)
		{
			CenterOn(children[a_Index], a_Index, a_Instant);
		}
	}

	private bool FindPanel()
	{
		if (m_Drag == null)
		{
			m_Drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		}
		return m_Drag != null;
	}

	/// <summary>World position that the view centres on: the panel's origin when unscrolled.</summary>
	private Vector3 ViewCenter()
	{
		Transform dt = m_Drag.transform;
		return dt.parent != null ? dt.parent.TransformPoint(m_Drag.StartPosition) : m_Drag.StartPosition;
	}

	private void CenterOn(Transform a_Child, int a_Index, bool a_Instant)
	{
		m_CenteredObjectIndex = a_Index;
		Transform dt = m_Drag.transform;
		// As NGUI does, the offset in the panel's own space moves its local position.
		Vector3 offset = dt.InverseTransformPoint(a_Child.position) - dt.InverseTransformPoint(ViewCenter());
		m_Target = dt.localPosition - offset;
		if (a_Instant)
		{
			m_Springing = false;
			dt.localPosition = m_Target;
		}
		else
		{
			m_Springing = true;
		}
	}

	private void Update()
	{
		if (!m_Springing || m_Drag == null)
		{
			return;
		}
		Transform dt = m_Drag.transform;
		float step = 1f - (float)System.Math.Exp(-m_SpringStrength * Time.deltaTime);
		Vector3 pos = dt.localPosition + (m_Target - dt.localPosition) * step;
		if ((pos - m_Target).magnitude < 0.001f)
		{
			pos = m_Target;
			m_Springing = false;
		}
		dt.localPosition = pos;
		if (!m_Springing && onFinished != null)
		{
			onFinished();
		}
	}
}
