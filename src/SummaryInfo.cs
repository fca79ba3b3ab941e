/*
 * Holds serialized references to labels for attacks, wins and losses, trophies and credits plus
 * two transforms, with no behaviour of its own.
 */
using UnityEngine;

public class SummaryInfo : MonoBehaviour
{
	[SerializeField]
	private UILabel m_NumberOfAttacks;

	[SerializeField]
	private UILabel m_WinsLoss;

	[SerializeField]
	private UILabel m_TrophiesGained;

	[SerializeField]
	private UILabel m_CreditsGained;
	
	[SerializeField]
	private Transform m_Ad01;

	[SerializeField]
	private Transform m_Ad02;
}
