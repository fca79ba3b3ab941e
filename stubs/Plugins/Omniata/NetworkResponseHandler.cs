// Stand-in of the Omniata SDK plugin (see README): its omniata.NetworkResponseHandler, missing from src/omniata,
// written from its implementer (AnalyticsManager.ChannelResponseHandler).
namespace omniata
{
	/// <summary>
	/// Gets the answer of a channel request: the content on success, a message on error.
	/// </summary>
	public interface NetworkResponseHandler
	{
		void OnSuccess(string a_Content, string a_Url, int a_DurationInMillis);

		void OnError(string a_Message, string a_Url, int a_DurationInMillis);
	}
}
