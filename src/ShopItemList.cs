/*
 * Tabbed shop list that sorts items into one paged grid per category and keeps the page indicator
 * and the empty-tab markers matched to the selected tab. Awake builds one ScrollingPagesList per
 * grid. SetItemList either rebuilds every grid or refreshes the existing entries in place,
 * depending on whether the item set or any item's availability changed since the last call. Buy
 * and info clicks on entries go to the callbacks set through SetCallbacks. Disabling the component
 * clears the grids and forgets the items, so a later SetItemList with a list rebuilds.
 */
using System;
using UnityEngine;

public sealed class ShopItemList : UITabControl
{
    [SerializeField]
    private PageIndicator   m_PageIndicator = null;
    [SerializeField]
    private GameObject[]    m_ItemGrids = null;
    [SerializeField]
    private GameObject[]    m_TabSprites = null;
    /// <summary>
    /// The tab index each grid belongs to, by grid index; OnTabChanged searches it to map a tab
    /// back to its grid.
    /// </summary>
    [SerializeField]
    private int[]           m_ItemGridTabMapping = null;
    [SerializeField]
    private ElementPage     m_PagePrefab = null;
    [SerializeField]
    private GameObject      m_ListItemPrefab = null;
    [SerializeField]
    private GameObject[]    m_NoItemsInTabObjects = null;

    /// <summary>
    /// Parallel to m_ItemGrids: list i manages grid i, and items of category i go into list i.
    /// </summary>
    private ScrollingPagesList[]        m_ScrollingLists;
    private Action<ShopItemInfo>        m_ItemBuyButtonClicked = null;
    private Action<ShopItemInfo>        m_ItemInfoButtonClicked = null;
    private GameData.ShopItem[]         m_Items;
    /// <summary>
    /// Time of the last SetItemList call, compared with the next call's time to detect availability
    /// changes.
    /// </summary>
    private DateTime                    m_LastUpdateTime;

    protected override void Awake()
    {
        base.Awake();

        m_Items = null;

        int count = m_ItemGrids.Length;
        m_ScrollingLists = new ScrollingPagesList[count];
        // Every list shares this one panel and page indicator.
        UIDraggablePanel panel = GetComponentInChildren<UIDraggablePanel>();
        for (int i = 0; i < count; ++i)
        {
            m_ScrollingLists[i] = new ScrollingPagesList(m_ItemGrids[i], m_PagePrefab, panel, m_PageIndicator);
        }
    }

    public void SetCallbacks(Action<ShopItemInfo> a_ItemBuyButtonClicked, Action<ShopItemInfo> a_ItemInfoButtonClicked)
    {
        m_ItemBuyButtonClicked = a_ItemBuyButtonClicked;
        m_ItemInfoButtonClicked = a_ItemInfoButtonClicked;
    }

    /// <summary>
    /// Compares element references in order, so the same items reordered count as different and
    /// trigger a rebuild.
    /// </summary>
    private static bool IsArrayEqual(GameData.ShopItem[] a_Array1, GameData.ShopItem[] a_Array2)
    {
        if (a_Array1 == null && a_Array2 == null)
        {
            return true;
        }
        else if (a_Array1 == null || a_Array2 == null)
        {
            return false;
        }
        else if (a_Array1.Length != a_Array2.Length)
        {
            return false;
        }

        for (int i = 0; i < a_Array1.Length; ++i)
        {
            if (a_Array1[i] != a_Array2[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Compares index by index, and runs only after IsArrayEqual found the same items in the same
    /// order; an item available at the old time but not at the new one makes the result false.
    /// </summary>
    private static bool IsAvailabilityEqual(GameData.ShopItem[] a_Array1, DateTime a_Time1, GameData.ShopItem[] a_Array2, DateTime a_Time2)
    {
        for (int i = 0; i < a_Array1.Length; ++i)
        {
            string dummy;

            if (IsAvailable(a_Array1[i], a_Time1, out dummy) != IsAvailable(a_Array2[i], a_Time2, out dummy))
            {
                return false;
            }
        }

        return true;
    }

    private static bool IsAvailable(GameData.ShopItem a_ShopItem, DateTime a_Time, out string a_DiscountText)
    {
        // Coin packs are always available with no discount; any other item is available when
        // GetCost finds a price at that time.
        if (a_ShopItem.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS)
        {
            a_DiscountText = null;
            return true;
        }
        else
        {
            int cost = 0;
            return a_ShopItem.GetCost(a_Time, GameData.ShopItem.ECURRENCYTYPE.None, out cost, out a_DiscountText);
        }
    }

    /// <param name="a_DateTime">Time in UTC to use as the current time.</param>
    public void SetItemList(GameData.ShopItem[] a_ItemList, DateTime a_DateTime)
    {
        // True when the lists differ. The grid is rebuilt only when the item set
        // or some item's availability changed; otherwise the existing entries are refreshed in
        // place, which keeps the scroll position.
        bool itemsChanged = !IsArrayEqual(m_Items, a_ItemList);
        if (itemsChanged || !IsAvailabilityEqual(m_Items, m_LastUpdateTime, a_ItemList, a_DateTime))
        {
            m_Items = a_ItemList;
            m_LastUpdateTime = a_DateTime;
            RecreateGrid(a_DateTime);
        }
        else
        {
            m_LastUpdateTime = a_DateTime;
            // Includes inactive children, so entries on hidden tabs are refreshed as well.
            ShopItemInfo[] shopItems = GetComponentsInChildren<ShopItemInfo>(true);
            foreach(ShopItemInfo shopItemInfo in shopItems)
            {
                shopItemInfo.Refresh(a_DateTime);
            }
        }
    }

    private void RecreateGrid(DateTime a_DateTime)
    {
        // Old entries are detached before being destroyed, so they are not counted in the new
        // layout.
        ClearGrid(true);

        // The tab discount markers are reset and then set again below for each category that has a
        // discounted item.
        for (int i = 0; i < m_TabSprites.Length; ++i)
        {
            m_TabSprites[i].SetActive(false);
        }

        // Grids are activated first because the GetComponentInChildren lookup below skips
        // components on inactive objects.
        foreach(GameObject gridObject in m_ItemGrids)
        {
            gridObject.SetActive(true);
        }

        int count = m_Items.Length;
        for (int itemIndex = 0; itemIndex < count; ++itemIndex)
        {
            GameData.ShopItem item = m_Items[itemIndex];

            string discountText = null;

            if (!IsAvailable(item, a_DateTime, out discountText))
            {
                continue;
            }

            int itemCategory = item.m_Category;

            // Categories are grid indices: with 3 grids, category 2 is placed, category 3 is
            // logged as an error and -1 is skipped without a message.
            if (itemCategory < m_ItemGrids.Length)
            {
                if (itemCategory < 0)
                {
                    continue;   // Don't ever create item if the category is negative
                }

                GameObject newListItem = null;
                // Within a category, items fill pages in the order they appear in m_Items.
                m_ScrollingLists[itemCategory].Add(m_ListItemPrefab, out newListItem);

                ShopItemInfo info = newListItem.GetComponentInChildren<ShopItemInfo>();
                info.SetItem(item, a_DateTime);

                if (!string.IsNullOrEmpty(discountText))
                {
                    SwitchTabSprite(itemCategory);
                }

                GameObject buyButton = info.BuyButton;
                if(buyButton)
                {
                    // Captures this entry's info, so each button reports its own item; the
                    // callback field is read at click time, so SetCallbacks can be called after
                    // the grid is built.
                    UIEventListener.Get(buyButton).onClick += (button) =>
                    {
                        if (m_ItemBuyButtonClicked != null)
                        {
                            m_ItemBuyButtonClicked(info);
                        }
                    };
                }

                GameObject infoButton = info.InfoButton;
                if(infoButton)
                {
                    UIEventListener.Get(infoButton).onClick += (button) =>
                    {
                        if (m_ItemInfoButtonClicked != null)
                        {
                            m_ItemInfoButtonClicked(info);
                        }
                    };
                }
            }
            else
            {
                Debug.LogError(string.Format("Unable to display item with category {0}, only {1} tabs created", itemCategory, m_ItemGrids.Length));
            }
        }

        // Sort our lists, so the new items are properly visible
        foreach(ScrollingPagesList item in m_ScrollingLists)
        {
            // Each list's Reposition also writes its page count into the shared indicator, and the
            // active tab is applied after all of them.
            item.Reposition();
        }

        SwitchTab(ActiveTab);
    }
    
    private void UpdatePageIndicator(int a_ScrollListIndex)
    {
        m_ScrollingLists[a_ScrollListIndex].RefreshPageIndicator();

        // A tab whose list has no pages shows the no-items objects; a list built without a page
        // prefab always has zero pages.
        bool    noItemsInTab = m_ScrollingLists[a_ScrollListIndex].NumPages <= 0;

        foreach(GameObject noItemsInTabObject in m_NoItemsInTabObjects)
        {
            noItemsInTabObject.SetActive(noItemsInTab);
        }
    }

    protected override void OnTabChanged(int a_NewTabIndex, int a_OldTabIndex)
    {
        // Finds the first grid mapped to the new tab, or -1 when the tab has no grid.
        int gridIndex = Array.FindIndex(m_ItemGridTabMapping, (index) => {return index == a_NewTabIndex;});

        if (gridIndex >= 0)
        {
            UpdatePageIndicator(gridIndex);
        }
        else if (m_PageIndicator != null)
        {
            m_PageIndicator.PagesCount = 1;     // Will disable page indicator
        }
    }

    private void ClearGrid(bool a_Reparent)
    {
        if (m_ScrollingLists != null)
        {
            foreach (ScrollingPagesList item in m_ScrollingLists)
            {
                item.Clear(a_Reparent);
            }
        }
    }

    private void SwitchTabSprite(int a_Tab)
    {
        // Tabs without a marker sprite are ignored.
        if (a_Tab < m_TabSprites.Length && m_TabSprites[a_Tab] != null)
        {
            m_TabSprites[a_Tab].SetActive(true);
        }
    }

    private void OnDisable()
    {
        // Forgetting the items makes IsArrayEqual fail on the next SetItemList with a list, which
        // forces a full rebuild.
        m_Items = null;
        // Children are not detached here, unlike on the rebuild path.
        ClearGrid(false);
    }
}
