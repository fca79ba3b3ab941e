using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The big in-mission texts: Victory and Defeat at the end (OnTextFaded fires once they have been shown
/// and faded), and the standoff text, which stays until HideStandoffText.
/// </summary>
public class ScreenTextHandler : MonoBehaviour
{
	public enum EState
	{
		Victory,
		Defeat,
		StandOff,
	}

	[SerializeField]
	private GameObject m_VictoryText;

	[SerializeField]
	private GameObject m_DefeatText;

	[SerializeField]
	private GameObject m_StandoffText;

	/// <summary>Seconds an end text stays before it fades.</summary>
	[SerializeField]
	private float m_EndTextDuration = 3f;

	/// <summary>Raised when the Victory or Defeat text has faded.</summary>
	public event Action OnTextFaded;

	/// <summary>Shows the text of a_State, playing its animation when it has one.</summary>
	public void ShowText(EState a_State)
	{
		GameObject text = GetText(a_State);
		text.SetActive(true);
		if (text.animation != null)
		{
			text.animation.Play();
		}
		if (a_State != EState.StandOff)
		{
			StartCoroutine(FadeEndText(text));
		}
	}

	public void HideStandoffText()
	{
		m_StandoffText.SetActive(false);
	}

	private GameObject GetText(EState a_State)
	{
		switch (a_State)
		{
			case EState.Victory:
				return m_VictoryText;
			case EState.Defeat:
				return m_DefeatText;
			default:
				return m_StandoffText;
		}
	}

	private IEnumerator FadeEndText(GameObject a_Text)
	{
		yield return new WaitForSeconds(m_EndTextDuration);
		a_Text.SetActive(false);
		Utils.SafeCall(OnTextFaded);
	}
}
