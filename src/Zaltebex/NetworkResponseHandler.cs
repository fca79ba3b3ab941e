/*
 * A callback pair for network results, each receiving the text, the URL and the duration in
 * milliseconds.
 */
namespace Zaltebex
{
    public interface NetworkResponseHandler
    {
        void OnSuccess(string a_content, string a_url, int a_durationInMillis);

        void OnError(string a_message, string a_url, int a_durationInMillis);
    }
}
