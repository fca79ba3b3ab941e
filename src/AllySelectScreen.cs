using System;
using UnityEngine;

/// <summary>
/// Lists the player's allies to pick one (the ally assisting in a boss event); picking raises
/// OnAllySelected and goes back.
/// </summary>
public class AllySelectScreen : ScreenBase
{
	[SerializeField]
	private AllyList m_AllyList;

	/// <summary>Localisation key of the button on each ally's slot.</summary>
	[SerializeField]
	private string m_SelectButtonLabel = string.Empty;

	public event Action<Ally> OnAllySelected;

	protected override void Awake()
	{
		base.Awake();
		m_AllyList.AllySelectedEvent += OnAllyClicked;
	}

	protected override void OnShown()
	{
		m_AllyList.SourceList = Player.Get().Allies;
		m_AllyList.Refresh(m_SelectButtonLabel, true);
	}

	public override void BackPressed()
	{
		OwnerMenu.GoToPreviousScreen();
	}

	private void OnAllyClicked(Ally a_Ally)
	{
		Utils.SafeCall(OnAllySelected, a_Ally);
		OwnerMenu.GoToPreviousScreen();
	}
}
