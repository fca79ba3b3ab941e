/*
 * Runs one guide through TutorialManager. InitGuide must choose the guide before StartGuide.
 * In-game guides pause on start, and the SupplyCrate guide hides the arrow that does not match the
 * mission type.
 */
using UnityEngine;

public class Guide : TutorialManager
{
	public void InitGuide(Player.EGuides a_Guide)
	{
		m_Guide = a_Guide;
	}
	
	public void StartGuide()
	{
		if (m_InGameGuide)
		{
			PauseManager.Pause();
		}
		base.StartTutorial();

		if (m_Guide == Player.EGuides.SupplyCrate)
		{
			switch (MissionLoader.CurrentMission.MissionType)
			{
			case GameData.EMissionType.CAMPAIGN:
			case GameData.EMissionType.CHAPTEREND:
				m_PvPArrow.SetActive(false);
				break;
			case GameData.EMissionType.PVP:
				m_CampaignArrow.SetActive(false);
				break;
			default:
				break;
			}
		}
	}

	protected override void EndStep(bool a_SkipStep)
	{
		// Every step end, whether skipped or not, unpauses in-game guides, marks the guide
		// complete and clears the front queued guide.
		base.EndStep(a_SkipStep);
		
		if (m_InGameGuide)
		{
			PauseManager.Unpause();
		}
		Player.Get().CompleteGuide(m_Guide);
		TutorialUtils.ClearFrontGuideFromQueue();
	}
	
	protected override void OnHighlightClicked(GameObject a_3DGO, GameObject a_2DGO)
	{		
		SendClickMessage(a_2DGO);
		PlayTutorialAudio(a_2DGO);
	}

	[SerializeField]
	private bool m_InGameGuide;

	[SerializeField]
	private GameObject m_CampaignArrow;
	[SerializeField]
	private GameObject m_PvPArrow;
	
	private Player.EGuides m_Guide;
}
