/// <summary>
/// Base route choice.
/// </summary>
public enum EBaseRouteChoice
{
    /// <summary>
    /// Down is explicitly 0 and Up follows as 1.
    /// </summary>
    Down = 0,
    Up,
}
