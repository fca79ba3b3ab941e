/*
 * Holds inspector-set data only: an attack mode, Campaign unless changed, and labels for fuel
 * cost, mode name and description.
 */
using UnityEngine;

public class AttackInfo : MonoBehaviour
{
	private enum EAttackMode
	{
		Campaign,
		Battle,
		BossEvent
	}

	[SerializeField]
	private EAttackMode m_AttackMode = EAttackMode.Campaign;
	[SerializeField]
	private UILabel m_FuelCost = null;
	[SerializeField]
	private UILabel m_AttackModeLabel = null;
	[SerializeField]
	private UILabel m_AttackModeDescription = null;
}
