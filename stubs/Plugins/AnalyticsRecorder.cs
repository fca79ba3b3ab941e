// Shared part of the analytics stand-ins (see README): the Omniata and Zaltebex components record the events
// they are asked to track and send nothing.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Keeps the events it is asked to track.
/// </summary>
public abstract class AnalyticsRecorder : MonoBehaviour
{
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

	/// <summary>
	/// Nothing is sent, so the key and user are not needed.
	/// </summary>
	public void Initialize(string a_ApiKey, string a_UserId)
	{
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
