/*
 * Lets the player pick a mission from a child AvailableMissionsList and passes the pick to a
 * caller-supplied action when OK is pressed.
 */
using System;

using UnityEngine;

public sealed class SelectMissionScreen : ScreenBase
{
	[SerializeField]
	private Button3D m_OKButton;
	
	private AvailableMissionsList m_MissionList;
	private GameData.MissionDefinition m_SelectedMission;
	private Action<GameData.MissionDefinition> m_OnMissionChosen;
	
	/// <summary>
	/// Sets the initially selected mission and the action to call once a mission is chosen.
	/// </summary>
	public void ChooseMission(GameData.MissionDefinition a_InitialMission, Action<GameData.MissionDefinition> a_MissionChosenAction)
	{
		this.m_SelectedMission = a_InitialMission;
		this.m_OnMissionChosen = a_MissionChosenAction;
		// m_MissionList is found in Awake, so this must be called after Awake.
		this.m_MissionList.MissionToFocusOn = a_InitialMission;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		this.m_MissionList = base.GetComponentInChildren<AvailableMissionsList>();
		if (this.m_MissionList == null)
		{
			Debug.LogError("Couldn't find mission list element");
		}
		else
		{
			this.m_MissionList.MissionSelectedEvent += this.OnMissionSelected;
		}
		
		UIEventListener eventListener = UIEventListener.Get(this.m_OKButton.gameObject);
		eventListener.onClick += this.OkClicked;
	}
	
	protected override void OnShown()
	{
		this.m_MissionList.RecreateGridMissions();
	}
	
	private void OnMissionSelected(GameData.MissionDefinition a_SelectedMission)
	{
		this.m_SelectedMission = a_SelectedMission;
		this.CheckAndSetOKButtonEnabled();
	}
	
	private void CheckAndSetOKButtonEnabled()
	{
		// The OK button is re-evaluated only when the list reports a selection, not in
		// ChooseMission.
		this.m_OKButton.isEnabled = (this.m_SelectedMission != null);
	}
	
	private void OkClicked(GameObject a_Button)
	{
		// The action runs at most once per ChooseMission call because it is cleared after use. The
		// screen returns to the previous one either way, even with nothing selected.
		if (this.m_SelectedMission != null && this.m_OnMissionChosen != null)
		{
			this.m_OnMissionChosen(this.m_SelectedMission);
			this.m_OnMissionChosen = null;
		}
		
		this.OwnerMenu.GoToPreviousScreen();
	}
	
	public override void BackPressed()
	{
		this.OwnerMenu.GoToPreviousScreen();
	}
}
