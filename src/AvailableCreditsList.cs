using UnityEngine;

/*
 * Simple component that shows a list of actions the player can peform to earn more credits.
 * This replaced an abstract class that had very similar functionality, but too much inheritance.
 */
public sealed class AvailableCreditsList : MonoBehaviour
{
	// Initialisation stuff

	// Grid for the credits list
	[SerializeField]
	private UIGrid m_CreditsList;

	// Page indicator for the credits list
	[SerializeField]
	private PageIndicator m_PageIndicator;

	// Prefab for the list pages
	[SerializeField]
	private ElementPage m_CreditsPagePrefab;

	// Prefab for the individual panels
	[SerializeField]
	private GameObject m_CreditsItemPrefab;

	private ScrollingPagesList m_ScrollingPagesList;

	private void Awake()
	{
		UIDraggablePanel panel = GetComponentInChildren<UIDraggablePanel>();
		m_ScrollingPagesList = new ScrollingPagesList(m_CreditsList.gameObject, m_CreditsPagePrefab, panel, m_PageIndicator);
	}

	private void OnEnable()
	{
		RecreateGridCredits();
	}

	// Creates the list panels
	private void RecreateGridCredits()
	{
		// Clearing with reparenting first means re-enabling never stacks duplicate items.
		ClearGrid(true);

		// Create the credit panels from the scriptable object
		var creditBlockDefinitions = GameData.CreditsBlocks;
		for (int i = 0; i < creditBlockDefinitions.Count; ++i)
		{
			GameObject newListItem;
			m_ScrollingPagesList.Add(m_CreditsItemPrefab, out newListItem, false);
			// Each credits item prefab must have a UILabel child, or this line throws.
			UILabel label = newListItem.GetComponentInChildren<UILabel>();
			label.localize.ReplacekeyWithKey("Replace_CreditsBlock", creditBlockDefinitions[i].m_LocalisedCreditsBlock);
		}

		// Items are added without repositioning, so the layout is worked out once after the loop.
		m_ScrollingPagesList.Reposition();
	}

	private void ClearGrid(bool a_Reparent)
	{
		if ( m_ScrollingPagesList != null )
			m_ScrollingPagesList.Clear(a_Reparent);
	}

	private void OnDisable()
	{
		// Items are removed without reparenting when disabled; OnEnable rebuilds them from
		// GameData.
		ClearGrid(false);
	}
}
