/// <summary>
/// Category of the challenge.
/// </summary>
public enum EChallengeCategory
{
    /// <summary>
    /// Values run 0 to 2; adding members at the end keeps existing numbers.
    /// </summary>
    Daily = 0,
    Weekly,
    AllTime,
}
