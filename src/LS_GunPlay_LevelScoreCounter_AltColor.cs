/*
 * Recolors the inherited score-counter style with NonPlayerLabelColor. The color goes onto the
 * label at once and into the field for later ApplyStyle calls.
 */
using UnityEngine;

public class LS_GunPlay_LevelScoreCounter_AltColor : LS_GunPlay_LevelScoreCounter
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
