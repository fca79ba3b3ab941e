/*
 * Lets the player pick between an up and a down route at one branch, showing the pick through two
 * Animation components, one per route. Init sets the starting choice, fades it in and hooks every
 * button to Toggle, so a click on any button switches to the other route. HideChoices locks the
 * current pick: it unhooks and hides the buttons, freezes the chosen route and hides the other.
 * TutorialSelectBottomRoute also unhooks the buttons, but then forces Down.
 */
using static GameData;
using UnityEngine;

public class BaseRouteChooser : MonoBehaviour
{
	[SerializeField] private Animation m_RouteUp;
	[SerializeField] private Animation m_RouteDown;
	[SerializeField] private InWorldButton[] m_ChoiceButtons;
	[SerializeField] private AnimationClip m_FadeInAnimation;
	[SerializeField] private AnimationClip m_FadeOutAnimation;
	[SerializeField] private AnimationClip m_FrozenAnimation;
	[SerializeField] private AnimationClip m_HideAnimation;

	private EBaseRouteChoice m_RouteChoice = EBaseRouteChoice.Up;
	public EBaseRouteChoice Choice { get { return m_RouteChoice; } }

	void Awake()
	{
		// Clips start only through PlayAnimationForChoice, so neither route animates until Init
		// picks one.
		m_RouteUp.playAutomatically = false;
		m_RouteDown.playAutomatically = false;
	}

	public void Init(EBaseRouteChoice a_RouteChoice)
	{
		m_RouteChoice = a_RouteChoice;

		PlayAnimationForChoice(m_RouteChoice, m_FadeInAnimation);

		foreach (InWorldButton button in m_ChoiceButtons)
		{
			button.OnButtonClicked += Toggle;
		}
	}


	private void Toggle()
	{
		SetChoice( m_RouteChoice == EBaseRouteChoice.Up ? EBaseRouteChoice.Down : EBaseRouteChoice.Up );
	}

	private void SetChoice(EBaseRouteChoice a_RouteChoice)
	{
		if (m_RouteChoice != a_RouteChoice)
		{
			// The route being left fades out before the new one fades in, and the field is updated
			// last so the old route is still known here.
			PlayAnimationForChoice(m_RouteChoice, m_FadeOutAnimation);
			PlayAnimationForChoice(a_RouteChoice, m_FadeInAnimation);
			m_RouteChoice = a_RouteChoice;
		}
	}


	public void HideChoices()
	{
		foreach (InWorldButton button in m_ChoiceButtons)
		{
			button.OnButtonClicked -= Toggle;
			button.gameObject.SetActive(false);
		}

		m_RouteUp.Stop();
		m_RouteDown.Stop();
		PlayAnimationForChoice(m_RouteChoice, m_FrozenAnimation);
		PlayAnimationForChoice(m_RouteChoice == EBaseRouteChoice.Up ? EBaseRouteChoice.Down : EBaseRouteChoice.Up, m_HideAnimation);
	}



	private void PlayAnimationForChoice(EBaseRouteChoice a_Choice, AnimationClip a_Animation)
	{
		// Clips are played by name, so each clip must also be registered on both Animation
		// components.
		GetAnimationForChoice(a_Choice).Play(a_Animation.name);
	}



	private Animation GetAnimationForChoice(EBaseRouteChoice a_Choice)
	{
		switch (a_Choice)
		{
			case EBaseRouteChoice.Up: return m_RouteUp;
			case EBaseRouteChoice.Down: return m_RouteDown;
			default: Debug.LogError("BaseRouteChooser.GetAnimationForChoice: Should never reach default case"); return null;
		}
	}

	public void TutorialSelectBottomRoute()
	{
		m_RouteDown.gameObject.AddComponent<AnimateWhilePaused>();
		m_RouteUp.gameObject.AddComponent<AnimateWhilePaused>();

		foreach (InWorldButton button in m_ChoiceButtons)
		{
			button.OnButtonClicked -= Toggle;
		}

		SetChoice(EBaseRouteChoice.Down);
	}
}
