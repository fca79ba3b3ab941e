/*
 * Shows an ally in a list slot, switching between empty and filled views. When the ally cannot
 * assist yet, it also shows an unavailable overlay with a live countdown. SetAlly chooses the
 * view; the filled view checks availability against the player's current UTC time and starts an
 * UpdateTimer coroutine when the ally is unavailable. m_ActiveCoroutineID is shared by all timers:
 * each check increments it, so an older timer sees a different id and exits on its next pass. When
 * a countdown runs out, the timer marks the slot available.
 */
using UnityEngine;
using System;

public class AllySlot : MonoBehaviour
{
	[SerializeField]
	UILabel m_TimerLabel;

	[SerializeField]
	GameObject m_Empty;

	[SerializeField]
	GameObject m_Filled;

	[SerializeField]
	GameObject m_Collider;

	[SerializeField]
	GameObject m_UnavailableNode;
	
	[SerializeField]
	UnitInfo m_UnavailableUnitInfo;

	[SerializeField]
	string m_HoursReplaceLabel;

	[SerializeField]
	string m_MinutesReplaceLabel;

	[SerializeField]
	string m_SecondsReplaceLabel;

	[SerializeField]
	bool m_Clickable;

	UILabel m_FilledButtonLabel;
    /// <summary>
    /// Found among the children in Awake. SetFilledState and SetEmptyState use it without a null
    /// check.
    /// </summary>
    AllyInfo m_AllyInfo;

	Ally m_InspectedAlly;

	int m_ActiveCoroutineID;
	
	public GameObject AllyCollider
	{
		get { return m_Collider; }
	}

	public AllyInfo AllyInfo { get { return m_AllyInfo; } }

	public Ally InspectedAlly { get { return m_InspectedAlly; } }

	void Awake()
	{
		m_AllyInfo = GetComponentInChildren<AllyInfo>();
		// The filled view starts hidden until SetAlly chooses a state.
		m_Filled.SetActive(false);
	}

	public void SetAlly(Ally a_Ally)
	{
		SetAlly(a_Ally, false);
	}

	public void SetAlly(Ally a_Ally, bool a_DisableInteractionWhenUnavailable)
	{
		m_InspectedAlly = a_Ally;

		// Every call resets the collider from m_Clickable; the availability check may switch it
		// off again.
		m_Collider.SetActive(m_Clickable);

		if ( a_Ally != null )
		{
			SetFilledState(a_DisableInteractionWhenUnavailable);
		} 
		else 
		{
			SetEmptyState();
		}
	}

	void SetFilledState(bool a_DisableInteractionWhenUnavailable)
	{
		if (m_Empty != null)
		{
			m_Empty.SetActive(false);
		}

		m_Filled.SetActive(true);

		m_AllyInfo.SetAlly(m_InspectedAlly);

		// Without an unavailable overlay, availability is never checked and no timer runs.
		if (m_UnavailableNode != null)
		{
			SetAvailabilityStateAndTimer(a_DisableInteractionWhenUnavailable);
		}
	}

	void SetEmptyState()
	{
		m_AllyInfo.Clear();

		if (m_UnavailableNode != null)
		{
			m_UnavailableNode.SetActive(false);
		}
		if (m_Filled != null)
		{
			m_Filled.SetActive(false);
		}

		if (m_Empty != null)
		{
			m_Empty.SetActive(true);
		}
	}

	void SetAvailabilityState(bool a_AllyIsAvailable, bool a_DisableInteractionWhenUnavailable)
	{
		// Interaction stays on when the ally is available, or when unavailable allies are not
		// meant to be disabled. For example, an unavailable ally with the flag false stays
		// interactable and the overlay stays hidden. Only an unavailable ally with the flag true
		// shows the overlay, hides the unit icons, disables the collider and shows the assisting
		// unit on the overlay.
		bool isEnabledInteractable = a_AllyIsAvailable || !a_DisableInteractionWhenUnavailable;

		m_UnavailableNode.SetActive(!isEnabledInteractable);

		m_AllyInfo.ShowUnitIcons(isEnabledInteractable);

		m_Collider.SetActive(m_Clickable && isEnabledInteractable);

		if (!isEnabledInteractable)
		{
			m_UnavailableUnitInfo.SetUnit(m_InspectedAlly.AssistingUnit);
		}
	}

	void SetAvailabilityStateAndTimer(bool a_DisableInteractionWhenUnavailable)
	{
		bool isEnabledInteractable = m_InspectedAlly != null && m_InspectedAlly.IsAvailableToAssist(Player.Get().NowUTC);

		SetAvailabilityState(isEnabledInteractable, a_DisableInteractionWhenUnavailable);

		//
		// Invalidate any running timer, and start a new one
		// if the ally is not available.
		//

		m_ActiveCoroutineID++;
		// A timer starts whenever the ally is unavailable, even when the overlay stays hidden
		// because interaction is not being disabled.
		if (!isEnabledInteractable)
		{
			StartCoroutine(UpdateTimer(m_ActiveCoroutineID));
		}
	}

	/// <summary>
	/// Refreshes the countdown once a second for as long as a_CoroutineID is still the current id.
	/// </summary>
	System.Collections.IEnumerator UpdateTimer(int a_CoroutineID)
	{
		while (a_CoroutineID == m_ActiveCoroutineID)
		{
			// Bail if our ally is gone
			if (m_InspectedAlly == null) { break; }

			DateTime nowUTC;
			TimeSpan timeRemaining;
			// The else branch runs both when the ally has become available and when no valid
			// current time can be obtained.
			if (Player.TryGetValidNowUTC(out nowUTC) && !m_InspectedAlly.IsAvailableToAssist(nowUTC, out timeRemaining))
			{
				// Update time display
				m_TimerLabel.localize.ReplacekeyWithString(m_HoursReplaceLabel, ((int)timeRemaining.TotalHours).ToString());
				m_TimerLabel.localize.ReplacekeyWithString(m_MinutesReplaceLabel, timeRemaining.Minutes.ToString("D2"));
				m_TimerLabel.localize.ReplacekeyWithString(m_SecondsReplaceLabel, timeRemaining.Seconds.ToString("D2"));

				yield return new WaitForSeconds(1);
			}
			else
			{
				// Passing true and false hides the overlay, shows the unit icons and restores the
				// collider from m_Clickable before the loop ends.
				SetAvailabilityState(true, false);
				break;
			}
		}
	}
}
