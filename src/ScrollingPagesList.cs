/*
 * Lays out list items in a grid, either directly or grouped into page objects cloned from a
 * prefab, and keeps an optional page indicator in step with the page the grid's centering
 * component has snapped to. Add fills the current page and opens a new one when needed. Clear
 * destroys every grid child and resets the page count, so pages come back only through later Add
 * calls. GoToPage and RefreshPageIndicator both work through the centering component found at
 * construction.
 */
using System;
using UnityEngine;

public sealed class ScrollingPagesList
{
    /// <summary>
    /// Raised with the new zero-based page index when a centering animation finishes on a page
    /// other than the indicator's active page; it needs both an indicator and a centering
    /// component.
    /// </summary>
    public event Action<int> OnPageChanged;

    private readonly GameObject m_GridObject;
    private readonly UIGrid m_Grid;

    private readonly ElementPage m_PagePrefab;

    /// <summary>
    /// Looked up among the grid's children only when a panel is passed; while it is null,
    /// RefreshPageIndicator does nothing.
    /// </summary>
    private UICenterOnChild m_CenterOnChild;

    private readonly PageIndicator m_PageIndicator;

    /// <summary>
    /// Page that Add fills next; null until the first page is added and again after Clear.
    /// </summary>
    private ElementPage m_CurrentPage;
    /// <summary>
    /// Counts pages created by AddNewPage since the last Clear; items added without a page prefab
    /// leave it unchanged.
    /// </summary>
    private int m_NumPages;

    public int NumPages
    {
        get { return m_NumPages; }
    }

    public ElementPage CurrentPage
    {
        get { return m_CurrentPage; }
    }

    public ScrollingPagesList(GameObject a_Grid, ElementPage a_PagePrefab, UIDraggablePanel a_Panel, PageIndicator a_PageIndicator)
    {
        m_GridObject = a_Grid;
        m_Grid = m_GridObject.GetComponent<UIGrid>();

        m_PagePrefab = a_PagePrefab;

        m_PageIndicator = a_PageIndicator;

        // The panel is only tested for null, and that test decides whether centering is hooked up
        // at all.
        if (a_Panel != null)
        {
            m_CenterOnChild = m_GridObject.GetComponentInChildren<UICenterOnChild>();
            if (m_CenterOnChild != null)
            {
                m_CenterOnChild.onFinished += () =>
                {
                    if (m_PageIndicator != null)
                    {
                        // Compared with the indicator so that snapping again onto the same page
                        // raises no event.
                        int page = m_CenterOnChild.CenteredObjectIndex;
                        if (page != m_PageIndicator.ActivePage)
                        {
                            m_PageIndicator.ActivePage = page;
                            if (OnPageChanged != null)
                            {
                                OnPageChanged(page);
                            }
                        }
                    }
                };
            }
        }
    }

    public void AddNewPage()
    {
        if (m_PagePrefab != null)
        {
            // The clone becomes a grid child and the new current page, even if the previous page
            // still had room.
            GameObject newPage = NGUITools.AddChild(m_GridObject, m_PagePrefab.gameObject);
            m_CurrentPage = newPage.GetComponent<ElementPage>();
            ++m_NumPages;
        }
    }

    public void Add(GameObject a_ListItemPrefab, out GameObject a_CreatedListItem, bool a_NewPage = false)
    {
        GameObject newElement = null;
        if(m_PagePrefab != null)
        {
            // A page is opened when one is forced, when none exists yet, or when the current one
            // is full; for example, passing a_NewPage while the current page is empty still starts
            // another page.
            if(a_NewPage || m_CurrentPage == null || m_CurrentPage.IsFull)
            {
                AddNewPage();
            }
            newElement = m_CurrentPage.AddElement(a_ListItemPrefab);
        }
        else
        {
            // Without a page prefab, items go straight into the grid and the page count stays at
            // zero.
            newElement = NGUITools.AddChild(m_GridObject, a_ListItemPrefab);
        }
        a_CreatedListItem = newElement;
    }

    public void GoToPage(int a_PageIndex)
    {
        // Valid indices run from 0 to NumPages - 1, so with zero pages every index is rejected.
        if(a_PageIndex < 0 || a_PageIndex >= m_NumPages)
        {
            Debug.LogError(string.Format("ScrollingPagesList.GoToPage(): Page with index {0} is invalid", a_PageIndex));
            return;
        }

        m_CenterOnChild.RecenterOnElement(true, a_PageIndex);
        RefreshPageIndicator();
    }

    public void Reposition()
    {
        // The grid is laid out before the indicator reads the centred index, so that index
        // reflects the new layout.
        m_Grid.Reposition(true);
        RefreshPageIndicator();
    }

    public void RefreshPageIndicator()
    {
        if(m_PageIndicator != null && m_CenterOnChild != null)
        {
            m_PageIndicator.PagesCount = NumPages;
            // The indicator's active page is taken from the element picked by this recentering.
            m_CenterOnChild.RecenterOnClosestElement(true);
            m_PageIndicator.ActivePage = m_CenterOnChild.CenteredObjectIndex;
        }
    }

    public void Clear(bool a_Reparent)
    {
        if (m_GridObject != null)
        {
            m_CurrentPage = null;

            Transform gridTransform = m_GridObject.transform;
            // Walks from the last child down, so removing children does not shift the indices
            // still to visit.
            for (int i = gridTransform.childCount - 1; i >= 0; --i)
            {
                Transform itemTransform = gridTransform.GetChild(i);
                if(a_Reparent)
                {
                    // Detaching takes the child out of the grid at once; Destroy alone is deferred
                    // to later in the frame, so until then the grid would still count it.
                    itemTransform.parent = null;
                }
                GameObject.Destroy(itemTransform.gameObject);
            }
        }
        // Reset even when the grid object is missing, so NumPages reads zero after any Clear.
        m_NumPages = 0;
    }
}
