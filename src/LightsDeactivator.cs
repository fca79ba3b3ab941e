/*
 * On Awake, deactivates the scene object named BakedLights if one exists.
 */
using UnityEngine;

public class LightsDeactivator : MonoBehaviour 
{
	// Use this for initialization
	void Awake ()
	{
		GameObject bakedLights = GameObject.Find("BakedLights");
		if(bakedLights != null)
		{
			bakedLights.SetActive(false);	
		}
	}
}
