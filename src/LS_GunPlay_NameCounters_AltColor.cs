/*
 * On wake, replaces the name-counter color with NonPlayerLabelColor and paints the label now, so
 * ApplyStyle calls after Awake keep that color.
 */
using UnityEngine;

public class LS_GunPlay_NameCounters_AltColor : LS_GunPlay_NameCounters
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
		m_LabelColor = NonPlayerLabelColor;
		gameObject.GetComponent<UILabel>().color = m_LabelColor;
	}
	#endregion
}
