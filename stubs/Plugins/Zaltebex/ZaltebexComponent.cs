// Stand-in of the Zaltebex SDK plugin (see README): its ZaltebexComponent, written from src's callers
// (AnalyticsManager). It records events and sends nothing.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Analytics: keeps the key and user it is given and the events it is asked to track.
/// </summary>
public class ZaltebexComponent : MonoBehaviour
{
	private string m_ApiKey;
	private string m_UserId;
	private readonly List<QueueElement> m_Tracked = new List<QueueElement>();

	/// <summary>
	/// The tracked events, oldest first.
	/// </summary>
	public List<QueueElement> Tracked
	{
		get { return m_Tracked; }
	}

	public void InitializeComponent()
	{
	}

	public void Initialize(string a_ApiKey, string a_UserId)
	{
		m_ApiKey = a_ApiKey;
		m_UserId = a_UserId;
	}

	public void Track(string a_EventType, Dictionary<string, string> a_Parameters)
	{
		m_Tracked.Add(new QueueElement(a_EventType, new Dictionary<string, string>(a_Parameters)));
	}

	public void TrackLoad(Dictionary<string, string> a_Parameters)
	{
		Track("om_load", a_Parameters);
	}

	public void TrackRevenue(decimal a_Total, string a_CurrencyCode, Dictionary<string, string> a_Parameters)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>(a_Parameters);
		parameters["total"] = a_Total.ToString(CultureInfo.InvariantCulture);
		parameters["currency_code"] = a_CurrencyCode;
		Track("om_revenue", parameters);
	}
}
