/*
 * Recolours the label to ElementStyle.PlayerLabelColor on Awake; a later inherited ApplyStyle call
 * puts the light style's own colour back.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KomikaHeaderMediumLight_Player : LS_KomikaHeaderMediumLight
{
	void Awake()
	{
		gameObject.GetComponent<UILabel>().color = ElementStyle.PlayerLabelColor;
	}
}
