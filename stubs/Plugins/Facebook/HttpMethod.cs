// Stand-in of the Facebook SDK plugin (see README): its Facebook.HttpMethod, written from src's callers.
namespace Facebook
{
	/// <summary>
	/// The HTTP method of an FB.API call.
	/// </summary>
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}
}
