using UnityEngine;

/// <summary>
/// UI Tab page.
/// </summary>
public class UITabPage : MonoBehaviour
{
    /// <summary>
    /// Starts true, so the first Close fires OnClosed and the first Open on a fresh page does not
    /// fire OnOpened.
    /// </summary>
    private bool m_IsOpen = true;

    /// <summary>
    /// Sets whether the page is open or not.
    /// </summary>
    /// <param name="a_Open">If set to <c>true</c> open.</param>
    public void Open(bool a_Open)
    {
        if (a_Open)
        {
            Open();
        }
        else
        {
            Close();
        }
    }
    public void Open()
    {
        this.gameObject.SetActive(true);
        UICenterOnChild self = this.GetComponent<UICenterOnChild>();
        if (self)
        {
            // Snaps the centered child back with no animation each time the page opens.
            self.RecenterOnElement(true, 0);
        }

        if(!m_IsOpen)
        {
            OnOpened();
        }
        m_IsOpen = true;
    }

    public void Close()
    {
        this.gameObject.SetActive(false);

        if (m_IsOpen)
        {
            OnClosed();
        }
        m_IsOpen = false;
    }

    protected virtual void OnOpened()
    {
    }

    protected virtual void OnClosed()
    {
    }
}
