/*
 * Steps each clip of the attached Animation forward by hand while the game is paused, unless the
 * in-game pause screen is shown.
 */
using UnityEngine;

public class TutorialAnimateWhilePaused : IgnoreTimeScale
{
	private Animation m_Animation;

	private void Awake()
	{
		m_Animation = base.animation;
	}

	private void Update()
	{
		float realTimeDelta = UpdateRealTimeDelta();
		InGameMenu mBase = MenuBase.GetInstance() as InGameMenu;
		bool isPauseScreenShown = false;
		if (mBase != null)
		{
			PauseScreen pauseScreen = mBase.PauseScreen;
			if (pauseScreen != null)
			{
				isPauseScreenShown = pauseScreen.IsShown;
			}
		}
		if (m_Animation != null && PauseManager.IsPaused() && !isPauseScreenShown)
		{
			foreach (AnimationState item in m_Animation)
			{
				// Scaling by speed keeps each clip at its set rate, so speed 2 advances twice the
				// delta.
				item.time += realTimeDelta * item.speed;
			}
		}
	}
}
