/// <summary>
/// Economy DAU analytic event name and type.
/// </summary>
public enum EAnalyticsEconType
{
    /// <summary>
    /// Earn is explicitly 0, so an uninitialised value reads as Earn.
    /// </summary>
    Earn = 0,
    Spend,
}
