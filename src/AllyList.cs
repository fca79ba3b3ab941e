/*
 * Fills a paged scrolling list with one AllySlot for each ally in an externally supplied
 * SourceList, keeping that list's order, and raises AllySelectedEvent with the ally that was
 * clicked. SourceList can only be written and must be set before Refresh. A null list yields an
 * empty list that is still repositioned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AllyList : MonoBehaviour
{
	[SerializeField]
	GameObject m_ListItemPrefab;

	[SerializeField]
	ElementPage m_PagePrefab;

	[SerializeField]
	GameObject m_Grid;

	[SerializeField]
	PageIndicator m_PageIndicator;

	[SerializeField]
	UIDraggablePanel m_DraggablePanel;

	List<Ally> m_SourceList;

	public List<Ally> SourceList
	{
		set { m_SourceList = value; }
	}

	ScrollingPagesList m_ScrollingList;

	public event Action<Ally> AllySelectedEvent;

	void Awake()
	{
		m_ScrollingList = new ScrollingPagesList(m_Grid, m_PagePrefab, m_DraggablePanel, m_PageIndicator);
	}

	/// <summary>
	/// This overload leaves interaction enabled for allies that are currently unavailable.
	/// </summary>
	public void Refresh(string a_ButtonLabel)
	{
		Refresh(a_ButtonLabel, false);
	}

	public void Refresh(string a_ButtonLabel, bool a_DisableInteractionWhenUnavailable)
	{
		m_ScrollingList.Clear(true);

		if (m_SourceList != null)
		{
			foreach (Ally ally in m_SourceList)
			{
				// Copying to a local gives each click delegate its own ally instead of a shared
				// loop variable.
				Ally currentAlly = ally;

				GameObject createdItem = null;
				m_ScrollingList.Add(m_ListItemPrefab, out createdItem);

				AllySlot slot = createdItem.GetComponentInChildren<AllySlot>();
				slot.SetAlly(currentAlly, a_DisableInteractionWhenUnavailable);

				// A slot without a collider is still listed but cannot be selected, and an error
				// is logged for each such slot.
				if (slot.AllyCollider)
				{
					UIEventListener.Get(slot.AllyCollider).onClick +=
						delegate(GameObject button)
						{
							if (AllySelectedEvent != null)
							{
								AllySelectedEvent(currentAlly);
							}
						};
				}
				else
				{
					Debug.LogError("AllyList.Refresh(): No button found on the AllySlot!");
				}
			}
		}

		m_ScrollingList.Reposition();
	}
}
