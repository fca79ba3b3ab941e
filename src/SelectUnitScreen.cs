/*
 * Lets the player pick one unit from an array and reports the chosen unit's slot ID.
 * OpenSelectUnitScreen stores the units, callbacks, predicate, filter and sort order, and picks
 * the opening tab. The grid itself is built in OnShown, and only when the non-null units or the
 * show flags changed since the last build. A click goes through the confirmation callback and then
 * the chosen callback. The screen then returns to the previous one and drops its callbacks and
 * cached list, so the next opening rebuilds.
 */
using System;
using System.Collections.Generic;

public class SelectUnitScreen : ScreenBase
{
  public enum ESortingType
  {
    DescendingRarityAndLevel = 0,
    AscendingRarityAndLevel = 1,
  }

  /// <summary>
  /// Shop category opened when the ad shop item is clicked.
  /// </summary>
  [UnityEngine.SerializeField] private int m_AdShopCategoryDestination = 0;

  private Action<Action, AvailableUnit> m_ConfirmationCallback;
  private Action<int> m_UnitChosenCallback;
  private AvailableUnitList m_UnitList;
  private List<AvailableUnit> m_AvailableUnitsLocal;
  private AvailableUnit[] m_AvailableUnitsSource;

  /// <summary>
  /// Indexed by ESortingType values, so the array order must follow the enum: 0 descending, 1
  /// ascending.
  /// </summary>
  private static readonly System.Comparison<AvailableUnit>[] m_ComparisonFunctions = 
  {
    SortingDescending,
    SortingAscending
  };

  private bool m_ShowSellInfo;
  private bool m_ShowParametersChanged;
  private bool m_ShowShopIcons = true;

  public void OpenSelectUnitScreen(AvailableUnit[] a_AvailableUnits, int a_InitialUnitSlotID, Action<int> a_UnitChosenAction,
    UnitAvailabilityState.AvailableDelegate a_AvailablePredicate,
    string a_LocalisedButtonLabel, ESortingType a_SortingType = ESortingType.DescendingRarityAndLevel, 
    Action<Action, AvailableUnit> a_ConfirmationCallback = null, bool a_ShowShopIcons = true, bool a_ShowSellInfo = false,
    AvailableUnitList.ShowFilterDelegate a_ShowFilterDelegate = null)
  {
    // Compared against the previous opening's flags so OnShown also rebuilds when only the display
    // options changed.
    m_ShowParametersChanged = m_ShowSellInfo != a_ShowSellInfo || m_ShowShopIcons != a_ShowShopIcons;

    m_ShowShopIcons = a_ShowShopIcons;
    m_ShowSellInfo = a_ShowSellInfo;
    m_AvailableUnitsSource = a_AvailableUnits;
    // Without a confirmation step, the default runs the confirm action straight away.
    m_ConfirmationCallback = a_ConfirmationCallback ?? DefaultConfirmation;
    m_UnitChosenCallback = a_UnitChosenAction;
    m_UnitList.UnitAvailableFunction = a_AvailablePredicate;
    m_UnitList.UnitShowFilterFunction = a_ShowFilterDelegate;
    m_UnitList.Comparison = m_ComparisonFunctions[(int)a_SortingType];

    // The initial slot ID is used as a position in the array. When it points at a unit, that
    // unit's class tab opens; otherwise the default tab does.
    if (a_InitialUnitSlotID >= 0 && a_InitialUnitSlotID < a_AvailableUnits.Length
      && a_AvailableUnits[a_InitialUnitSlotID] != null)
    {
      SelectTabForClassOfUnit(a_AvailableUnits[a_InitialUnitSlotID]);
    }
    else
    {
      m_UnitList.SwitchToDefaultTab();
    }
  }

  private void SelectTabForClassOfUnit(AvailableUnit a_Unit)
  {
    m_UnitList.SwitchTab(a_Unit.m_UnitDefinition.m_Class.m_ClassIndex);
  }

  protected override void Awake()
  {
    base.Awake();

    m_AvailableUnitsLocal = null;
    m_UnitList = GetComponentInChildren<AvailableUnitList>();
    m_UnitList.UnitSelectedEvent += UnitSelected;
    m_UnitList.AdGachaClickedEvent += AdGachaClicked;
  }

  protected override void OnShown()
  {
    // A null local copy means no grid was built yet or it was reset, which forces a rebuild.
    bool unitArrayChanged = m_AvailableUnitsLocal == null || (!AreNonNullEqual(m_AvailableUnitsSource, m_AvailableUnitsLocal));
    if (unitArrayChanged || m_ShowParametersChanged)
    {
      m_ShowParametersChanged = false;

      if (unitArrayChanged)
      {
        // A new copy is made only when the units differ; a change to the flags alone rebuilds from
        // the existing copy.
        m_AvailableUnitsLocal = CopyNonNullToList(m_AvailableUnitsSource);
      }

      m_UnitList.RecreateGrid(m_AvailableUnitsLocal, m_ShowShopIcons, m_ShowSellInfo);
    }
    else
    {
      // Nothing changed, so the existing items are kept and only the last tab is shown again.
      m_UnitList.ActivateLastSelectedTab();
    }
  }

  private List<AvailableUnit> CopyNonNullToList(AvailableUnit[] a_AvailableUnits)
  {
    List<AvailableUnit> availableUnits = new List<AvailableUnit>();
    foreach (AvailableUnit unit in a_AvailableUnits)
    {
      if (unit != null)
      {
        availableUnits.Add(unit);
      }
    }

    return availableUnits;
  }

  /// <summary>
  /// Checks that the array's non-null entries match the list in order, compared with !=. Example:
  /// [A, null, B] against [A, B] gives true; against [A] it gives false, because at B the counter i
  /// equals the list count.
  /// </summary>
  private bool AreNonNullEqual(AvailableUnit[] a_Array, List<AvailableUnit> a_List)
  {
    int i = 0;
    foreach (AvailableUnit unit in a_Array)
    {
      if (unit != null)
      {
        if (i >= a_List.Count || a_List[i] != unit)
        {
          return false;
        }

        ++i;
      }
    }

    return i == a_List.Count;
  }

  private void UnitSelected(int a_UnitIndex)
  {
    // The index comes from AvailableUnitList and refers to m_AvailableUnitsLocal, the list the
    // grid was built from. The confirmation callback receives the unit and a continuation, and the
    // selection completes only if that continuation is invoked.
    m_ConfirmationCallback(() =>
      {
        ConfirmSelectedUnit(m_AvailableUnitsLocal[a_UnitIndex].m_SlotID);
      }
      , m_AvailableUnitsLocal[a_UnitIndex]);
  }

  private void ConfirmSelectedUnit(int a_UnitSlotID)
  {
    if (m_UnitChosenCallback != null)
    {
      m_UnitChosenCallback(a_UnitSlotID);
    }
    // Callbacks are cleared and the list reset after leaving, so a later opening starts fresh and
    // rebuilds the grid.
    OwnerMenu.GoToPreviousScreen();
    m_UnitChosenCallback = null;
    m_ConfirmationCallback = null;
    ResetAvailableUnitList();
  }

  public override void BackPressed()
  {
    OwnerMenu.GoToPreviousScreen();
    m_UnitChosenCallback = null;
    m_ConfirmationCallback = null;
    ResetAvailableUnitList();
  }

  private void ResetAvailableUnitList()
  {
    m_AvailableUnitsLocal = null;
    m_UnitList.ClearGrid();
  }

  private void AdGachaClicked()
  {
    ShopScreen shopScreen = OwnerMenu.GetScreen<ShopScreen>();
    // The current availability predicate is passed on to the shop screen.
    shopScreen.OpenShopScreen(AnalyticsPurchaseFunnel.ESource.Unit_Select, m_AdShopCategoryDestination, m_UnitList.UnitAvailableFunction, false);
    OwnerMenu.GoToScreen(shopScreen);
  }

  private void DefaultConfirmation(Action a_Confirmed, AvailableUnit a_Unit)
  {
    a_Confirmed();
  }

  /// <summary>
  /// Orders by rarity, then level, then unit ID, each ascending. Example: rarities 3 and 5 give -2,
  /// so the rarity-3 unit sorts first.
  /// </summary>
  private static int SortingAscending(AvailableUnit a_Left, AvailableUnit a_Right)
  {
    if (a_Left.Rarity != a_Right.Rarity)
    {
      return a_Left.Rarity - a_Right.Rarity;
    }
    else if (a_Left.Level != a_Right.Level)
    {
      return a_Left.Level - a_Right.Level;
    }

    return a_Left.m_UnitDefinition.m_UnitID - a_Right.m_UnitDefinition.m_UnitID;
  }

  /// <summary>
  /// Swapping the arguments reverses every key, putting the highest rarity and level first.
  /// </summary>
  private static int SortingDescending(AvailableUnit a_Left, AvailableUnit a_Right)
  {
    return SortingAscending(a_Right, a_Left);
  }
}
