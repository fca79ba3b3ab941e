using UnityEngine;

/// <summary>
/// One page of a paged list: holds up to m_Capacity elements in its own grid.
/// </summary>
public class ElementPage : MonoBehaviour
{
	[SerializeField]
	private int m_Capacity = 1;

	[SerializeField]
	private UIGrid m_Grid;

	private int m_NumElements;

	public bool IsFull
	{
		get { return m_NumElements >= m_Capacity; }
	}

	/// <summary>Adds an instance of a_Prefab to the page's grid and returns it.</summary>
	public GameObject AddElement(GameObject a_Prefab)
	{
		GameObject element = NGUITools.AddChild(m_Grid.gameObject, a_Prefab);
		++m_NumElements;
		m_Grid.Reposition();
		return element;
	}
}
