/*
 * Holds serialized references to an info label and an info icon, with no behaviour of its own.
 */
using UnityEngine;

public class StructureHudInfo : MonoBehaviour
{
	[SerializeField]
	private UILabel m_InfoLabel;

	[SerializeField]
	private UISprite m_InfoIcon;
}
