/// <summary>
/// Game's HUD in the base editor phase.
/// </summary>
public class BaseEditorMenu : MenuBase
{
    /// <summary>
    /// Set by Init; the back-navigation overrides use it, so Init must run first.
    /// </summary>
    private BaseEditor m_BaseEditor;

    public void Init(BaseEditor a_BaseEditor)
    {
        m_BaseEditor = a_BaseEditor;
    }

    public override void GoBackToScreen(ScreenBase a_Screen)
    {
        base.GoBackToScreen(a_Screen);

        CheckIfDefenseResultsNeedsToBeShown();
    }

    public override void GoToPreviousScreen()
    {
        base.GoToPreviousScreen();
        
        CheckIfDefenseResultsNeedsToBeShown();
    }

    /// <summary>
    /// After going back, ShowDefenseResultsOnce is called only if no screen other than the HUD
    /// screen remains visible.
    /// </summary>
    private void CheckIfDefenseResultsNeedsToBeShown()
    {
        if(!IsAnyScreenVisibleExceptThis(GetScreen<BaseEditorHudScreen>()))
        {
            m_BaseEditor.ShowDefenseResultsOnce();
        }
    }
}
