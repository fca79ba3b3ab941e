/*
 * Builds a paged, scrolling leaderboard of the player's allies, sorted by rank and then by name,
 * and raises AllySelectedEvent when an entry is clicked. Awake creates the ScrollingPagesList, and
 * each Refresh clears it and fills it again. Refresh does nothing while the player has no data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AllyLeaderboardList : MonoBehaviour
{
	[SerializeField]
	GameObject m_ListItemPrefab;

	[SerializeField]
	ElementPage m_PagePrefab;

	[SerializeField]
	UIDraggablePanel m_DraggablePanel;

	[SerializeField]
	GameObject m_Grid;

	[SerializeField]
	PageIndicator m_PageIndicator;

	ScrollingPagesList m_ScrollingList;

	public event Action<Ally> AllySelectedEvent;

	void Awake()
	{
		m_ScrollingList = new ScrollingPagesList(m_Grid, m_PagePrefab, m_DraggablePanel, m_PageIndicator);
	}

	public void Refresh()
	{
		if (Player.Get().Data == null)
		{
			return;
		}

		m_ScrollingList.Clear(true);

		// Sorting a copy leaves the order of the player's own Allies list unchanged.
		List<Ally> currentAllies = new List<Ally>(Player.Get().Allies.Count);
		for (int i = 0; i < Player.Get().Allies.Count; ++i)
		{
			currentAllies.Add(Player.Get().Allies[i]);
		}
		currentAllies.Sort(SortAllies);

		for (int i = 0, count = currentAllies.Count; i < count; ++i)
		{
			Ally ally = currentAllies[i];

			GameObject createdItem;
			m_ScrollingList.Add(m_ListItemPrefab, out createdItem);

			AllySlot slot = createdItem.GetComponentInChildren<AllySlot>();
			slot.SetAlly(ally);

			GameObject button = slot.AllyCollider;
			if (button != null)
			{
				// The delegate captures the ally local to this iteration, so each button reports
				// its own ally.
				UIEventListener.Get(button).onClick += delegate(GameObject a_Button)
				{
					if (AllySelectedEvent != null)
					{
						AllySelectedEvent(ally);
					}
				};
			}
		}

		m_ScrollingList.Reposition();
	}

	/// <summary>
	/// Higher rank sorts first: with a left rank of 5 and a right rank of 3, the result is 3 - 5 =
	/// -2, so left comes before right. Equal ranks fall back to a case-insensitive comparison of
	/// names.
	/// </summary>
	private int SortAllies(Ally a_Left, Ally a_Right)
	{
		return a_Right.Rank != a_Left.Rank ? a_Right.Rank - a_Left.Rank : string.Compare(a_Left.Name, a_Right.Name, true);
	}
}
