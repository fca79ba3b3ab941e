// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>
/// A scrolled panel: its content scrolls by moving this object. Without input nothing drags it here; it keeps
/// the position it started at, which ResetPosition goes back to.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
	private bool m_HasStart;
	private Vector3 m_StartPosition;

	private void Awake()
	{
		RecordStart();
	}

	/// <summary>Scrolls the content back to where it started.</summary>
	public void ResetPosition()
	{
		RecordStart();
		transform.localPosition = m_StartPosition;
	}

	/// <summary>The local position at which the view is not scrolled.</summary>
	internal Vector3 StartPosition
	{
		get
		{
			RecordStart();
			return m_StartPosition;
		}
	}

	private void RecordStart()
	{
		if (!m_HasStart)
		{
			m_HasStart = true;
			m_StartPosition = transform.localPosition;
		}
	}
}
