/*
 * Starts one music item when the scene starts: the tutorial track for a tutorial mission,
 * otherwise the gameplay track.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour {

	[SerializeField]
	private string m_GameplayMusicName;
	[SerializeField]
	private string m_TutorialMusicName;
	
	private void Start () 
	{
		if(MissionLoader.CurrentMission.MissionType == GameData.EMissionType.TUTORIAL)
		{
			AudioController.PlayMusic(m_TutorialMusicName);
		}
		else
		{
			AudioController.PlayMusic(m_GameplayMusicName);
		}

	}
}
