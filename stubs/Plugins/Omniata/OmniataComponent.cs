// Stand-in of the Omniata SDK plugin (see README): its OmniataComponent, written from src's callers
// (AnalyticsManager). It records events and sends nothing; channel requests answer with an error.

/// <summary>
/// Analytics: keeps the events it is asked to track.
/// </summary>
public class OmniataComponent : AnalyticsRecorder
{
	public void LogLevel(omniata.LogLevel a_LogLevel)
	{
	}

	/// <summary>
	/// Asks for a channel's content: with no network, the handler gets OnError at once.
	/// </summary>
	public void Channel(int a_ChannelId, omniata.NetworkResponseHandler a_Handler)
	{
		a_Handler.OnError("No network: the analytics stand-in sends nothing", "channel?channel_id=" + a_ChannelId, 0);
	}
}
