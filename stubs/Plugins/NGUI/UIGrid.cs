// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lays out its active children in cells, in order of their names: along a row (or column) of maxPerLine cells,
/// then the next one below (or to the right).
/// </summary>
public class UIGrid : MonoBehaviour
{
	private enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	[SerializeField] private Arrangement m_Arrangement = Arrangement.Horizontal;
	/// <summary>Cells per row (or column); 0 puts all in one.</summary>
	[SerializeField] private int m_MaxPerLine;
	[SerializeField] private float m_CellWidth = 200f;
	[SerializeField] private float m_CellHeight = 200f;

	private bool m_Started;
	private bool m_RepositionNow;

	private void Start()
	{
		m_Started = true;
		Reposition();
	}

	private void Update()
	{
		if (m_RepositionNow)
		{
			m_RepositionNow = false;
			Reposition();
		}
	}

	/// <summary>Lays the children out; before the grid's Start it waits for Start, as NGUI does.</summary>
	public void Reposition()
	{
		Reposition(false);
	}

	/// <summary>Lays the children out; a_Immediate lays them out at once even before the grid's Start.</summary>
	public void Reposition(bool a_Immediate)
	{
		if (!m_Started && !a_Immediate)
		{
			m_RepositionNow = true;
			return;
		}
		int x = 0;
		int y = 0;
		foreach (Transform t in GetOrderedChildren(transform))
		{
			float depth = t.localPosition.z;
			t.localPosition = (m_Arrangement == Arrangement.Horizontal)
				? new Vector3(m_CellWidth * x, -m_CellHeight * y, depth)
				: new Vector3(m_CellWidth * y, -m_CellHeight * x, depth);
			if (++x >= m_MaxPerLine && m_MaxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}

	/// <summary>The active children of a_Parent in name order (ties keep their sibling order).</summary>
	internal static List<Transform> GetOrderedChildren(Transform a_Parent)
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < a_Parent.childCount; i++)
		{
			Transform child = a_Parent.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		return children.OrderBy(c => c.name, System.StringComparer.Ordinal).ToList();
	}
}
