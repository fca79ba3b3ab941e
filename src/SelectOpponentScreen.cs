/*
 * Fetches matchmaking opponents from the server whenever the screen is shown or the refresh button
 * is clicked, and passes the opponent picked from the child OpponentList to a caller-supplied
 * action. While a request is in flight, m_IsRefreshingUsers blocks further requests and the
 * refresh button is disabled; either callback clears the flag. The no-opponents objects and the
 * message label also serve as the loading indicator.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public sealed class SelectOpponentScreen : ScreenBase
{
	[SerializeField]
	private GameObject m_RefreshButton;
	
	[SerializeField]
	private GameObject[] m_NoOpponentsObjects;
	
	[SerializeField]
	private UILabel m_MessageLabel;
	
	[SerializeField]
	private string m_LoadingMessage = "$Loading";
	
	[SerializeField]
	private string m_NoOpponentsFoundMessage = "$No Opponents Found";
	
	private OpponentList m_OpponentList;
	
	/// <summary>
	/// True from sending a matchmaking request until its success or failure callback runs.
	/// </summary>
	private bool m_IsRefreshingUsers;
	
	private Action<Opponent> m_OnOpponentChosen;
	
	/// <summary>
	/// Sets the action to call once an opponent is chosen.
	/// </summary>
	public void ChooseOpponent(Action<Opponent> a_OpponentChosenAction)
	{
		this.m_OnOpponentChosen = a_OpponentChosenAction;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		this.m_OpponentList = base.GetComponentInChildren<OpponentList>();
		if (this.m_OpponentList == null)
		{
			Debug.LogError("Couldn't find mission list element");
		}
		else
		{
			this.m_OpponentList.OpponentSelectedEvent += this.OnOpponentSelected;
		}
		
		UIEventListener eventListener = UIEventListener.Get(this.m_RefreshButton);
		eventListener.onClick += this.OnShowOpponents;
	}
	
	protected override void OnShown()
	{
		this.OnShowOpponents(null);
	}
	
	private void OnOpponentSelected(Opponent a_SelectedOpponent)
	{
		// The action runs at most once and is cleared after use. The screen returns to the
		// previous one even when nothing is passed on.
		if (a_SelectedOpponent != null && this.m_OnOpponentChosen != null)
		{
			this.m_OnOpponentChosen(a_SelectedOpponent);
			this.m_OnOpponentChosen = null;
		}
		
		this.OwnerMenu.GoToPreviousScreen();
	}
	
	private void OnShowOpponents(GameObject a_Button)
	{
		// The list is emptied and the loading text shown on every call, including a call made
		// while a request is still pending; the pending response then fills the list.
		this.m_OpponentList.OpponentsList = null;
		
		this.ShowNoOpponents(this.m_LoadingMessage);

		if (this.m_IsRefreshingUsers == false)
		{
			this.m_IsRefreshingUsers = true;
			
			UICommon.SetButtonEnabled(this.m_RefreshButton, false);
			ServerAPI.Get().LoadMatchmakingOpponents(
				// Success
				(List<Opponent> a_Opponents) =>
				{
					// Results that arrive after the screen has been hidden are dropped, but the
					// in-flight flag is still cleared below.
					if (base.gameObject.activeInHierarchy == true)
					{
						this.m_OpponentList.OpponentsList = a_Opponents;
						
						if (a_Opponents.Count <= 0)
						{
							this.ShowNoOpponents(m_NoOpponentsFoundMessage);
						}
						else
						{
							this.HideNoOpponents();
						}
						
						foreach (Opponent opponent in a_Opponents)
						{
							// The copy makes each avatar callback capture its own opponent.
							Opponent opponent_lambda = opponent;
							
							ServerAPI.Get().GetUserAvatar(opponent_lambda.UserID, (Texture2D a_Avatar) =>
							{
								if (opponent_lambda != null)
								{
									opponent_lambda.Avatar.Texture = a_Avatar;
								}
							}, null);
						}
						
						UICommon.SetButtonEnabled(this.m_RefreshButton, true);
					}
					
					this.m_IsRefreshingUsers = false;
				},
				// Failed
				() =>
				{
					this.ShowNoOpponents(this.m_NoOpponentsFoundMessage);
					UICommon.SetButtonEnabled(this.m_RefreshButton, true);
					this.m_IsRefreshingUsers = false;
				}
			);
		}
	}
	
	public override void BackPressed()
	{
		this.OwnerMenu.GoToPreviousScreen();
	}
	
	private void ShowNoOpponents(string a_Message)
	{
		foreach (GameObject no_opponent_object in this.m_NoOpponentsObjects)
		{
			no_opponent_object.SetActive(true);
		}
		
		if (this.m_MessageLabel != null)
		{
			this.m_MessageLabel.gameObject.SetActive(true);
			// The message is used as a localisation key.
			this.m_MessageLabel.localize.key = a_Message;
		}
	}

	private void HideNoOpponents()
	{
		foreach (GameObject no_opponent_object in this.m_NoOpponentsObjects)
		{
			no_opponent_object.SetActive(false);
		}
		
		if (this.m_MessageLabel != null)
		{
			this.m_MessageLabel.gameObject.SetActive(false);
		}
	}
}
