/*
 * On wake, swaps the small name-counter color for NotEnoughCreditsColor, setting both the field
 * and the label directly.
 */
using UnityEngine;

public class LS_GunPlay_NameCountersSmall_NegColor : LS_GunPlay_NameCountersSmall
{
	#region Public Data
	#endregion
	
	#region Private Data
	#endregion
	
	#region Public Functions
	#endregion
	
	#region Private Functions
	void Awake()
	{
		m_LabelColor = NotEnoughCreditsColor;
		gameObject.GetComponent<UILabel>().color = m_LabelColor;
	}
	#endregion
}
