/*
 * Draws an 80 by 40 Exit button in the top-left corner that quits the application.
 */
using UnityEngine;

public class ExitApp: MonoBehaviour 
{
	void OnGUI () 
	{
		if (GUI.Button(new Rect(0,0,80,40), "Exit")) 
		{
			Application.Quit();
		}
	}
}
