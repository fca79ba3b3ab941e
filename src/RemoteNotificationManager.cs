/// <summary>
/// Push notifications: no push service is registered here, so there is never a token.
/// </summary>
public static class RemoteNotificationManager
{
	/// <summary>
	/// The device's push token, or "" when it has none.
	/// </summary>
	public static string GetToken()
	{
		return string.Empty;
	}
}
