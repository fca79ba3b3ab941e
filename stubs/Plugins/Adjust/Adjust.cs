// Stand-in of the Adjust SDK plugin (see README): its Adjust class, written from src's callers. It records the calls
// and sends nothing (so no response ever comes back).
using System;
using System.Collections.Generic;
using com.adjust.sdk;

/// <summary>
/// Attribution tracking: keeps the response delegate and the tracked events and revenues.
/// </summary>
public class Adjust
{
	/// <summary>
	/// One tracked call: the event token, the revenue in cents (null for a plain event) and the parameters.
	/// </summary>
	public static readonly List<(string Token, double? Cents, Dictionary<string, string> Parameters)> Tracked = new List<(string, double?, Dictionary<string, string>)>();

	private static Action<ResponseData> s_ResponseDelegate;

	public static void setResponseDelegate(Action<ResponseData> a_ResponseDelegate, string a_SceneName)
	{
		s_ResponseDelegate = a_ResponseDelegate;
	}

	public static void trackEvent(string a_EventToken, Dictionary<string, string> a_Parameters)
	{
		Tracked.Add((a_EventToken, null, a_Parameters));
	}

	public static void trackRevenue(double a_Cents, string a_EventToken, Dictionary<string, string> a_Parameters)
	{
		Tracked.Add((a_EventToken, a_Cents, a_Parameters));
	}
}
