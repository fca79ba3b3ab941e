/*
 * On click, reloads the loaded level by index or loads the level named newLevelName, according to
 * reloadCurrentLevel.
 */
using UnityEngine;

public class ButtonLoadLevel : MonoBehaviour
{
	public bool reloadCurrentLevel;
	public string newLevelName;
	
	void OnClick()
	{
		if(reloadCurrentLevel)
		{
			Application.LoadLevel(Application.loadedLevel);
		}
		else
		{
			Application.LoadLevel(newLevelName);
		}
	}
}
