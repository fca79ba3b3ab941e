/// <summary>
/// Permission strings are consts, so callers compile the value in directly.
/// </summary>
public static class FacebookConstants
{
    /// <summary>
    /// The Default Read perissions
    /// <remarks> Use this for logging in</remarks>
    /// </summary>
    public const string BasicPermissions = "public_profile";
}
