/*
 * Shows one of three medal nodes at a time, hiding the previously shown node when a different
 * medal is set.
 */
using UnityEngine;

public class MedalItem : MonoBehaviour
{
	private EMedalType m_Medal;
	
	[SerializeField]
	private GameObject m_BronzeNode;
	
	[SerializeField]
	private GameObject m_SilverNode;
	
	[SerializeField]
	private GameObject m_GoldNode;
	
	private void Awake()
	{
		this.m_BronzeNode.SetActive(false);
		this.m_SilverNode.SetActive(false);
		this.m_GoldNode.SetActive(false);
	}
	
	private void SetMedalVisibility(EMedalType a_Medal, bool a_Visible)
	{
		switch (a_Medal)
		{
		case EMedalType.Bronze:
			this.m_BronzeNode.SetActive(a_Visible);
			break;
		case EMedalType.Silver:
			this.m_SilverNode.SetActive(a_Visible);
			break;
		case EMedalType.Gold:
			this.m_GoldNode.SetActive(a_Visible);
			break;
		}
	}
	
	public void SetMedal(EMedalType a_Medal)
	{
		// m_Medal starts at the enum's default value, and medal types other than bronze, silver
		// and gold change no node.
		if (this.m_Medal != a_Medal)
		{
			this.SetMedalVisibility(this.m_Medal, false);
		}
		
		this.SetMedalVisibility(a_Medal, true);
		this.m_Medal = a_Medal;
	}
}
