/*
 * Shows one unit's details in a popup and runs an optional callback when it is dismissed. The OK
 * button is also the back button, so a click and a back press both go through OnBackPressed, which
 * invokes the callback and then deactivates. Deactivate clears the callback, so it cannot fire
 * again for a later activation.
 */
using UnityEngine;

public class UnitInfoPopup : Popup
{
    [SerializeField]
    private UnitInfo m_Unit;

    [SerializeField]
    private GameObject m_OKButton;

    private System.Action m_OnOk = null;

    protected override GameObject BackButton
    {
        get
        {
            return m_OKButton;
        }
    }

    protected override void Awake()
    {
        UIEventListener.Get(m_OKButton).onClick += new UIEventListener.VoidDelegate(OnOkClicked);
        base.Awake();
    }

    public void Activate(AvailableUnit a_Unit, System.Action a_OnOk)
    {
        Show();

        m_OnOk = a_OnOk;
        m_Unit.SetUnit(a_Unit);
    }

    public override void Deactivate()
    {
        base.Deactivate();
        m_OnOk = null;
    }

    private void OnOkClicked(GameObject a_Button)
    {
        OnBackPressed();
    }

    protected override void OnBackPressed()
    {
        if(m_OnOk != null)
        {
            // A callback that calls Activate again has its new callback cleared by the Deactivate
            // that follows.
            m_OnOk();
        }
        Deactivate();
    }

}
