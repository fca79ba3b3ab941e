/// <summary>
/// IContextUI component of the Contextual Button System
/// </summary>
public interface IContextUI
{
    /// <summary>
    /// Show takes no arguments here; IStructureContextUI adds an overload with a target.
    /// </summary>
    void Show();

    void Hide();
}
