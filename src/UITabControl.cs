using UnityEngine;

/// <summary>
/// UI Tab control.
/// </summary>
public class UITabControl : MonoBehaviour
{
    /// <summary>
    /// The tab buttons.
    /// </summary>
    [SerializeField]
    UICheckbox[] m_TabButtons = null;

    /// <summary>
    /// The tabs.
    /// </summary>
    [SerializeField]
    UITabPage[] m_Tabs = null;

    /// <summary>
    /// The m tab elements.
    /// </summary>
    [SerializeField]
    UnityEngine.GameObject[] m_TabElements = null;

    /// <summary>
    /// The tab label.
    /// </summary>
    [SerializeField]
    UILabel m_TabLabel = null;

    /// <summary>
    /// The tab name replace.
    /// </summary>
    [SerializeField]
    string m_TabNameReplace = null;

    /// <summary>
    /// The names of tabs.
    /// </summary>
    [SerializeField]
    string[] m_TabNames = null;

    /// <summary>
    /// The default tab.
    /// </summary>
    [SerializeField]
    int m_DefaultTab = 0;

    /// <summary>
    /// The current active tab.
    /// </summary>
    int m_ActiveTab = 0;

    /// <summary>
    /// Gets the number of tabs.
    /// </summary>
    /// <value>The number of tabs.</value>
    public int NumTabs
    {
        // NumTabs comes from the pages, so m_TabButtons and m_TabNames need at least as many
        // entries.
        get
        {
            return m_Tabs.Length;
        }
    }

    public int ActiveTab
    {
        get { return m_ActiveTab; }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected virtual void Awake()
    {
        for (int i = 0; i < NumTabs; i++)
        {
            // Copies the loop index so each click handler keeps its own tab number.
            int tabIndex = i;
            UIEventListener.Get(m_TabButtons[tabIndex].gameObject).onClick += (GameObject button) =>
            {
                SwitchTab(tabIndex);
            };
        }
    }

    /// <summary>
    /// Switchs to the default tab.
    /// </summary>
    public void SwitchToDefaultTab()
    {
        SwitchTab(m_DefaultTab);
    }

    /// <summary>
    /// Switchs to the tab at the specified index.
    /// </summary>
    /// <param name="a_TabIndex">A tab index.</param>
    public void SwitchTab(int a_TabIndex)
    {
        // Every page is told its state, so OnOpened and OnClosed run only for pages that actually
        // change.
        for (int i = 0; i < m_Tabs.Length; i++)
        {
            m_Tabs[i].Open(a_TabIndex == i);
        }
        // m_TabElements, when set, is indexed by the active tab, so it needs an entry for every
        // tab index used.
        int oldTabIndex = m_ActiveTab;
        m_ActiveTab = a_TabIndex;

        m_TabLabel.localize.ReplacekeyWithKey(m_TabNameReplace, m_TabNames[m_ActiveTab]);
        m_TabButtons[m_ActiveTab].isChecked = true;

        if (m_TabElements != null)
        {
            foreach (GameObject obj in m_TabElements)
            {
                obj.SetActive(obj == m_TabElements[m_ActiveTab]);
            }
        }

        OnTabChanged(a_TabIndex, oldTabIndex);
    }

    protected virtual void OnTabChanged(int a_NewTabIndex, int a_OldTabIndex)
    {
    }
}
