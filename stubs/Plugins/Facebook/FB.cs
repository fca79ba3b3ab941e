// Stand-in of the Facebook SDK plugin (see README): its FB class, written from src's callers. No network: Login
// signs in one local stand-in user and API answers the profile query for that user.
using System.Collections.Generic;

/// <summary>
/// Sign-in with one local stand-in user. Its id comes from a counter at the first login; each login makes a new
/// access token from the same counter. Callbacks are called at once.
/// </summary>
public sealed class FB
{
	private const long c_FirstUserId = 100000000000000;
	private const string c_UserName = "Stand-in User";

	private static int s_Counter;
	private static string s_UserId;
	private static string s_AccessToken;

	/// <summary>
	/// True from Login until Logout.
	/// </summary>
	public static bool IsLoggedIn
	{
		get { return s_AccessToken != null; }
	}

	/// <summary>
	/// The session's token; null when logged out.
	/// </summary>
	public static string AccessToken
	{
		get { return s_AccessToken; }
	}

	public static void Init(InitDelegate a_OnInitComplete, HideUnityDelegate a_OnHideUnity)
	{
		if (a_OnInitComplete != null)
		{
			a_OnInitComplete();
		}
	}

	/// <summary>
	/// Logs the stand-in user in (the permissions in a_Scope are granted) and calls back.
	/// </summary>
	public static void Login(string a_Scope, FacebookDelegate a_Callback)
	{
		++s_Counter;
		if (s_UserId == null)
		{
			s_UserId = (c_FirstUserId + s_Counter).ToString();
		}
		s_AccessToken = "StandInToken" + s_UserId + "-" + s_Counter;
		if (a_Callback != null)
		{
			a_Callback(new FBResult("{\"access_token\":\"" + s_AccessToken + "\",\"user_id\":\"" + s_UserId + "\"}", null));
		}
	}

	public static void Logout()
	{
		s_AccessToken = null;
	}

	/// <summary>
	/// Answers "/me?fields=..." (id, and name and picture when asked; the stand-in user has no picture address)
	/// for the logged-in user; any other query, or none logged in, gets an error.
	/// </summary>
	public static void API(string a_Query, Facebook.HttpMethod a_Method, FacebookDelegate a_Callback, Dictionary<string, string> a_FormData)
	{
		FBResult result;
		string[] parts = a_Query.Split('?');
		if (!IsLoggedIn)
		{
			result = new FBResult(null, "Not logged in");
		}
		else if (a_Method != Facebook.HttpMethod.GET || parts[0] != "/me")
		{
			result = new FBResult(null, "Unsupported query: " + a_Query);
		}
		else
		{
			Dictionary<string, object> user = new Dictionary<string, object>();
			user["id"] = s_UserId;
			string fields = parts.Length > 1 && parts[1].StartsWith("fields=") ? parts[1].Substring("fields=".Length) : string.Empty;
			foreach (string field in fields.Split(','))
			{
				if (field == "name")
				{
					user["name"] = c_UserName;
				}
				else if (field == "picture")
				{
					Dictionary<string, object> data = new Dictionary<string, object>();
					data["is_silhouette"] = true;
					data["url"] = string.Empty;
					user["picture"] = new Dictionary<string, object> { { "data", data } };
				}
			}
			result = new FBResult(Facebook.MiniJSON.Json.Serialize(user), null);
		}
		if (a_Callback != null)
		{
			a_Callback(result);
		}
	}
}
