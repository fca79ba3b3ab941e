/*
 * Exposes the header row's claim-all button and deadline label, plus the replacement key where
 * ChallengeList writes the local deadline.
 */
using UnityEngine;

public class ChallengeListFirstElement : MonoBehaviour
{
	[SerializeField]
	GameObject				m_ClaimAllButton			 = null;
	[SerializeField]
	UILabel					m_DeadlineLabel				 = null;
	[SerializeField]
	string					m_DeadlineTimeLabel			 = null;

	public GameObject		ClaimAllButton				{ get { return m_ClaimAllButton; } }

	public UILabel			DeadlineLabel				{ get { return m_DeadlineLabel; } }
	public string			DeadlineTimeLabel			{ get { return m_DeadlineTimeLabel; } }
}
