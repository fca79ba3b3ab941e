/*
 * While enabled, refreshes the label once a second with the time left until the current special
 * event ends, hiding the label when there is no event or no valid UTC time.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpecialEventTimer : MonoBehaviour
{
	[SerializeField]
	UILabel m_Label;

	void OnEnable()
	{
		// Unity stops an object's coroutines when it is disabled, so each enable starts one fresh
		// loop.
		StartCoroutine(UpdateSpecialEventTimer());
	}

	IEnumerator UpdateSpecialEventTimer()
	{
		GameObject labelGameObject = m_Label.gameObject;
		while (true)
		{
			GameData.SpecialEvent currentSpecialEvent = Player.GetCurrentSpecialEvent();
			DateTime now;
			if (currentSpecialEvent != null && Player.TryGetValidNowUTC(out now))
			{
				labelGameObject.SetActive(true);
				// After the end time this span is negative and is passed on as it is.
				TimeSpan eventTimeRemaining = currentSpecialEvent.m_EndUTC - now;
				UICommon.SetTimespanLabel(m_Label, eventTimeRemaining);
			}
			else
			{
				labelGameObject.SetActive(false);
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
}
