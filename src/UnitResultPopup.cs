/*
 * Popup that shows a unit's result. DisplayUnit shows the popup, plays the optional animation,
 * sets the title key and unit info, and stores a callback. The OK button and back both go through
 * OnBackPressed, which runs the callback and then deactivates, and deactivating clears it.
 */
using UnityEngine;

public class UnitResultPopup : Popup
{
	protected override GameObject BackButton { get { return m_OkButton; }  }

	protected override void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick += new UIEventListener.VoidDelegate(OnOkClicked);

		base.Awake();
	}

	public void DisplayUnit(string a_TitleID, AvailableUnit a_UnitStats, System.Action a_OnOk)
	{
		Show();

		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}

		m_Title.localize.key = a_TitleID;
		m_OnOk = a_OnOk;
	
		m_UnitInfo.SetUnit(a_UnitStats);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		// Cleared so that a later close can't run a stale callback.
		m_OnOk = null;
	}

	void OnOkClicked(GameObject a_Button)
	{
		OnBackPressed();
	}

	protected override void OnBackPressed()
	{
		// The callback is optional; a null one just closes the popup.
		if (m_OnOk != null)
		{
			m_OnOk();
		}

		Deactivate();
	}
		
	#region Fields

#pragma warning disable 0649

	[SerializeField] UILabel 		m_Title 			= null;
	[SerializeField] UnitInfo 		m_UnitInfo 			= null;
	[SerializeField] GameObject 	m_OkButton 			= null;
	[SerializeField] Animation      m_PlopAnimation  	= null;
	
#pragma warning restore 0649
	
	System.Action m_OnOk;
	
	#endregion
}
