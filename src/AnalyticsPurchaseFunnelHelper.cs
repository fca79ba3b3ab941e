//////////////////////////////////////////////////////////////////////////////////////////
/// Handles the creation and reset of instances of AnalyticsPurchaseFunnel
//////////////////////////////////////////////////////////////////////////////////////////

public class AnalyticsPurchaseFunnelHelper
{
    private AnalyticsPurchaseFunnel.ESource m_Source;
    
    public AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource a_Source)
    {
        m_Source = a_Source;
    }
    
    public AnalyticsPurchaseFunnel Funnel { get; private set; }

    /// <summary>
    /// Replaces any current funnel, dropping its state.
    /// </summary>
    public void CreateFunnel()
    {
        Funnel = new AnalyticsPurchaseFunnel(m_Source);
    }

    public void RecreateFunnelForNewSource(AnalyticsPurchaseFunnel.ESource a_Source)
    {
        m_Source = a_Source;
        CreateFunnel();
    }
    
    public void ClearFunnel()
    {
        Funnel = null;
    }

    public void VerifyFunnelCreated()
    {
    }

    // Returns false if the funnel was completed and then reset OR no funnel exists
    // Returns true if the funnel exists and is in progress
    public bool ResetFunnelIfNeeded()
    {
        bool resetFunnel = false;

        if (Funnel == null || Funnel.IsCompleted == true)
        {
            CreateFunnel();
            resetFunnel = true;
        }

        return resetFunnel;
    }

    // Marks the funnel as canceled
    public void CancelFunnel()
    {
        VerifyFunnelCreated();

        // If we just reset the funnel due to it being completed, don't mark as canceled
        bool funnelWasReset = ResetFunnelIfNeeded();

        // If the funnel existed, and wasn't completed, mark as canceled
        if (funnelWasReset == false)
        {
            Funnel.MarkCancel();
        }
    }
}
