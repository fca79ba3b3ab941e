/*
 * On wake, replaces the name-counter color with NotEnoughCreditsColor in the field and on the
 * label, so ApplyStyle calls after Awake keep it.
 */
using UnityEngine;

public class LS_GunPlay_NameCounters_NegColor : LS_GunPlay_NameCounters
{
	#region Public Data
	#endregion
	
	#region Private Data
	#endregion
	
	#region Public Functions
	#endregion
	
	#region Private Functions
	private void Awake()
	{
		m_LabelColor = NotEnoughCreditsColor;
		gameObject.GetComponent<UILabel>().color = m_LabelColor;
	}
	#endregion
}
