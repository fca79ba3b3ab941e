/*
 * Base for NGUI grids that are rebuilt on demand. Refresh destroys the tracked children, lets the
 * subclass's PopulateGrid add new ones through AddItem, and then repositions the UIGrid. Disabling
 * the object also destroys the items, so the grid stays empty until the next Refresh.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class GridItemList : MonoBehaviour
{	
	void Awake()
	{
		m_GameObject = gameObject;
		m_UIGrid = m_GameObject.GetComponent<UIGrid>();
		m_Items = new List<GameObject>();
	}

	public void Refresh()
	{
		RecreateGrid();
	}

	protected abstract void PopulateGrid();

	/// <summary>
	/// Adds the prefab as a child and records it for clearing. The click goes to the first UIButton
	/// in the children, or to the first UIButtonSound if there is none; a null callback or neither
	/// component means no handler.
	/// </summary>
	protected GameObject AddItem(GameObject a_ItemPrefab, UIEventListener.VoidDelegate a_OnClick)
	{
		GameObject l_Item = NGUITools.AddChild(m_GameObject, a_ItemPrefab);
		m_Items.Add(l_Item);
        if (a_OnClick != null) {
            UIButton l_Button = l_Item.GetComponentInChildren<UIButton>();
            if (l_Button != null) {
                UIEventListener.Get(l_Button.gameObject).onClick += a_OnClick;
            }
            else {
                UIButtonSound l_ButtonSound = l_Item.GetComponentInChildren<UIButtonSound>();
                if (l_ButtonSound != null) {
                    UIEventListener.Get(l_ButtonSound.gameObject).onClick += a_OnClick;
                }
            }
        }
		return l_Item;
	}

	void RecreateGrid()
	{
		// Without a UIGrid on this object, Refresh does nothing.
		if(m_UIGrid != null)
		{
			ClearGrid();
			PopulateGrid();
			m_UIGrid.Reposition(false);
		}
	}
	
	void ClearGrid()
	{
		if(m_Items != null)
		{
			for(int i = 0; i < m_Items.Count; i++)
			{
				if(m_Items[i] != null)
				{
					Destroy(m_Items[i]);
				}
			}
		}
		// Clearing the list means ClearGrid run twice won't Destroy the same item again.
		m_Items.Clear();
	}

	void OnDisable()
	{
		ClearGrid();
	}

	#region Members

	private UIGrid				m_UIGrid;
	private GameObject			m_GameObject;
	private List<GameObject>	m_Items;

	#endregion
}
