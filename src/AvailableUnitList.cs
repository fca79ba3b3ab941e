/*
 * Shows a set of units as clickable items spread over per-class tabbed grids, each grid paged by
 * its own ScrollingPagesList created in Awake. RecreateGrid clears the old items, then filters and
 * sorts the given units. It places each unit in the grid of its class and applies the availability
 * predicate to enable or disable the buttons. Clicks are turned back into indices of the caller's
 * unsorted list and raised through UnitSelectedEvent, while the optional ad shop item raises
 * AdGachaClickedEvent. Awake must run before RecreateGrid, since items are added to the lists it
 * creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AvailableUnitList : UITabControl
{
  /// <summary>
  /// Returns true for units that should appear in the grid; units it rejects get no item at all.
  /// </summary>
  public delegate bool ShowFilterDelegate(AvailableUnit a_Unit);

  [SerializeField] private PageIndicator m_PageIndicator = null;
  /// <summary>
  /// One grid per unit class. A unit's class index and the active tab index both select an entry
  /// through the parallel m_ScrollingLists, so the order must match the tabs.
  /// </summary>
  [SerializeField] private UnityEngine.GameObject[] m_UnitGrids = null;
  [SerializeField] private UILabel m_NumUnits = null;
  [SerializeField] private ElementPage m_PagePrefab = null;
  [SerializeField] private UnityEngine.GameObject m_ListItemPrefab = null;
  [SerializeField] private UnityEngine.GameObject m_AdGachaPrefab = null;

  /// <summary>
  /// Units currently shown, after filtering and sorting. Position i pairs with m_UnitInfos[i]
  /// because RecreateGrid fills both in the same loop.
  /// </summary>
  private List<AvailableUnit> m_SortedUnits = new List<AvailableUnit>();
  private List<UnitInfo> m_UnitInfos = null;
  private UnitAvailabilityState.AvailableDelegate m_UnitAvailableFunc = null;
  private ShowFilterDelegate m_UnitShowFilterFunc = null;
  private ScrollingPagesList[] m_ScrollingLists = null;
  private System.Comparison<AvailableUnit> m_Comparison = null;

  public event Action<int> UnitSelectedEvent;
  public event Action AdGachaClickedEvent;

  public System.Comparison<AvailableUnit> Comparison
  {
    set { m_Comparison = value; }
  }

  public UnitAvailabilityState.AvailableDelegate UnitAvailableFunction
  {
    get { return m_UnitAvailableFunc; }
    set
    {
      m_UnitAvailableFunc = value;
      // Re-evaluates the existing items at once, so changing the predicate after the grid is built
      // updates its buttons without a rebuild.
      UpdateEnabledButtons();
    }
  }

  public ShowFilterDelegate UnitShowFilterFunction
  {
    set { m_UnitShowFilterFunc = value; }
  }

  /// <summary>
  /// Applies the availability predicate to each shown unit. With no predicate every unit counts as
  /// AVAILABLE with a null reason. Only NOT_AVAILABLE disables the button; USED_IN_BASE_AVAILABLE
  /// items stay clickable but show their state.
  /// </summary>
  private void UpdateEnabledButtons()
  {
    for (int i = 0; i < m_SortedUnits.Count; ++i)
    {
      UnitInfo unitInfo = m_UnitInfos[i];
      UnitAvailabilityState unitAvailabilityState = unitInfo.GetComponent<UnitAvailabilityState>();

      string unavailableReason = null;

      var unitAvailable = UnitAvailabilityState.EState.AVAILABLE;
      if (m_UnitAvailableFunc != null)
      {
        unitAvailable = m_UnitAvailableFunc(m_SortedUnits[i], out unavailableReason);
      }
      
      if (unitAvailabilityState != null)
      {
        unitAvailabilityState.SetState(unitAvailable, unavailableReason);
      }

      UICommon.SetButtonEnabled(unitInfo.GetButton(), unitAvailable != UnitAvailabilityState.EState.NOT_AVAILABLE);
    }
  }

  protected override void Awake()
  {
    base.Awake();

    int gridCount = m_UnitGrids.Length;
    m_ScrollingLists = new ScrollingPagesList[gridCount];

    UIDraggablePanel draggablePanel = GetComponentInChildren<UIDraggablePanel>();

    for (int i = 0; i < gridCount; i++)
    {
      // Each grid gets its own paged list, and all of them share the one draggable panel and page
      // indicator found under this object.
      m_ScrollingLists[i] = new ScrollingPagesList(m_UnitGrids[i], m_PagePrefab, draggablePanel, m_PageIndicator);
    }
  }

  public void RecreateGrid(List<AvailableUnit> a_AvailableUnits, bool a_ShowShopIcons, bool a_ShowSellInfo)
  {
    if (m_NumUnits != null)
    {
      // The count shown is of all units passed in, before the show filter removes any.
      m_NumUnits.localize.ReplacekeyWithString("Replace_NumUnits", a_AvailableUnits.Count.ToString());
      m_NumUnits.localize.ReplacekeyWithString("Replace_NumUnitSlots", GameData.GameValues.MaxPlayerUnits.ToString());
    }

    ClearGrid(true);

    foreach (UnityEngine.GameObject grid in m_UnitGrids)
    {
      grid.SetActive(true);
    }

    // The ad shop item is added before any unit, so it is the first entry of every class list.
    if (a_ShowShopIcons)
    {
      for (int i = 0; i < m_ScrollingLists.Length; i++)
      {
        UnityEngine.GameObject unitObject = null;
        m_ScrollingLists[i].Add(m_AdGachaPrefab, out unitObject);
        // The first collider found, inactive ones included, is the one that receives the click.
        UnityEngine.Collider collider = unitObject.GetComponentsInChildren<UnityEngine.Collider>(true)[0];

        UIEventListener.Get(collider.gameObject).onClick += OnAdGachaClicked;
      }
    }

    if (m_UnitShowFilterFunc != null)
    {
      foreach (AvailableUnit unit in a_AvailableUnits)
      {
        if (m_UnitShowFilterFunc(unit))
        {
          m_SortedUnits.Add(unit);
        }
      }
    }
    else
    {
      m_SortedUnits.AddRange(a_AvailableUnits);
    }

    // Without a comparison the filtered units keep the caller's order.
    if (m_Comparison != null)
    {
      m_SortedUnits.Sort(m_Comparison);
    }

    int numUnits = m_SortedUnits.Count;
    if (m_UnitInfos == null)
    {
      m_UnitInfos = new List<UnitInfo>(numUnits);
    }

    for (int i = 0; i < numUnits; i++)
    {
      // The unit's class index picks its tab list, so it must lie within the range of
      // m_ScrollingLists.
      int classIndex = m_SortedUnits[i].m_UnitDefinition.m_Class.m_ClassIndex;
      UnityEngine.GameObject unitObject = null;
      m_ScrollingLists[classIndex].Add(m_ListItemPrefab, out unitObject);
      UnitInfo unitInfo = unitObject.GetComponentsInChildren<UnitInfo>(true)[0];
      unitInfo.SetUnitInfoNodes(true, true, a_ShowSellInfo, false, true);
      unitInfo.SetUnit(m_SortedUnits[i]);
      if (a_ShowSellInfo) { unitInfo.UnitSellInfo.SetSellPrice(m_SortedUnits[i].SellValue, false); }

      UnityEngine.GameObject button = unitInfo.GetButton();

      m_UnitInfos.Add(unitInfo);
      // Copying i gives each handler its own index; a for-loop variable is shared by all closures
      // and would end at numUnits.
      int sortedIndex = i;
      UIEventListener.Get(button).onClick += delegate (UnityEngine.GameObject a_Button)
      {
        // Maps the sorted position back to the unit's index in the caller's list, so listeners can
        // index their own list. Example: input [A, B] sorted to [B, A]; clicking the first item
        // reports 1.
        int selectedUnitIndex = a_AvailableUnits.IndexOf(m_SortedUnits[sortedIndex]);
        UnitSelected(selectedUnitIndex);
      };
    }

    foreach (ScrollingPagesList pagesList in m_ScrollingLists)
    {
      // A list with no items still gets one empty page, so GoToPage(0) has a target.
      if (pagesList.NumPages == 0)
      {
        pagesList.AddNewPage();
      }

      pagesList.GoToPage(0);
    }
    // Runs after every item exists, so m_UnitInfos covers all shown units.
    UpdateEnabledButtons();

    foreach (UnityEngine.GameObject grid in m_UnitGrids)
    {
      grid.GetComponent<UIGrid>().Reposition();
    }
    
    // Re-selects the tab that was active before the rebuild, since every grid was set active
    // above.
    SwitchTab(ActiveTab);
  }

  public void ActivateLastSelectedTab()
  {
    SwitchTab(ActiveTab);
  }

  protected override void OnTabChanged(int a_NewTabIndex, int a_OldTabIndex)
  {
    // Reposition runs on every switch; the jump back to page 0 happens only when the tab actually
    // changes and has pages.
    m_ScrollingLists[a_NewTabIndex].Reposition();

    if (a_OldTabIndex != a_NewTabIndex && m_ScrollingLists[a_NewTabIndex].NumPages > 0)
    {
      m_ScrollingLists[a_NewTabIndex].GoToPage(0);
    }
  }

  public void ClearGrid()
  {
    ClearGrid(false);
  }

  /// <summary>
  /// Empties both parallel lists and every paged list. The public overload passes false and
  /// RecreateGrid passes true. The null check covers calls before Awake has built the lists.
  /// </summary>
  private void ClearGrid(bool a_Reparent)
  {
    m_SortedUnits.Clear();

    if (m_UnitInfos != null)
    {
      m_UnitInfos.Clear();
    }

    if (m_ScrollingLists != null)
    {
      foreach (ScrollingPagesList pagesList in m_ScrollingLists)
      {
        pagesList.Clear(a_Reparent);
      }
    }
  }

  private void UnitSelected(int a_UnitIndex)
  {
    if (UnitSelectedEvent != null)
    {
      UnitSelectedEvent(a_UnitIndex);
    }
  }

  private void OnAdGachaClicked(UnityEngine.GameObject a_Button)
  {
    if (AdGachaClickedEvent != null)
    {
      AdGachaClickedEvent();
    }
  }
}
