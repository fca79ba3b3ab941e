/*
 * Builds a paged, scrollable list with one item per opponent and raises OpponentSelectedEvent with
 * that opponent when its item is clicked. Assigning OpponentsList rebuilds the list at once, and
 * disabling the object clears it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public sealed class OpponentList : MonoBehaviour
{
	[SerializeField]
	private UIGrid m_OpponentList;
	
	[SerializeField]
	private PageIndicator m_PageIndicator;
	
	[SerializeField]
	private ElementPage m_OpponentPagePrefab;
	
	[SerializeField]
	private GameObject m_OpponentListItemPrefab;
	
	private ScrollingPagesList m_ScrollingPagesList;
	private List<Opponent> m_OpponentsList;
	
	public event Action<Opponent> OpponentSelectedEvent;
	
	public List<Opponent> OpponentsList
	{
		set
		{
			m_OpponentsList = value;
			// A null or empty list still clears the grid, so assigning null empties the display.
			this.RecreateGridOpponents();
		}
	}
	
	private void Awake()
	{
		UIDraggablePanel panel = base.GetComponentInChildren<UIDraggablePanel>();

		// Created here, so OpponentsList must not be set before Awake has run, because
		// RecreateGridOpponents uses this object.
		m_ScrollingPagesList = new ScrollingPagesList(this.m_OpponentList.gameObject, m_OpponentPagePrefab, panel, m_PageIndicator);
	}
	
	/// <summary>
	/// Rebuilds the grid with one selectable item for each opponent in the current list.
	/// </summary>
	public void RecreateGridOpponents()
	{
		this.ClearGrid(true);
		
		if (m_OpponentsList != null && m_OpponentsList.Count > 0)
		{
			for (int index = 0; index < this.m_OpponentsList.Count; ++index)
			{
				Opponent opponent = this.m_OpponentsList[index];

				GameObject parent = this.m_OpponentList.gameObject;
				
				if (parent != null)
				{
					GameObject opponentItemObject = null;
					
					m_ScrollingPagesList.Add(this.m_OpponentListItemPrefab, out opponentItemObject, false);
					
					OpponentInfo opponentInfo = opponentItemObject.GetComponentInChildren<OpponentInfo>();
					opponentInfo.SetOpponent(opponent);
					
					// The first collider found under the new item acts as its button.
					GameObject colliderButtonObject = opponentItemObject.GetComponentInChildren<Collider>().gameObject;
					
					UIEventListener eventButtonListener = UIEventListener.Get(colliderButtonObject);
					// opponent is a fresh local on each iteration, so each click handler raises
					// the event with its own opponent.
					eventButtonListener.onClick += (GameObject a_Button) =>
					{
						if (this.OpponentSelectedEvent != null)
						{
							this.OpponentSelectedEvent(opponent);
						}
					};
				}
				else
				{
					Debug.LogError("No valid parent for mission definition list item!", this);
				}
			}
		}
		
		m_ScrollingPagesList.Reposition();
	}
	
	private void ClearGrid(bool a_Reparent)
	{
		if (m_ScrollingPagesList != null)
		{
			m_ScrollingPagesList.Clear(a_Reparent);
		}
	}
	
	private void OnDisable()
	{
		// Clears without reparenting on disable, while a rebuild clears with reparenting.
		this.ClearGrid(false);
	}
}
