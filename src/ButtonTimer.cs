/*
 * Disables a button for a set time after each click, then re-enables it once real time since
 * startup passes a stored deadline. Start hooks the click, and Update polls the deadline every
 * frame. A deadline of -1 means no re-enable is pending.
 */
using UnityEngine;

public class ButtonTimer : MonoBehaviour
{
	[SerializeField]
	GameObject			m_Button = null;

	float				m_DisabledTimeDuration = 0.0f;
	float				m_EnableTime			= -1.0f;
	
	public void SetSecondsUntilEnabled(float a_SecondsUntilEnabled)
	{
		// A zero or negative delay enables the button at once and clears the deadline, so Update
		// leaves it alone.
		if (a_SecondsUntilEnabled > 0.0f)
		{
			m_EnableTime = VGTime.realtimeSinceStartup + a_SecondsUntilEnabled;
			UICommon.SetButtonEnabled(m_Button, false);
		}
		else
		{
			m_EnableTime = -1.0f;
			UICommon.SetButtonEnabled(m_Button, true);
		}
	}

	public void SetDisabledTimeDuration(float a_DisabledTimeDuration)
	{
		m_DisabledTimeDuration = a_DisabledTimeDuration;
	}

	void Start()
	{
		UIEventListener.Get(m_Button).onClick += OnButtonClicked;
	}

	void OnButtonClicked(GameObject a_Button)
	{
		SetSecondsUntilEnabled(m_DisabledTimeDuration);
	}

	void Update()
	{
		if (m_EnableTime > 0.0f && VGTime.realtimeSinceStartup > m_EnableTime)
		{
			UICommon.SetButtonEnabled(m_Button, true);
			m_EnableTime = -1.0f;
		}
	}
}
