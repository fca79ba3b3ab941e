/*
 * Popup that shows one ally in an AllySlot, with an optional cancel button and two optional action
 * buttons whose callbacks receive the inspected ally. Activate plays the appearance animation and
 * shows the popup, then stores the callbacks and the ally. Each button handler ends in Deactivate,
 * which drops both callbacks so a later click cannot fire stale ones.
 */
using UnityEngine;
using System;

public sealed class AllyPopup : Popup
{
	[SerializeField]
	AllySlot	m_AllySlot;
    [SerializeField]
	GameObject	m_CancelButton;
	[SerializeField]
	GameObject	m_Action1Button;
	[SerializeField]
	GameObject	m_Action2Button;
	[SerializeField]
	Animation	m_PlopAnimation;

	Ally		m_InspectedAlly;

	Action<Ally> m_OnAction1Clicked;
	Action<Ally> m_OnAction2Clicked;

	/// <summary>
	/// When neither Action2 nor cancel is assigned, the single Action1 button acts as the back
	/// button; otherwise the cancel button does.
	/// </summary>
	protected override GameObject BackButton { 
		get { 
			if ( m_Action2Button == null && m_CancelButton == null ){
				return m_Action1Button; 	
			}
	        return m_CancelButton; 
		} 
	}

	protected override void Awake()
	{
		// Only buttons assigned in the inspector get click handlers.
		if ( m_CancelButton != null ){
			UIEventListener.Get(m_CancelButton).onClick 	+= OnCancelClicked;
		}
		if ( m_Action1Button != null ){
			UIEventListener.Get(m_Action1Button).onClick 	+= OnAction1Clicked;
		}
		if ( m_Action2Button != null ){
			UIEventListener.Get(m_Action2Button).onClick 	+= OnAction2Clicked;
		}
		base.Awake();
	}

	/// <summary>
	/// a_OnAction2Clicked defaults to null for popups that use only one action.
	/// </summary>
	public void Activate( Ally a_Ally, Action<Ally> a_OnAction1Clicked, Action<Ally> a_OnAction2Clicked = null )
	{
		if ( m_PlopAnimation != null ){
			m_PlopAnimation.Play();	
		}

		Show();

		m_OnAction1Clicked	= a_OnAction1Clicked;
		m_OnAction2Clicked	= a_OnAction2Clicked;

		m_InspectedAlly		= a_Ally;

		m_AllySlot.SetAlly(a_Ally);
	}

	void OnCancelClicked( GameObject a_Button )
	{
		Deactivate();
	}

	protected override void OnBackPressed()
	{
		// Mirrors BackButton: a popup with one button treats back as pressing Action1 and runs its
		// callback, while any other layout cancels without a callback.
		if ( m_Action2Button == null && m_CancelButton == null ){
			OnAction1Clicked(null);
		}else{
			OnCancelClicked(null);
		}
	}

	void OnAction1Clicked( GameObject a_Button )
	{
		// The callback runs before Deactivate clears it. A null callback still closes the popup.
		if ( m_OnAction1Clicked != null ){
			m_OnAction1Clicked(m_InspectedAlly);
		}
		Deactivate();
	}

	void OnAction2Clicked( GameObject a_Button )
	{
		if ( m_OnAction2Clicked != null ){
			m_OnAction2Clicked(m_InspectedAlly);
		}
		Deactivate();
	}

	public override void Deactivate()
	{
		base.Deactivate();

		m_OnAction1Clicked	= null;
		m_OnAction2Clicked	= null;
	}

}
